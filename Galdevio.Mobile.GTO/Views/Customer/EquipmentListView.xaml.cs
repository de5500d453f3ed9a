/*
 * Customer equipment page that gives its constructor arguments and its own navigation stack to an
 * EquipmentListViewModel, reloads that model each time it appears, and has it unsubscribe on
 * cleanup.
 */
using System;
using Galdevio.Mobile.GTO.Models.Core;
using Galdevio.Mobile.GTO.Interfaces.ViewModels;
using Galdevio.Mobile.GTO.Interfaces;
using Xamarin.Forms.Xaml;
using Galdevio.Mobile.GTO.Interfaces.ICore;
using Xamarin.Forms;

namespace Galdevio.Mobile.GTO.Views.Customer
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EquipmentListView : ContentPage, IPageLifetime
    {
        public EquipmentListView(Guid location_Guid, IGTO gTO, IExternalCommsAccess externalCommsAccess, IEquipmentCore equipmentCore, Guid job = new Guid())
        {
            InitializeComponent();

            // The view model gets this page's Navigation, so both use the same navigation stack.
            BindingContext = new ViewModels.EquipmentListViewModel(location_Guid, gTO, externalCommsAccess, equipmentCore, job)
            {
                Navigation = Navigation
            };
        }

        private async void NavigateBack(object sender, EventArgs e)
        {
            await Navigation.PopAsync();
        }

        private async void FrameTapped(object sender, EventArgs e)
        {
            Frame s = sender as Frame;
            // Tap feedback: fades to 10% opacity and back, about 200 ms in total.
            await s.FadeTo(0.1, 100);
            await s.FadeTo(1, 100);
        }

        public void CleanupPage()
        {
            if (BindingContext is IBaseViewModel viewModel)
            {
                viewModel.Unsubscribe();
            }
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            // This runs on every appearance, including returning from another page, so InitModels
            // is called each time, not just once.
            if (BindingContext is IBaseViewModel viewModel)
            {
                await viewModel.InitModels();
            }
        }
    }
}
