/*
 * Hosts the snapshot form for one cylinder group, backed by a SnapshotViewModel. Each time the
 * page appears it asks the view model to load its models, and each time it disappears it
 * unsubscribes the view model through CleanupPage. Two event handlers pass a changed cylinder
 * number to the view model or tidy numeric entries.
 */
using Galdevio.Mobile.GTO.Interfaces;
using Galdevio.Mobile.GTO.Interfaces.ICore;
using Galdevio.Mobile.GTO.Interfaces.ViewModels;
using Galdevio.Mobile.GTO.Models.Core;
using Galdevio.Mobile.GTO.Models.Stock;
using Galdevio.Mobile.GTO.UserControls;
using Galdevio.Mobile.GTO.UserControls.AutoComplete;
using Galdevio.Mobile.GTO.ViewModels;
using Galdevio.Mobile.Locale;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using static Galdevio.Mobile.GTO.UserControls.SearchableDropDown;

namespace Galdevio.Mobile.GTO.Views.Stock
{
    /// <summary>
    /// Marks a stock cylinder ready for pickup with a snapshot of its product, weight and purity.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SnapshotView : ContentPage, IPageLifetime
    {
        public SnapshotView(CylinderGroup cylinder, IGTO gTO, IExternalCommsAccess externalCommsAccess, IEquipmentCore equipmentCore)
        {
            InitializeComponent();

            BindingContext = new SnapshotViewModel(cylinder, gTO, externalCommsAccess, equipmentCore)
            {
                Navigation = Navigation,
                Title = AppResources.Pages_Stock_Snapshot_ReadyForPickup
            };
        }

        /// <summary>
        /// Runs on every appearance, not only the first, so InitModels runs again on the same view
        /// model after OnDisappearing has unsubscribed it.
        /// </summary>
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

        /// <summary>
        /// Only a number that matched no suggestion reaches the view model; when e.IsItemFound is
        /// true this handler does nothing.
        /// </summary>
        private async void CylinderNumber_Unfocused(object sender, AutoCompleteEntryFocusEventArgs e)
        {
            if (!e.IsItemFound && BindingContext is SnapshotViewModel viewModel)
            {
                await viewModel.UserChangedCylinderNumber();
            }
        }

        /// <summary>
        /// Clears a lone "0" on focus so the user types a new value instead of adding to it: "0"
        /// becomes empty, while "0.5" or "00" stay as they are.
        /// </summary>
        private void NumericEntry_Focused(object sender, FocusEventArgs e)
        {
            if (((DismissableEntry)sender).Text == "0")
            {
                ((DismissableEntry)sender).Text = string.Empty;
            }
        }

        /// <summary>
        /// Called from OnDisappearing; does nothing when BindingContext is not an IBaseViewModel.
        /// </summary>
        public void CleanupPage()
        {
            if (BindingContext is IBaseViewModel viewModel)
            {
                viewModel.Unsubscribe();
            }
        }
    }
}
