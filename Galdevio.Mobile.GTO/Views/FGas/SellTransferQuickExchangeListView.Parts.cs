/*
 * Holds the page's named controls, ties the view model to the page's lifetime, and supplies loader
 * objects whose LoadDataTemplate calls build list rows and group headers. Each loader keeps the
 * page as root and the parentValues it was made with. The view model is initialised on each
 * appearance and unsubscribed when CleanupPage is called.
 */
using Galdevio.Mobile.GTO.Interfaces.ViewModels;
using Galdevio.Mobile.GTO.Models.Core;
using Galdevio.Mobile.GTO.UserControls;
using Xamarin.Forms;

namespace Galdevio.Mobile.GTO.Views.FGas
{
    // The part that joins the page's other parts: the fields its code-built InitializeComponent
    // fills, the row and group header template loaders it creates, and the page lifetime.
    public partial class SellTransferQuickExchangeListView : ContentPage, IPageLifetime
    {
        private ContentPage @this;
        private XConnectionStatus connstat;
        private SearchBar searchBar;
        private XSegmentedControl seg;

        /// <summary>
        /// Called from outside the page through IPageLifetime; a binding context that is not an
        /// IBaseViewModel, including null, is left alone.
        /// </summary>
        public void CleanupPage()
        {
            if (BindingContext is IBaseViewModel baseViewModel)
            {
                baseViewModel.Unsubscribe();
            }
        }

        /// <summary>
        /// InitModels is awaited on every appearance, not only the first.
        /// </summary>
        protected override async void OnAppearing()
        {
            base.OnAppearing();

            if (BindingContext is IBaseViewModel baseViewModel)
            {
                await baseViewModel.InitModels();
            }
        }

        /// <summary>
        /// Builds one item cell per call through the page's CreateItemCell.
        /// </summary>
        private sealed class SellTransferItemTemplate
        {
            internal object[] parentValues;
            internal SellTransferQuickExchangeListView root;

            internal object LoadDataTemplate() => root.CreateItemCell();
        }

        private sealed class ExchangeGroupHeaderTemplate
        {
            internal object[] parentValues;
            internal SellTransferQuickExchangeListView root;

            /// <summary>
            /// A fresh header view is made from the page's template on each call.
            /// </summary>
            internal object LoadDataTemplate() => root.CreateGroupHeaderTemplate().CreateContent();
        }

        private sealed class ExchangeItemTemplate
        {
            internal object[] parentValues;
            internal SellTransferQuickExchangeListView root;

            /// <summary>
            /// Makes a new ExchangeItemLoader on each call and hands only parentValues on to it.
            /// </summary>
            internal object LoadDataTemplate() => new ExchangeItemLoader { parentValues = parentValues }.LoadDataTemplate();
        }

        private sealed partial class ExchangeItemLoader
        {
            internal object[] parentValues;
        }
    }
}
