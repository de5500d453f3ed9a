/*
 * Lets the user pick a product from the database, with the list grouped by upper-cased category,
 * ordered by category and then by name, and searchable by name or description. InitModels loads
 * the list and subscribes to a refresh message, and Unsubscribe removes that subscription using
 * the stored message name. When a product is tapped, it is sent through MessagingCenter under the
 * message name and argument given to the constructor, and then the page is popped.
 * ProductViewModel.OpenProductList supplies its own class name and "SelectedProduct" as those two
 * values.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Galdevio.Mobile.GTO.Data.Models.StaticTables;
using Galdevio.Mobile.GTO.Interfaces;
using Galdevio.Mobile.GTO.Interfaces.ViewModels;
using Xamarin.Forms;

namespace Galdevio.Mobile.GTO.ViewModels
{
    public class ProductListViewModel : BaseViewModel, IBaseViewModel
    {
        /// <summary>
        /// Message name used when sending the chosen product back. propTarget travels as the
        /// message argument.
        /// </summary>
        private string returnTarget;
        private string propTarget;
        /// <summary>
        /// Set in Subscribe. Unsubscribe uses the same value, so Subscribe must run first or the
        /// unsubscribe uses a null name.
        /// </summary>
        private string RefreshMessage;

        private IGTO GTO;

        private ObservableCollection<IGrouping<string, Product>> _productList;
        public ObservableCollection<IGrouping<string, Product>> ProductList
        {
            get => _productList;
            set => SetProperty(ref _productList, value);
        }

        private ObservableCollection<IGrouping<string, Product>> _filteredproductList;
        public ObservableCollection<IGrouping<string, Product>> FilteredProductList
        {
            get => _filteredproductList;
            set => SetProperty(ref _filteredproductList, value);
        }

        private ObservableCollection<IGrouping<string, Product>> _unfiliteredproductList;
        public ObservableCollection<IGrouping<string, Product>> UnfilteredProductList
        {
            get => _unfiliteredproductList;
            set => SetProperty(ref _unfiliteredproductList, value);
        }

        private List<Product> products;
        public List<Product> Products
        {
            get => products;
            set => SetProperty(ref products, value);
        }

        private string serachTerm = string.Empty;

        #region Construction

        public ProductListViewModel(string modelTarget, string propertyTarget, IGTO gTO)
        {
            GTO = gTO;
            returnTarget = modelTarget;
            propTarget = propertyTarget;
        }

        public async Task InitModels()
        {
            IsBusy = true;

            RebindList();
            Subscribe();

            IsBusy = false;
        }

        private void Subscribe()
        {
            // If the top page's type is ProductListView, the message is "RefreshProductListView".
            // When Navigation or the stack is missing, the null-conditionals leave just "Refresh".
            RefreshMessage = "Refresh" + Navigation?.NavigationStack?.LastOrDefault()?.GetType()?.Name;
            MessagingCenter.Subscribe<Object>(this, RefreshMessage, sender =>
            {
                // The bound collections are replaced inside this handler, so the work is moved to
                // the UI thread.
                Device.BeginInvokeOnMainThread(() =>
                {
                    IsBusy = true;

                    RebindList();

                    IsBusy = false;
                });
            });
        }

        public void Unsubscribe() => MessagingCenter.Unsubscribe<Object>(this, RefreshMessage);

        private void RebindList()
        {
            Products = GTO.Database.GetList<Product>();
            // Keeps the full grouped list so that clearing the search can restore it without
            // another database query.
            UnfilteredProductList = new ObservableCollection<IGrouping<string, Product>>(Group(Order(Products)));
            ResetProductList(UnfilteredProductList);
        }

        #endregion Construction

        #region Methods

        /// <summary>
        /// Sorting happens before grouping because GroupBy keeps the order in which keys first
        /// appear and the order of items inside each group. The groups therefore follow category
        /// order, and each group is sorted by name.
        /// </summary>
        private IEnumerable<Product> Order(IEnumerable<Product> data)
        {
            return data.OrderBy(p => p.Category).ThenBy(p => p.ProductName);
        }

        private IEnumerable<IGrouping<string, Product>> Group(IEnumerable<Product> data)
        {
            // Keys are upper-cased, so "Gas" and "GAS" end up in one group keyed "GAS".
            return data.GroupBy(x => x.Category.ToUpperInvariant());
        }

        private void ResetProductList(ObservableCollection<IGrouping<string, Product>> list) => ProductList = list;

        #endregion Methods

        #region Commands

        private ICommand _itemClicked;

        public ICommand ItemClicked => _itemClicked ??= new Command<Product>(async (item) =>
        {
            if (ListSelectionBlocked) { return; }
            IsBusy = true;

            // The product is the sender, returnTarget is the message name and propTarget is the
            // argument. A subscriber with the matching name receives the product and the property
            // name to set.
            MessagingCenter.Send(item, returnTarget, propTarget);
            await Navigation.PopAsync();

            ResetListSelectionMode();

            IsBusy = false;
        });

        private ICommand _searchCommand;

        public ICommand SearchCommand => _searchCommand ??= new Command<string>(async (text) =>
        {
            IsBusy = true;
            await Search(text);
            IsBusy = false;
        });

        #endregion Commands

        #region Methods

        /// <summary>
        /// Filters the flat Products list rather than the groups. Whitespace, empty or null text
        /// restores the unfiltered groups.
        /// </summary>
        public async Task Search(string text)
        {
            if (!string.IsNullOrWhiteSpace(text))
            {
                serachTerm = text;
                IEnumerable<Product> collection = null;
                // The match is case-insensitive because both sides are upper-cased. For example,
                // "r32" matches a name or description containing "R32". The non-short-circuit |
                // evaluates both Contains calls.
                collection = Products.Where(n => n.ProductName.ToUpperInvariant().Contains(text.ToUpperInvariant()) | n.ProductDescription.ToUpperInvariant().Contains(text.ToUpperInvariant()));
                FilteredProductList = new ObservableCollection<IGrouping<string, Product>>(Group(Order(collection)));
                ResetProductList(FilteredProductList);
            }
            else
            {
                serachTerm = string.Empty;
                ResetProductList(UnfilteredProductList);
            }
        }

        #endregion Methods
    }
}
