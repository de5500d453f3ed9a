/*
 * Hosts a page that builds its own view model from the passed-in services, gives it the title and
 * this page's navigation, focuses the search bar each time the page shows, and has the view model
 * unsubscribe on cleanup.
 */
using Galdevio.Mobile.GTO.Interfaces;
using Galdevio.Mobile.GTO.Interfaces.ICore;
using Galdevio.Mobile.GTO.Interfaces.ViewModels;
using Galdevio.Mobile.GTO.Models.Core;
using Galdevio.Mobile.GTO.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Galdevio.Mobile.GTO.Views.Custom
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ExternalJobListView : ContentPage, IPageLifetime
    {
        public ExternalJobListView (string title, IGTO gTO, IExternalCommsAccess externalCommsAccess, IEquipmentCore equipmentCore)
        {
            this.InitializeComponent();
            this.BindingContext = new ExternalJobListViewModel(gTO, externalCommsAccess, equipmentCore)
            {
                Title = title,
                Navigation = this.Navigation
            };
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Runs on every appearance, including a return from another page.
            this.searchBar.Focus();
        }

        public void CleanupPage()
        {
            // A null or non-view-model binding context is skipped.
            if (BindingContext is IBaseViewModel viewModel)
            {
                viewModel.Unsubscribe();
            }
        }
    }
}
