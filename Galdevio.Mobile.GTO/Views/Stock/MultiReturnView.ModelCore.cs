/*
 * Partial code-behind for a compiled-XAML page whose constructor builds the XAML controls and then
 * calls UpdateDateAndTime, and whose event handler opens CpcInfoView modally.
 */
using Galdevio.Mobile.GTO.Views.Common;

namespace Galdevio.Mobile.GTO.Views.Stock
{
    using System;
    using Autofac;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;
    using SegmentedControl.FormsPlugin.Abstractions;
    using ZXing.Net.Mobile.Forms;

    using Galdevio.Mobile.GTO.Models;
    using Galdevio.Mobile.GTO.Models.Core;
    using Galdevio.Mobile.GTO.Models.Api;
    using Galdevio.Mobile.GTO.Views.Common.AdvView;

    using Galdevio.Mobile.GTO.Interfaces;
    using Galdevio.Mobile.GTO.Interfaces.Services;
    using Galdevio.Mobile.GTO.Interfaces.Models;
    using Galdevio.Mobile.GTO.Interfaces.Models.Api;
    using Galdevio.Mobile.GTO.Interfaces.ViewModels;
    using Galdevio.Mobile.GTO.Interfaces.BusinessLogic;
    using Galdevio.Common;
    using Galdevio.Common.Models.Api;
    using CommonServiceLocator;
    using Galdevio.Mobile.GTO.UserControls;
    using ZXing.Mobile;
    using Microsoft.AppCenter.Crashes;

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MultiReturnView : ContentPage, IPageLifetime
    {
        IGTO GTO;

        /// <summary>
        /// Hides the base property with a typed version; the cast throws if the context is not an
        /// IModelCore and returns null when none is set.
        /// </summary>
        public new IModelCore BindingContext => (IModelCore)base.BindingContext;

        public MultiReturnView()
        {
            // Runs first so any XAML-declared controls that UpdateDateAndTime touches already
            // exist.
            InitializeComponent();
            UpdateDateAndTime();
        }

        /// <summary>
        /// The async void signature fits the event-handler delegate, so the caller cannot await
        /// this or catch its exceptions.
        /// </summary>
        private async void RecivedInfolink(object sender, EventArgs e)
        {
            await OpenModalView(new CpcInfoView());
        }
    }
}
