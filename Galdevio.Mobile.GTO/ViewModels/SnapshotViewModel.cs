/*
 * Records a stock snapshot (weight, purity and product) for a cylinder that is in stock, and marks
 * that cylinder ready for pickup. The constructor stores the services and loads the engineer and
 * the unit label. InitModels loads the product and cylinder lists and subscribes to messages. A
 * cylinder can come from the constructor, a scan, a typed number, the list command or a
 * "CylinderForGas" message, and each path ends in PopulateFields. SaveItem checks and parses the
 * fields, asks for a pickup reference, then saves a location record and the snapshot and closes
 * the page. The owner calls Unsubscribe to detach the message handlers.
 */
using Autofac;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Input;
using Galdevio.Mobile.GTO.Data.Models;
using Galdevio.Mobile.GTO.Data.Models.OtherTables;
using Galdevio.Mobile.GTO.Data.Models.StaticTables;
using Galdevio.Mobile.GTO.Helpers;
using Galdevio.Mobile.GTO.Interfaces;
using Galdevio.Mobile.GTO.Interfaces.ICore;
using Galdevio.Mobile.GTO.Interfaces.ViewModels;
using Galdevio.Mobile.GTO.Models.Core;
using Galdevio.Mobile.GTO.Models.Stock;
using Galdevio.Mobile.GTO.Views;
using Galdevio.Mobile.GTO.Views.PopUps;
using Galdevio.Mobile.Locale;
using Xamarin.Forms;

namespace Galdevio.Mobile.GTO.ViewModels
{
    public class SnapshotViewModel : BaseViewModel, IBaseViewModel
    {
        /// <summary>
        /// Holds the cylinder currently chosen. When it is null, SaveItem first resolves the typed
        /// number through UserChangedCylinderNumber.
        /// </summary>
        private CylinderGroup _cylinderGroup;
        private string _cylinderNumber;
        private CylinderLookupResult LookupResult { get; set; }

        public string CylinderNumber
        {
            get => _cylinderNumber;
            set { SetProperty(ref _cylinderNumber, value); }
        }

        private EngineerPermission eperm;
        public EngineerPermission Permissions
        {
            get => eperm;
            set
            {
                SetProperty(ref eperm, value);
            }
        }

        private List<CylinderGroup> cylinderGroupList;
        public List<CylinderGroup> CylinderGroupList
        {
            get => cylinderGroupList;
            set
            {
                SetProperty(ref cylinderGroupList, value);
            }
        }

        private List<Product> productList;
        public List<Product> ProductList
        {
            get => productList;
            set
            {
                SetProperty(ref productList, value);
            }
        }

        public string CylinderProduct
        {
            get => $"{AppResources.Pages_Stock_StockCylinderNuberLabel } {AppResources.Pages_Stock_StockProductLabel }";
        }

        private bool _isCylinderDetailsAvailable;
        public bool IsCylinderDetailsAvailable
        {
            get => _isCylinderDetailsAvailable;
            set
            {
                SetProperty(ref _isCylinderDetailsAvailable, value);
            }
        }

        private Product _selectedProduct = new Product();
        public Product SelectedProduct
        {
            get => _selectedProduct;
            set
            {
                SetProperty(ref _selectedProduct, value);
            }
        }

        private IGTO _gto;
        private IExternalCommsAccess _externalCommsAccess;
        private IEquipmentCore _equipmentCore;

        private ICommand _openScanner;
        /// <summary>
        /// The command is created once and then reused. The scan result, or the exception message
        /// if the scan fails, goes into CylinderNumber. It is then looked up exactly like a typed
        /// number.
        /// </summary>
        public ICommand OpenScanner => _openScanner ?? (_openScanner = new Command(async () =>
        {

            string result = string.Empty;
            try
            {
                result = await Scanner.GetScannerData();
            }
            catch (Exception ex)
            {
                result = ex.Message;
            }
            CylinderNumber = result;
            await UserChangedCylinderNumber();

        }));

        private string weightLabel = string.Empty;
        public string WeightLabel
        {
            get => weightLabel;
            set => SetProperty(ref weightLabel, value);
        }

        /// <summary>
        /// Amount and purity are held as strings formatted for the current culture. SaveItem parses
        /// them with double.TryParse.
        /// </summary>
        private string _amount_Culture = "0";
        public string Amount_Culture
        {
            get => _amount_Culture;
            set
            {
                SetProperty(ref _amount_Culture, value);
            }
        }

