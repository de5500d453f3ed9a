/*
 * Shows a page bound to an IndirectReturnListViewModel built from the given IGTO and cylinder
 * groups, and has that model load its data whenever the page appears.
 */
using Galdevio.Mobile.GTO.Interfaces;
using Galdevio.Mobile.GTO.Interfaces.ViewModels;
using Galdevio.Mobile.GTO.Models.Core;
using Galdevio.Mobile.GTO.Models.Stock;
using Galdevio.Mobile.GTO.ViewModels;
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Galdevio.Mobile.GTO.Views.Stock
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class IndirectReturnListView : ContentPage, IPageLifetime
    {
        public IndirectReturnListView(IGTO gTO, List<CylinderGroup> cylinderGroups)
        {
            InitializeComponent();

            // The page's own Navigation is handed to the model so the model can drive page
            // navigation.
            BindingContext = new IndirectReturnListViewModel(gTO, cylinderGroups)
            {
                Navigation = Navigation
            };
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            if (BindingContext is IBaseViewModel baseModel)
            {
                // This runs on every appearance, so returning to the page reloads the models.
                await baseModel.InitModels();
            }
        }

        /// <summary>
        /// IPageLifetime requires this method, and it does nothing here.
        /// </summary>
        public void CleanupPage()
        {
        }
    }
}
