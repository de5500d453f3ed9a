/*
 * Page for a supplier list that hands its title, target names, IGTO and own Navigation to a
 * SupplierListViewModel, loads that view model's models on each appearance, and unsubscribes it
 * during cleanup.
 */
using System;
using Galdevio.Mobile.GTO.Interfaces;
using Galdevio.Mobile.GTO.Interfaces.ViewModels;
using Galdevio.Mobile.GTO.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Galdevio.Mobile.GTO.Models.Core;
using Xamarin.Essentials;

namespace Galdevio.Mobile.GTO.Views.Stock
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SupplierListView : ContentPage, IPageLifetime
    {
        public SupplierListView(string title, string modelTarget, string propertyTarget, IGTO gTO)
        {
            InitializeComponent();

            BindingContext = new SupplierListViewModel(modelTarget, propertyTarget, gTO) { Title = title, Navigation = Navigation };
        }

        public void CleanupPage()
        {
            // The type check makes cleanup a no-op if the binding context is not an
            // IBaseViewModel.
            if (BindingContext is IBaseViewModel ViewModel) ViewModel.Unsubscribe();
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            // Runs on every appearance, including when returning to this page, so models reload
            // each time.
            if (BindingContext is IBaseViewModel ViewModel) await ViewModel.InitModels();
        }

        private async void NavigateBack(object sender, EventArgs e)
        {
            // Pops the current page off the navigation stack.
            await Navigation.PopAsync();
        }
    }
}
