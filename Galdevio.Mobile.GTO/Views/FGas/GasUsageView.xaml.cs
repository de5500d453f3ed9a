using System;
using Galdevio.Mobile.GTO.Interfaces;
using Galdevio.Mobile.GTO.Interfaces.ICore;
using Galdevio.Mobile.GTO.Interfaces.ViewModels;
using Galdevio.Mobile.GTO.Models.Core;
using Galdevio.Mobile.GTO.UserControls;
using Galdevio.Mobile.GTO.UserControls.AutoComplete;
using Galdevio.Mobile.GTO.ViewModels;
using Galdevio.Mobile.Locale;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Galdevio.Mobile.GTO.Views.FGas
{
    /// <summary>
    /// Records gas into or out of a cylinder for a job's equipment (GasUsageViewModel): a new usage (new guid) or an
    /// existing one; createEquipment makes a grouped-usage equipment for the job when no equipment is given.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class GasUsageView : ContentPage, IPageLifetime
    {
        public GasUsageView(Guid gasGuid, Guid jobGuid, Guid equipmentGuid, IGTO gTO, IExternalCommsAccess externalCommsAccess, IEquipmentCore equipmentCore, bool createEquipment = false)
        {
            InitializeComponent();
            // InitializeComponent must run first because it fills gwpCalculator, which the view
            // model receives.
            BindingContext = new GasUsageViewModel(gasGuid, gwpCalculator, gTO, externalCommsAccess, equipmentCore, jobGuid, equipmentGuid, Guid.Empty, createEquipment)
            {
                Navigation = Navigation,
                Title = AppResources.Pages_FGas_GasUsageGasUsageSection
            };
        }

        /// <summary>
        /// Runs on every keystroke. The raw text is stored on the view model, and the calculator
        /// recomputes from that same string for the selected product.
        /// </summary>
        private void WeightTextChanged(object sender, TextChangedEventArgs e)
        {
            if (BindingContext is GasUsageViewModel viewModel)
            {
                viewModel._sWeight = e.NewTextValue;
                gwpCalculator.CalcRequirements(viewModel.SelectedProduct, viewModel._sWeight);
            }
        }

        private async void CylinderNumber_Unfocused(object sender, AutoCompleteEntryFocusEventArgs e)
        {
            // Only a cylinder number that matched no suggestion counts as a change the user made.
            if (!e.IsItemFound && BindingContext is GasUsageViewModel viewModel)
            {
                await viewModel.UserChangedCylinderNumber();
            }
        }

        /// <summary>
        /// A lone "0" is cleared on focus, so typing replaces it instead of appending to it; any
        /// other text is left as it is.
        /// </summary>
        private void Numeric_Focused(object sender, FocusEventArgs e)
        {
            if (sender is DismissableEntry entry && entry.Text == "0")
            {
                entry.Text = string.Empty;
            }
        }

        /// <summary>
        /// Does nothing when the BindingContext is not an IBaseViewModel.
        /// </summary>
        public void CleanupPage()
        {
            (BindingContext as IBaseViewModel)?.Unsubscribe();
        }

        // The view model loads itself; the cylinder list (CFMView2) and the product list answer while this page is
        // hidden: clean up once it leaves the navigation stack.
        protected override void OnParentSet()
        {
            base.OnParentSet();
            if (Parent == null)
            {
                CleanupPage();
            }
        }
    }
}
