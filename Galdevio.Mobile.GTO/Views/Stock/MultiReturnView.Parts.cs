using Galdevio.Mobile.GTO.Models.Core;
using Galdevio.Mobile.GTO.UserControls;
using SegmentedControl.FormsPlugin.Abstractions;
using Xamarin.Forms;

namespace Galdevio.Mobile.GTO.Views.Stock
{
    // The part that joins the page's other parts: the fields its code-built InitializeComponent
    // fills and the loader of the stock row template it creates.
    public partial class MultiReturnView : ContentPage, IPageLifetime
    {
        private XConnectionStatus connstat;
        private SearchBar searchBar;
        private XSegmentedControl seg;
        private SegmentedControlOption segOption;
        private XSwitch swi;
        private DismissableEntry disp;
        private XSwitch fe;

        /// <summary>
        /// Each call to LoadDataTemplate builds a fresh cell through root, so list rows share no
        /// controls.
        /// </summary>
        private sealed class bq
        {
            internal object[] parentValues;
            internal MultiReturnView root;

            internal object LoadDataTemplate() => root.CreateStockItemCell();
        }
    }
}
