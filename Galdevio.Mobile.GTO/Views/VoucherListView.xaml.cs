/*
 * Shows a VoucherListViewModel under the title the caller passes, loading its models on every
 * appearance and unsubscribing it on every disappearance through CleanupPage.
 */
using Galdevio.Mobile.GTO.Interfaces;
using Galdevio.Mobile.GTO.Interfaces.ViewModels;
using Galdevio.Mobile.GTO.Models.Core;
using Galdevio.Mobile.GTO.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Galdevio.Mobile.GTO.Views
{
    /// <summary>
    /// The engineer's vouchers, read-only, grouped by their state.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class VoucherListView : ContentPage, IPageLifetime
    {
        public VoucherListView(string title, IGTO gTO)
        {
            InitializeComponent();
            BindingContext = new VoucherListViewModel(gTO)
            {
                Navigation = Navigation,
                Title = title
            };
        }

        /// <summary>
        /// Does nothing when BindingContext is null or not an IBaseViewModel.
        /// </summary>
        public void CleanupPage()
        {
            (BindingContext as IBaseViewModel)?.Unsubscribe();
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            if (BindingContext is IBaseViewModel viewModel)
            {
                await viewModel.InitModels();
            }
        }

        /// <summary>
        /// Base call first, then cleanup; the next OnAppearing calls InitModels again on the same
        /// view model.
        /// </summary>
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            CleanupPage();
        }
    }
}
