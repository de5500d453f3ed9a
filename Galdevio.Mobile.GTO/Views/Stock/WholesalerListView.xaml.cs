/*
 * Hosts a wholesaler list. The constructor binds a WholesalerListViewModel built from its
 * arguments, each appearance asks that view model to load its models, and CleanupPage unsubscribes
 * it. NavigateBack pops this page.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Galdevio.Mobile.GTO.ViewModels;
using Galdevio.Mobile.GTO.Models.Core;
using Galdevio.Mobile.GTO.Interfaces;

namespace Galdevio.Mobile.GTO.Views.Stock
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WholesalerListView : ContentPage, IPageLifetime
    {
        #region Constructor

        public WholesalerListView(
            string title, string modelTarget, string propertyTarget, IGTO gTO)
        {
            InitializeComponent();
            // The page's Navigation is passed in so that the view model can navigate on its own.
            BindingContext = new WholesalerListViewModel(
                modelTarget, propertyTarget, gTO) {
                Title = title,
                Navigation = this.Navigation
            };
        }

        #endregion

        #region IPageLifetime

        public void CleanupPage()
        {
            var viewModel = BindingContext as Interfaces.ViewModels.IBaseViewModel;
            // Skipped when BindingContext is not an IBaseViewModel.
            viewModel?.Unsubscribe();
        }

        #endregion

        #region ContentPage Overrides

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            var viewModel = BindingContext as Interfaces.ViewModels.IBaseViewModel;
            if (viewModel != null)
            {
                // Runs on every appearance, including a return from a pushed page, so the models
                // reload each time.
                await viewModel.InitModels();
            }
        }

        private async void NavigateBack(object sender, EventArgs e)
        {
            await Navigation.PopAsync();
        }

        #endregion
    }
}
