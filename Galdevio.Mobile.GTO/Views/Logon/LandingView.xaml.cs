/*
 * Landing menu page that builds its LandingViewModel from the three services passed in and gives
 * it the page's Navigation as both Navigation and NavigationService. Each appearance awaits the
 * view model's InitModels and may then show the new-feature popup. Each disappearance unsubscribes
 * the view model.
 */
using System;
using System.IO;
using Galdevio.Mobile.GTO.Interfaces;
using Galdevio.Mobile.GTO.Interfaces.ICore;
using Galdevio.Mobile.GTO.Interfaces.ViewModels;
using Galdevio.Mobile.GTO.Models.Core;
using Galdevio.Mobile.GTO.ViewModels;
using Galdevio.Mobile.GTO.Views.PopUps;
using Rg.Plugins.Popup.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Galdevio.Mobile.GTO.Views.Logon
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LandingView : ContentPage, IPageLifetime
    {
        public LandingView(IGTO gTO, IExternalCommsAccess externalCommsAccess, IEquipmentCore equipmentCore)
        {
            InitializeComponent();
            BindingContext = new LandingViewModel(gTO, externalCommsAccess, equipmentCore)
            {
                Navigation = Navigation,
                NavigationService = Navigation
            };
        }

        /// <summary>
        /// Once set, the popup is not shown again by this page instance, even while the file is
        /// still absent.
        /// </summary>
        private bool featureShown;

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            if (BindingContext is IBaseViewModel viewModel)
            {
                await viewModel.InitModels();
            }

            // Until the engineer ticks "do not show again" in it, the new-feature popup greets them when the menu opens.
            if (!featureShown && !File.Exists(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "feature.txt")))
            {
                // Set before the push is awaited, so the check above already fails for any later
                // appearance.
                featureShown = true;
                await Navigation.PushPopupAsync(new NewFeaturePopUp());
            }
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            CleanupPage();
        }

        public void CleanupPage()
        {
            (BindingContext as IBaseViewModel)?.Unsubscribe();
        }
    }
}