        private string _purity_Culture = "0";
        public string Purity_Culture
        {
            get => _purity_Culture;
            set
            {
                SetProperty(ref _purity_Culture, value);
            }
        }

        private VesselStockLocation _cylinderLocation;
        public VesselStockLocation CylinderLocation
        {
            get => _cylinderLocation;
            set
            {
                SetProperty(ref _cylinderLocation, value);
            }
        }

        private EngineerData edat;
        public EngineerData EngineerData
        {
            get => edat;
            set
            {
                SetProperty(ref edat, value);
            }
        }

        private ICommand _productSelected;
        public ICommand ProductSelected => _productSelected ?? (_productSelected = new Command<Product>(async (Product selectedProduct) =>
              {
                  SelectedProduct = selectedProduct;

              }));

        public SnapshotViewModel(CylinderGroup cylinder, IGTO gTO, IExternalCommsAccess externalCommsAccess, IEquipmentCore equipmentCore)
        {
            _cylinderGroup = cylinder;
            _externalCommsAccess = externalCommsAccess;
            _equipmentCore = equipmentCore;
            _gto = gTO;

            if (_cylinderGroup != null)
            {
                // This is true only when the passed cylinder has a non-blank number, a non-blank
                // product and a non-zero ProductKey. It stays false when no cylinder is passed.
                IsCylinderDetailsAvailable = !String.IsNullOrWhiteSpace(_cylinderGroup.CylinderNumber) && !string.IsNullOrWhiteSpace(_cylinderGroup.Product) && _cylinderGroup.ProductKey != 0;
            }

            //Get the loggedOn User to preselect the signee
            EngineerData = _gto.Database.Get<EngineerData>(x => x.Deleted == false);
            // Region key 4 selects the pound unit for the weight label. Any other region uses
            // kilograms.
            WeightLabel = string.Format(AppResources.Pages_FGas_GasUsageAmountLabel, EngineerData.GaldevioRegionKey == 4 ? AppResources.Unit_Pound : AppResources.Unit_Kilo);
        }

        public async Task InitModels()
        {
            // These favourite products are used below to set IsFavourite on each product.
            var Products = await _gto.LogonDatabase.GetFavoriteItems(typeof(Product), _gto);

            //Get all available CylinderKeys
            var query = VesselStockCore.ListOfCFMGroups_InStock_Query;

            // Keeps cylinders whose Location matches the localized stock title, ignoring case, and
            // that are neither ready for pickup nor disposable.
            CylinderGroupList = _gto.Database.GetList<CylinderGroup>(query, null)
                .Where(d => d.Location.Equals(AppResources.Pages_Stock_StockTitle, StringComparison.OrdinalIgnoreCase)
                            && !d.IsCylinderReadyForPickup() && !d.IsDisposable).ToList();

            //Get Permission and Enginner data
            Permissions = _gto.Database.Get<EngineerPermission>(x => x.Deleted == false);

            // The products load only when the list is null or empty. Later calls to InitModels
            // keep the list and skip the prefill, but Subscribe still runs on every call.
            if (!(ProductList?.Count() > 0))
            {
                ProductList = _gto.Database
                   .GetList<Product>().Select(x =>
                   {
                       // Each product is flagged as a favourite or not. The list is then sorted
                       // with favourites first, and by name within each group.
                       x.IsFavourite = Extensions.IsFavourite(x, Products);
                       return x;
                   }).OrderByDescending(x => x.IsFavourite).ThenBy(x => x.ProductName).ToList();

                //Cater for the default cylinder number
                if (_cylinderGroup != null)
                {
                    // The prefill must run after ProductList is set, because PopulateFields looks
                    // up the product in that list.
                    PopulateFields();

                }
            }
            Subscribe();
        }

