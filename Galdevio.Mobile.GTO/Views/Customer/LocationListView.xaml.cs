/*
 * Page listing an end customer's locations. The constructor builds a LocationListViewModel from
 * the customer GUID, flags, optional cylinder group and services, and makes it the binding
 * context. OnAppearing asks that view model to load its models, and CleanupPage unsubscribes it.
 */
using Galdevio.Mobile.GTO.Behaviors;
using Galdevio.Mobile.GTO.Models.Core;
using Galdevio.Mobile.GTO.ViewModels;
using Galdevio.Mobile.GTO.Interfaces.ICore;
using Galdevio.Mobile.GTO.Interfaces;
using Galdevio.Mobile.GTO.Interfaces.ViewModels;
using Galdevio.Mobile.GTO.Models.Stock;
using Galdevio.Mobile.GTO.UserControls;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Galdevio.Mobile.GTO.Views.Customer
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LocationListView : ContentPage, IPageLifetime
    {
        public LocationListView(Guid endCustomer_Guid, IGTO gTO, IExternalCommsAccess externalCommsAccess, IEquipmentCore equipmentCore, bool job = false, CylinderGroup stockItem = null, bool sellStock = false)
        {
            InitializeComponent();
            // The view model receives this page's Navigation so it can push and pop pages itself.
            BindingContext = new LocationListViewModel(endCustomer_Guid, job, stockItem, sellStock, gTO, externalCommsAccess, equipmentCore) { Navigation = Navigation };
        }

        private async void NavigateBack(object sender, EventArgs e)
        {
            await Navigation.PopAsync();
        }

        private async void FrameTapped(object sender, EventArgs e)
        {
            var frame = sender as Frame;
            // Tap feedback: fades to 10% opacity over 100 ms, then back to full. The handler
            // expects its sender to be a Frame.
            await frame.FadeTo(0.1, 100);
            await frame.FadeTo(1, 100);
        }

        #region CleanLifeCycle
        /// <summary>
        /// Only view models implementing IBaseViewModel are unsubscribed; any other binding context
        /// is left untouched.
        /// </summary>
        public void CleanupPage()
        {
            (BindingContext as IBaseViewModel)?.Unsubscribe();
        }
        #endregion

        protected async override void OnAppearing()
        {
            base.OnAppearing();
            // OnAppearing runs on every appearance, including returns from pushed pages, so
            // InitModels reloads each time.
            var viewModel = BindingContext as IBaseViewModel;
            if (viewModel != null)
                await viewModel.InitModels();
        }
    }
}
