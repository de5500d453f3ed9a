/*
 * Hosts the indirect return screen: it builds a view model from the IGTO instance, loads the view
 * model's models each time the page appears, and unsubscribes the view model on cleanup.
 */
using System;
using Galdevio.Mobile.GTO.Interfaces;
using Galdevio.Mobile.GTO.Interfaces.ViewModels;
using Galdevio.Mobile.GTO.Models.Core;
using Galdevio.Mobile.GTO.UserControls;
using Galdevio.Mobile.GTO.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Galdevio.Mobile.GTO.Views.Stock
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class IndirectReturnView : ContentPage, IPageLifetime
    {
        public IndirectReturnView(IGTO gTO)
        {
            InitializeComponent();
            BindingContext = new IndirectReturnViewModel(gTO) { Title = "Return View", Navigation = Navigation };
        }

        /// <summary>
        /// Runs on every appearance, so InitModels repeats whenever the page returns to view.
        /// </summary>
        protected override async void OnAppearing()
        {
            base.OnAppearing();

            if (BindingContext is IBaseViewModel viewModel)
            {
                await viewModel.InitModels();
            }
        }

        public void CleanupPage()
        {
            // The type check skips cleanup if the binding context is not an IBaseViewModel.
            if (BindingContext is IBaseViewModel viewModel)
            {
                viewModel.Unsubscribe();
            }
        }
    }
}