        /// <summary>
        /// Copies the chosen cylinder's number, purity and weight into the fields, formatted for
        /// the current culture. A product is preselected only when the cylinder holds exactly one
        /// product key. For example, keys {12} select the product with ServerID 12. Keys {12, 15}
        /// leave productToSelect at 0, so only a product with ServerID 0 can match; otherwise
        /// SelectedProduct becomes null.
        /// </summary>
        void PopulateFields()
        {
            CylinderNumber = _cylinderGroup.CylinderNumber;
            Purity_Culture = _cylinderGroup.MinPurityNonFormattedValue.ToString(CultureInfo.CurrentCulture);
            Amount_Culture = _cylinderGroup.CurrentWeight.ToString(CultureInfo.CurrentCulture);

            int productToSelect = 0;

            if (_cylinderGroup.ContainsProductKeyList.Count == 1)
            {
                productToSelect = _cylinderGroup.ContainsProductKeyList.First();
            }

            SelectedProduct = ProductList
                .Where(x => x.ServerID == productToSelect)
                .FirstOrDefault();

        }

        private ICommand _cylinderSelectCommand;
        /// <summary>
        /// Selecting a cylinder from the list replaces the current cylinder and refills the fields.
        /// </summary>
        public ICommand CylinderSelectCommand => _cylinderSelectCommand ?? (_cylinderSelectCommand = new Command<CylinderGroup>(async (CylinderGroup selectedCylinder) =>
        {
            _cylinderGroup = selectedCylinder;
            PopulateFields();
        }));

        private void Subscribe()
        {
            //load in the selected product
            MessagingCenter.Subscribe<Product, string>(this, GetType().Name, (Product item, string property) => {

                // The change is posted to the main thread so that bound UI updates happen there.
                Device.BeginInvokeOnMainThread(() =>
                {
                    GetType().GetProperty(property).SetValue(this, item);
                });

            });

            //Load in the cylinder details
            MessagingCenter.Subscribe<CylinderGroup>(this, "CylinderForGas", (CylinderGroup item) => {

                // A cylinder sent by another page replaces the current one, and the fields are
                // refilled on the main thread.
                Device.BeginInvokeOnMainThread(() =>
                {
                    _cylinderGroup = item;
                    PopulateFields();
                });

            });
        }

        public void Unsubscribe()
        {
            // Uses the same message names and type arguments as Subscribe, which the unsubscribe
            // needs to match the handlers.
            MessagingCenter.Unsubscribe<Product, string>(this, GetType().Name);
            MessagingCenter.Unsubscribe<CylinderGroup>(this, "CylinderForGas");
        }

