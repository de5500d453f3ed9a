using Galdevio.Mobile.GTO.Interfaces;
using Galdevio.Mobile.GTO.Interfaces.ICore;
using Galdevio.Mobile.GTO.Interfaces.ViewModels;
using Galdevio.Mobile.GTO.Models.Core;
using Galdevio.Mobile.GTO.Models.Stock;
using Galdevio.Mobile.GTO.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Galdevio.Mobile.GTO.Views.Customer
{
    /// <summary>
    /// The customers, grouped by initial. A tap opens the customer's sites; opened for a job it returns the customer
    /// to the job page, opened for a cylinder (stockItem) the sites page sells or transfers that cylinder.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CustomerListView : ContentPage, IPageLifetime
    {
        /// <summary>
        /// job, stockItem and sellStock go straight to the view model and decide what a tap does.
        /// With the defaults, a tap only opens the sites.
        /// </summary>
        public CustomerListView(string title, IGTO gTO, IExternalCommsAccess externalCommsAccess, IEquipmentCore equipmentCore, bool job = false, CylinderGroup stockItem = null, bool sellStock = false)
        {
            InitializeComponent();
            BindingContext = new CustomerListViewModel(gTO, externalCommsAccess, equipmentCore, job, stockItem, sellStock)
            {
                Navigation = Navigation,
                Title = title
            };
        }

        public void CleanupPage()
        {
            (BindingContext as IBaseViewModel)?.Unsubscribe();
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            // Reloads on each appearing, so a customer added or edited on a pushed page shows on
            // return.
            if (BindingContext is IBaseViewModel viewModel)
            {
                await viewModel.InitModels();
            }
        }

        /// <summary>
        /// Unsubscribe also runs when a page is pushed on top, such as the sites page opened by a
        /// tap.
        /// </summary>
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            CleanupPage();
        }
    }
}
