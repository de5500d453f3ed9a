/*
 * Drives a product choice for the GWPCalculator. It loads products with favourites first and then
 * by name, and picks a pound or kilo weight label from the non-deleted EngineerData. It
 * recalculates whenever a product is chosen, either directly through ProductSelected or on the
 * pushed ProductListView. ProductListView sends the chosen product back through MessagingCenter
 * under this class's name, and the handler sets the named property by reflection. InitModels is
 * started from the constructor without being awaited.
 */
using Galdevio.Mobile.GTO.Data.Models.OtherTables;
using Galdevio.Mobile.GTO.Data.Models.StaticTables;
using Galdevio.Mobile.GTO.Helpers;
using Galdevio.Mobile.GTO.Interfaces;
using Galdevio.Mobile.GTO.Interfaces.ViewModels;
using Galdevio.Mobile.GTO.UserControls;
using Galdevio.Mobile.GTO.Views;
using Galdevio.Mobile.GTO.Views.Stock;
using Rg.Plugins.Popup.Pages;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows.Input;
using System.Net.Http;
using Galdevio.Mobile.GTO.Data.Models;
using Xamarin.Forms;
using Rg.Plugins.Popup.Services;
using System.Threading.Tasks.Sources;
using Galdevio.Mobile.Locale;
using System.Xml.XPath;

namespace Galdevio.Mobile.GTO.ViewModels
{
    public class ProductViewModel : BaseViewModel, IBaseViewModel
    {
        private List<Product> productList;

        public string WeightLabel
        {
            get { return weightLabel; }
            set { SetProperty(ref weightLabel, value); }
        }
        private string weightLabel = string.Empty;

        public List<Product> ProductList
        {
            get => productList;
            set => SetProperty(ref productList, value);
        }

        private Product _selectedProduct;
        public Product SelectedProduct
        {
            get => _selectedProduct;
            set => SetProperty(ref _selectedProduct, value);
        }

        private EngineerData settings;
        public EngineerData EngineerData
        {
            get => settings;
            set => SetProperty(ref settings, value);
        }

        private IGTO GTO;
        private GWPCalculator _gWPCalculator;
        public string Amount { get; set; }
        public string _sWeight { get; set; }

        #region Constructor

        public ProductViewModel(GWPCalculator gWPCalculator, IGTO gTO)
        {
            GTO = gTO;
            _gWPCalculator = gWPCalculator;
            // The constructor returns before loading finishes. ProductList, EngineerData and
            // WeightLabel arrive later through property-change notifications.
            InitModels().SafeFireAndForget();
        }

        public async Task InitModels()
        {
            var _favouriteProductData = await GTO.LogonDatabase.GetFavoriteItems(typeof(Product), GTO);

            // Select sets each product's IsFavourite flag in place. Descending order on the bool
            // puts favourites first, so favourites A–Z come before the remaining products A–Z.
            ProductList = GTO.Database.GetList<Product>()
                .Select(x => { x.IsFavourite = x.IsFavourite(_favouriteProductData); return x; })
                .OrderByDescending(x => x.IsFavourite)
                .ThenBy(x => x.ProductName).ToList();

            EngineerData = GTO.Database.Get<EngineerData>(x => !x.Deleted);
            // A region key of 4 inserts the pound unit into the label's format string, and any
            // other key inserts kilo.
            WeightLabel = string.Format(AppResources.Pages_FGas_GasUsageAmountLabel, EngineerData.GaldevioRegionKey == 4 ? AppResources.Unit_Pound : AppResources.Unit_Kilo);

            Subscribe();
        }

        private void Subscribe()
        {
            // The message name is this class's name, which matches what OpenProductList hands to
            // ProductListView. The string argument names the property to assign, and the null
            // source means senders of any origin are accepted.
            MessagingCenter.Subscribe<Product, string>(this, GetType().Name, (item, property) =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    // The property is looked up by name at runtime. The recalculation then uses
                    // the newly set SelectedProduct and the current _sWeight.
                    this.GetType().GetProperty(property).SetValue(this, item);
                    _gWPCalculator.CalcRequirements(SelectedProduct, _sWeight);
                });
            }, null);
        }

        /// <summary>
        /// This only removes the subscription if the sender type, argument type and message name
        /// match the ones in Subscribe.
        /// </summary>
        public void Unsubscribe() => MessagingCenter.Unsubscribe<Product, string>(this, GetType().Name);

        #endregion Constructor

        #region Commands

        private ICommand _productSelected;

        /// <summary>
        /// Same effect as the message handler, but for a direct selection, so the calculator always
        /// sees the latest product.
        /// </summary>
        public ICommand ProductSelected => _productSelected ??= new Command<Product>(async (selectedProduct) =>
        {
            SelectedProduct = selectedProduct;
            _gWPCalculator.CalcRequirements(SelectedProduct, _sWeight);
        });

        private ICommand _openProductList;

        /// <summary>
        /// Passes the label text, this class's name as the reply message and "SelectedProduct" as
        /// the property the reply should fill.
        /// </summary>
        public ICommand OpenProductList => _openProductList ??= new Command(async () =>
            await Navigation.PushAsync(new ProductListView(AppResources.Pages_FGas_GasUsageProductLabel, GetType().Name, nameof(SelectedProduct), GTO)));

        #endregion Commands
    }
}
