/*
 * A Xamarin.Forms page whose binding context is a view model built in the constructor. The page
 * reloads the view model's models each time it appears, unsubscribes the view model when
 * CleanupPage is called, and pops itself off the navigation stack when going back.
 */
using Galdevio.Mobile.GTO.Interfaces.ViewModels;
using Galdevio.Mobile.GTO.Interfaces;
using Galdevio.Mobile.GTO.Models.Core;
using Galdevio.Mobile.GTO.ViewModels;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Galdevio.Mobile.GTO.Views.Customer
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EquipmentTypeListView : ContentPage, IPageLifetime
    {
        public EquipmentTypeListView(string title, string modelTarget, string propertyTarget, IGTO gTO)
        {
            InitializeComponent();
            // The view model receives this page's Navigation so it can navigate by itself.
            this.BindingContext = new EquipmentTypeListViewModel(modelTarget, propertyTarget, gTO) { Title = title, Navigation = this.Navigation };
        }

        public void CleanupPage()
        {
            (BindingContext as IBaseViewModel)?.Unsubscribe();
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            if (BindingContext is IBaseViewModel viewModel)
            {
                // This runs on every appearance, including returns from pushed pages, so the
                // models reload each time.
                await viewModel.InitModels();
            }
        }

        private async void NavigateBack(object sender, EventArgs e)
        {
            await this.Navigation.PopAsync();
        }
    }
}
