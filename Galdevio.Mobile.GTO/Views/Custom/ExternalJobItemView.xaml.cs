using Galdevio.Mobile.GTO.Interfaces;
using Galdevio.Mobile.GTO.Interfaces.ICore;
using Galdevio.Mobile.GTO.Interfaces.ViewModels;
using Galdevio.Mobile.GTO.Models.Core;
using Galdevio.Mobile.GTO.Models.ExternalComms;
using Galdevio.Mobile.GTO.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Galdevio.Mobile.GTO.Views.Custom
{
    /// <summary>
    /// A job looked up in the third-party job system (ExternalJobListView): its details and assets, and Create to make
    /// the customer, site, job and equipment it maps to (ExtermalJobItemViewModel).
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ExternalJobItemView : ContentPage, IPageLifetime
    {
        public ExternalJobItemView(ExternalCommsJob item, IGTO gTO, IExternalCommsAccess externalCommsAccess, IEquipmentCore equipmentCore)
        {
            InitializeComponent();
            // The view model gets this page's Navigation so Create can push and pop on the same
            // stack.
            BindingContext = new ExtermalJobItemViewModel(item, gTO, externalCommsAccess, equipmentCore)
            {
                Navigation = Navigation
            };
        }

        public void CleanupPage()
        {
            (BindingContext as IBaseViewModel)?.Unsubscribe();
        }

        /// <summary>
        /// InitModels runs on each appearing, so it also reloads after a page pushed on top is
        /// popped.
        /// </summary>
        protected override async void OnAppearing()
        {
            base.OnAppearing();
            if (BindingContext is IBaseViewModel viewModel)
            {
                await viewModel.InitModels();
            }
        }

        /// <summary>
        /// Unsubscribe also runs when another page is pushed on top, not only when this page is
        /// popped.
        /// </summary>
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            CleanupPage();
        }
    }
}