        private ICommand _saveItem;
        public ICommand SaveItem => _saveItem ?? (_saveItem = new Command(
            async () =>
            {
                // A cylinder number is required. A typed number with no resolved cylinder is only
                // looked up here, and the method returns. The user must then save again to record
                // the snapshot.
                if (!string.IsNullOrEmpty(CylinderNumber))
                {
                    if (_cylinderGroup == null)
                    {
                        await UserChangedCylinderNumber();
                        return;
                    }
                    // A blank amount or purity counts as "0". A value that cannot be parsed shows
                    // a warning naming that field.
                    if (double.TryParse((String.IsNullOrWhiteSpace(Amount_Culture)) ? "0" : Amount_Culture, out double weight))
                    {
                        if (double.TryParse((String.IsNullOrWhiteSpace(Purity_Culture)) ? "0" : Purity_Culture, out double purity))
                        {
                            // The snapshot is tied to the first vessel stock GUID of the cylinder
                            // group. Tare weight and batch key are always 0, and the time is taken
                            // in UTC.
                            VesselSnapshot snapshot = new VesselSnapshot
                            {
                                LocalGuid = Guid.NewGuid(),
                                VesselStock_Guid = _cylinderGroup.VesselStock_GuidList.FirstOrDefault(),
                                CylinderNumber = CylinderNumber,
                                ProductKey = SelectedProduct == null ? 0 : SelectedProduct.ServerID,
                                Purity = purity,
                                Weight = weight,
                                TareWeight = 0,
                                EngineerKey = EngineerData.ServerID,
                                EngineerName = EngineerData.FullName,
                                BatchKey = 0,
                                SnapshotDateUTC = DateTime.UtcNow
                            };

                            // An empty result means the snapshot is valid. Otherwise the returned
                            // text is shown as the warning.
                            var valid = await snapshot.IsValid();

                            if (string.IsNullOrEmpty(valid))
                            {
                                var pickupReference = string.Empty;

                                StringBuilder stringForPopup = new StringBuilder($"{AppResources.App_ActionSheet_Ready_For_Pickup}:");
                                stringForPopup.Append(System.Environment.NewLine + CylinderNumber);
                                var refPagePopup = new EnterReferenceView(AppResources.App_ActionSheet_Ready_For_Pickup, stringForPopup.ToString(), 50, true, "");
                                // When the popup closes, this copies the entered reference from
                                // its view model, using an empty string when the reference is
                                // null.
                                refPagePopup.Disappearing += (object o, EventArgs i) =>
                                {
                                    pickupReference = (refPagePopup.BindingContext as EnterReferenceViewModel).Reference ?? string.Empty;
                                };
                                // Records are saved and the page closes only when Show returns
                                // true. Otherwise nothing is written and the page stays open.
                                if (await refPagePopup.Show())
                                {
                                    // The pickup marker uses the same vessel stock GUID as the
                                    // snapshot and the ReadyForPickup location type.
                                    CylinderLocation = new VesselStockLocation
                                    {
                                        LocalGuid = Guid.NewGuid(),
                                        VesselStock_Guid = _cylinderGroup.VesselStock_GuidList.FirstOrDefault(),
                                        VesselStockLocationTypeKey = (int)VesselStockLocationTypeEnum.ReadyForPickup,
                                        Reference = pickupReference
                                    };

                                    //Save Snapshot with marker, flag for processing 
                                    _gto.Database.Save(CylinderLocation);
                                    // The location record is saved before the snapshot.
                                    _gto.Database.Save(snapshot);

                                    await Navigation.PopAsync();
                                }
                            }
                            else
                            {
                                await Application.Current.MainPage.DisplayAlert(AppResources.Pages_Stock_Snaphot_Warning, valid, AppResources.App_Alert_OK);
                            }
                        }
                        else
                        {
                            await Application.Current.MainPage.DisplayAlert(AppResources.Pages_Stock_Snaphot_Warning, string.Format(AppResources.Pages_SomethingIsInvalid, AppResources.Pages_FGas_Purity), AppResources.App_Alert_OK);
                        }
                    }
                    else
                    {
                        await Application.Current.MainPage.DisplayAlert(AppResources.Pages_Stock_Snaphot_Warning, string.Format(AppResources.Pages_SomethingIsInvalid, AppResources.App_Amount), AppResources.App_Alert_OK);
                    }
                }
                else
                {
                    await Application.Current.MainPage.DisplayAlert(AppResources.Pages_Stock_Snaphot_Warning, AppResources.Models_GasUsage_GasUsageCylinderNumberRequired, AppResources.App_Alert_OK);
                }

            }));

        internal async Task UserChangedCylinderNumber()
        {
            // A blank number clears every field and the current cylinder.
            if (String.IsNullOrWhiteSpace(CylinderNumber))
            {
                ResetFields();
                return;
            }

            // Looks for an in-stock cylinder whose number matches, ignoring case, and whose
            // current location type is not ReadyForPickup. Unlike the list filter in InitModels,
            // this check uses the location type key and does not exclude disposable cylinders.
            var cylinderGroup = _gto.Database.GetList<CylinderGroup>(VesselStockCore.ListOfCFMGroups_InStock_Query, null)
                ?.Where(x => x.Location.Equals(AppResources.Pages_Stock_StockTitle, StringComparison.OrdinalIgnoreCase)
                && x.CylinderNumber.Equals(this.CylinderNumber, StringComparison.OrdinalIgnoreCase)
                && x.CurrentVesselStockLocationTypeKey != (int)VesselStockLocationTypeEnum.ReadyForPickup)
                ?.FirstOrDefault();

            if (cylinderGroup != null)
            {
                _cylinderGroup = cylinderGroup;
                PopulateFields();
            }
            else
            {
                // When no cylinder matches, the user is warned and the fields are cleared.
                await Application.Current.MainPage.DisplayAlert(AppResources.Pages_Stock_Snaphot_Warning, AppResources.Pages_Stock_Snapshot_NotInStockMsg, AppResources.App_Alert_OK);
                ResetFields();
            }
        }

        void ResetFields()
        {
            CylinderNumber = string.Empty;
            // Resetting sets purity to "100", while its initial value is "0". Clearing
            // _cylinderGroup makes the next save look the cylinder up again.
            Purity_Culture = "100";
            Amount_Culture = "0";
            SelectedProduct = new Product();
            _cylinderGroup = null;
        }
    }
}
