/*
 * Page for a product: the constructor binds a ProductViewModel that shares gwpCalculator and this
 * page's Navigation, weight edits are passed to gwpCalculator, and CleanupPage unsubscribes the
 * view model.
 */
using Galdevio.Mobile.GTO.Interfaces;
using Galdevio.Mobile.GTO.Models;
using Galdevio.Mobile.GTO.Models.Core;
using Galdevio.Mobile.GTO.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Galdevio.Mobile.GTO.Interfaces.ViewModels;

namespace Galdevio.Mobile.GTO.Views.Stock
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProductView : ContentPage, IPageLifetime
    {
        public ProductView(IGTO gTO)
        {
            InitializeComponent();
            // The view model gets the same gwpCalculator instance the weight handler calls later.
            BindingContext = new ProductViewModel(gwpCalculator, gTO) { Navigation = Navigation };
        }

        async void WeightTextChanged(object sender, TextChangedEventArgs e)
        {
            // Edits are ignored unless the binding context is a ProductViewModel.
            if (BindingContext is ProductViewModel viewModel)
            {
                // The raw text is stored unparsed and passed with the currently selected product,
                // so each keystroke recalculates.
                viewModel._sWeight = e.NewTextValue;
                gwpCalculator.CalcRequirements(viewModel.SelectedProduct, viewModel._sWeight);
            }
        }

        public void CleanupPage() {
            // Does nothing when the binding context does not implement IBaseViewModel.
            if (BindingContext is IBaseViewModel vm) {
                vm.Unsubscribe();
            }
        }

    }
}
