/*
 * Hosts the editor for one stock cylinder, identified by its GUID. Its view model loads its models
 * each time the page appears and unsubscribes each time the page disappears.
 */
using System;
using Galdevio.Mobile.GTO.Interfaces;
using Galdevio.Mobile.GTO.Interfaces.ViewModels;
using Galdevio.Mobile.GTO.Models.Core;
using Galdevio.Mobile.GTO.ViewModels;
using Galdevio.Mobile.Locale;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Galdevio.Mobile.GTO.Views.Stock
{
    /// <summary>
    /// Corrects what the cylinder collected in an exchange holds (gas, weight, purity).
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EditExchangeView : ContentPage, IPageLifetime
    {
        public EditExchangeView(IGTO gTO, Guid vesselStockGuid)
        {
            InitializeComponent();

            BindingContext = new EditExchangeViewModel(gTO, vesselStockGuid)
            {
                Navigation = Navigation,
                Title = $"{AppResources.App_ToolbarItem_Edit} {AppResources.App_Exchange}"
            };
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            // Runs on every appearance, so coming back from a page pushed over this one reloads
            // the models.
            await (BindingContext as IBaseViewModel)?.InitModels();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Also fires when another page covers this one, and the next appearance calls
            // InitModels again.
            CleanupPage();
        }

        public void CleanupPage()
        {
            (BindingContext as IBaseViewModel)?.Unsubscribe();
        }
    }
}
