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
using static Galdevio.Mobile.GTO.UserControls.SearchableDropDown;

namespace Galdevio.Mobile.GTO.Views.Stock
{
    /// <summary>
    /// Consolidation (transfill): moves part or all of one cylinder's contents into another.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ConsolidationView : ContentPage, IPageLifetime
    {
        /// <summary>
        /// The view model gets this page's own Navigation. BindingContext is set after
        /// InitializeComponent, so the XAML bindings resolve once it is assigned.
        /// </summary>
        public ConsolidationView(IGTO gTO, IExternalCommsAccess externalCommsAccess, IEquipmentCore equipmentCore)
        {
            InitializeComponent();

            BindingContext = new ConsolidationViewModel(gTO, externalCommsAccess, equipmentCore)
            {
                Navigation = Navigation,
                Title = AppResources.App_Consolitation
            };
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            // The view model subscribed when it was made; subscribe again now that it knows the page (and reload the cylinders).
            if (BindingContext is IBaseViewModel viewModel)
            {
                viewModel.Unsubscribe();
                await viewModel.InitModels();
            }
        }

        /// <summary>
        /// The page stays subscribed while the cylinder list it opens is on top (it sends the chosen cylinder back);
        /// it lets go once it is taken off the navigation stack.
        /// </summary>
        protected override void OnParentSet()
        {
            base.OnParentSet();
            if (Parent == null)
            {
                CleanupPage();
            }
        }

        /// <summary>
        /// This handler is async void, so an exception from SourceCylinderChanged is raised on the
        /// UI context and is not returned to the caller.
        /// </summary>
        private async void SourceCylinder_Unfocused(object sender, AutoCompleteEntryFocusEventArgs e)
        {
            // When a suggestion was matched, the view model is not called here.
            if (!e.IsItemFound && BindingContext is ConsolidationViewModel viewModel)
            {
                await viewModel.SourceCylinderChanged();
            }
        }

        private async void TargetCylinder_Unfocused(object sender, AutoCompleteEntryFocusEventArgs e)
        {
            if (!e.IsItemFound && BindingContext is ConsolidationViewModel viewModel)
            {
                await viewModel.TargetCylinderChanged();
            }
        }

        /// <summary>
        /// The raw text is passed unparsed and may be empty; the command has to cope with that.
        /// </summary>
        private void Mass_Unfocused(object sender, FocusEventArgs e)
        {
            (BindingContext as ConsolidationViewModel)?.WeightValueChanged.Execute(massEntry.Text);
        }

        private void Slider_ValueChanged(object sender, ValueChangedEventArgs e)
        {
            if (BindingContext is ConsolidationViewModel viewModel)
            {
                // The mass is stored before WeightChanged runs, so the recalculation reads the new
                // slider value.
                viewModel.ConsolidateMass = e.NewValue;
                viewModel.WeightChanged();
            }
        }

        /// <summary>
        /// This also runs from OnParentSet, so Unsubscribe can be reached more than once.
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
