/*
 * Xamarin.Forms page that builds a SellTransferListViewModel from the job and location guids plus
 * services and binds to it. Its models are loaded each time the page appears, and the view model
 * is unsubscribed whenever the page disappears or CleanupPage is called directly.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Galdevio.Mobile.GTO.Helpers;
using Galdevio.Mobile.GTO.Interfaces;
using Galdevio.Mobile.GTO.Interfaces.ICore;
using Galdevio.Mobile.GTO.ViewModels;
using Galdevio.Mobile.GTO.Interfaces.ViewModels;
using Galdevio.Mobile.GTO.Models.Core;

namespace Galdevio.Mobile.GTO.Views.FGas
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SellTransferListView : ContentPage, IPageLifetime
    {

        public SellTransferListView(Guid jobGuid, Guid locationGuid, IGTO gTO, IExternalCommsAccess externalCommsAccess, IEquipmentCore equipmentCore)
        {
            InitializeComponent();

            // The view model gets this page's Navigation so it can navigate from the page.
            BindingContext = new SellTransferListViewModel(jobGuid, locationGuid, gTO, externalCommsAccess, equipmentCore)
            {
                Navigation = Navigation
            };
        }

        public void CleanupPage()
        {
            // If BindingContext is not an IBaseViewModel, cleanup does nothing.
            if (this.BindingContext is IBaseViewModel baseViewModel)
            {
                baseViewModel.Unsubscribe();
            }
        }
        protected override async void OnAppearing()
        {
            base.OnAppearing();

            if (this.BindingContext is IBaseViewModel baseViewModel)
            {
                // Runs on every appearance, so returning to this page reloads its models.
                await baseViewModel.InitModels();
            }
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Runs whenever the page is hidden, including when another page is pushed over it.
            CleanupPage();
        }

    }
}
