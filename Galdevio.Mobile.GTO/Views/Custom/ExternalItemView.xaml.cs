/*
 * Hosts the view model for one job found in the third-party system and ties its lifetime to the
 * page. Each appearance awaits InitModels, and each disappearance calls Unsubscribe through
 * CleanupPage. A page that disappears and later reappears runs both steps again.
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
    /// <summary>
    /// A job found in the third-party system (ExternalListView's search row): its details, and Create to make the
    /// customer, site and job it maps to (ExtermalItemViewModel).
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ExternalItemView : ContentPage, IPageLifetime
    {
        public ExternalItemView(dynamic item, IGTO gTO, IExternalCommsAccess externalCommsAccess, IEquipmentCore equipmentCore)
        {
            InitializeComponent();
            // The initializer hands over this page's Navigation, so it is already set when
            // OnAppearing calls InitModels.
            BindingContext = new ExtermalItemViewModel(item, gTO, externalCommsAccess, equipmentCore)
            {
                Navigation = Navigation
            };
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
                await viewModel.InitModels();
            }
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            CleanupPage();
        }
    }
}
