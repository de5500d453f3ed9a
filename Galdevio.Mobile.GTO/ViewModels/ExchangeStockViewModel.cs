/*
 * Drives a cylinder exchange screen for a job: one cylinder is given to the site and another is
 * recorded as collected from it, optionally with the product and amount it holds. The constructor
 * starts InitModels without waiting for it. InitModels loads lookup data, subscribes to messages
 * and resets the page through InitPageInfo. Every way of choosing the give cylinder (scanner, list
 * selection, message or typed number) runs UpdateCylinderModelBasedOnName and then
 * SetGiveCylinder. After that, a black ControlTextColor together with a non-blank number marks the
 * cylinder as not found, so a capacity can be entered and CreateGiveCylinderWithCapacity can build
 * a new one. SaveExchange validates everything and writes the exchange records in one transaction.
 */
using Xamarin.Forms;
using System.Threading.Tasks;
using Galdevio.Mobile.GTO.Data.Models.OtherTables;
using System.Windows.Input;
using System.Linq;
using Galdevio.Mobile.GTO.Data.Models.StaticTables;
using Galdevio.Mobile.GTO.Data.Models;
using System;
using Galdevio.Mobile.GTO.UserControls;
using Galdevio.Mobile.GTO.Views.Stock;
using Galdevio.Mobile.GTO.Models.Stock;
using Galdevio.Mobile.GTO.Models.Core;
using Galdevio.Mobile.Locale;
using System.Collections.Generic;
using Galdevio.Mobile.GTO.Interfaces;
using Galdevio.Mobile.GTO.Views.FGas;
using Galdevio.Mobile.GTO.Helpers;

namespace Galdevio.Mobile.GTO.ViewModels
{
    /// <summary>
    /// Holds one exchange at a time; after a save, InitPageInfo clears the state so another
    /// exchange can be entered on the same page.
    /// </summary>
    public class ExchangeStockViewModel : BaseViewModel, Interfaces.ViewModels.IBaseViewModel
    {
        private JobCore jobcore;
        private EngineerData edat;
        private EngineerPermission eperm;
        private string collectcapacityname = string.Empty;
        private string weightlabel = string.Empty;
        private string capacitywithunit = string.Empty;
        /// <summary>
        /// Null means no give cylinder is chosen, which hides the collect fields through
        /// CollectItemsVisible.
        /// </summary>
        private VesselStock _giveCylinder = null;
        /// <summary>
        /// Only CreateGiveCylinderWithCapacity sets this, for a newly built cylinder; SaveExchange
        /// later replaces it with the exchange location.
        /// </summary>
        private VesselStockLocation _giveCylinderLocation = null;
        private VesselStock _collectCylinder = null;
        private List<Product> _productList = null;
        private Product _selectedProduct = null;
        /// <summary>
        /// Backs CollectCylinderUsage, the product usage record for the collected cylinder, linked
        /// to it by LocalGuid.
        /// </summary>
        private VesselUsage _baseUsage;
        private bool _containsProduct;
        private string _capacityGive_Culture;
        private bool _isUnknownSerial;
        private bool _haveNotFoundCylinder;
        private bool _enableGiveCapacity;
        /// <summary>
        /// Source of both LogonDatabase (favourites) and Database (all stock, job and engineer
        /// records) used below.
        /// </summary>
        private IGTO GTO;
        private IExternalCommsAccess _externalCommsAccess;
        private Interfaces.ICore.IEquipmentCore _equipmentCore;

        public JobCore JobCore
        {
            get { return jobcore; }
            set { SetProperty(ref jobcore, value, nameof(JobCore)); }
        }

        public EngineerData EngineerData
        {
            get { return edat; }
            set { SetProperty(ref edat, value, nameof(EngineerData)); }
        }

        public EngineerPermission Permissions
        {
            get { return eperm; }
            set { SetProperty(ref eperm, value, nameof(Permissions)); }
        }

        private List<CylinderGroup> cylinderGroupList;
        public List<CylinderGroup> CylinderGroupList
        {
            get { return cylinderGroupList; }
            set { SetProperty(ref cylinderGroupList, value, nameof(CylinderGroupList)); }
        }

        public VesselStock GiveCylinder
        {
            get { return _giveCylinder; }
            // CollectItemsVisible is derived from this value, so it is raised by hand here.
            // Clearing the cylinder also resets ContainsProduct, which raises AddProductDetail,
            // and resets IsUnknownSerial, which blanks the collect cylinder number.
            set
            {
                SetProperty(ref _giveCylinder, value, nameof(GiveCylinder));
                OnPropertyChanged(nameof(CollectItemsVisible));
                if (value == null)
                {
                    ContainsProduct = false;
                    IsUnknownSerial = false;
                }
                else
                {
                    FocusViewItem("collectCylinderEntry");
                }
            }
        }

        public VesselStockLocation GiveCylinderLocation
        {
            get { return _giveCylinderLocation; }
            set { SetProperty(ref _giveCylinderLocation, value, nameof(GiveCylinderLocation)); }
        }

        public VesselStock CollectCylinder
        {
            get { return _collectCylinder; }
            set { SetProperty(ref _collectCylinder, value, nameof(CollectCylinder)); }
        }

        public List<Product> ProductList
        {
            get { return _productList; }
            set { SetProperty(ref _productList, value, nameof(ProductList)); }
        }

        public Product SelectedProduct
        {
            get { return _selectedProduct; }
            set { SetProperty(ref _selectedProduct, value, nameof(SelectedProduct)); }
        }

        public VesselUsage CollectCylinderUsage
        {
            get { return _baseUsage; }
            set { SetProperty(ref _baseUsage, value, nameof(CollectCylinderUsage)); }
        }

        /// <summary>
        /// Recomputed on each read; the GiveCylinder setter raises its change notification.
        /// </summary>
        public bool CollectItemsVisible => GiveCylinder != null;
        /// <summary>
        /// Holds "#000000" while no give cylinder is found and the PrimaryColor hex once one is.
        /// The commands compare it with "#000000" to decide HaveNotFoundCylinder. It has no change
        /// notification, so callers raise it themselves.
        /// </summary>
        public string ControlTextColor { get; set; }
        /// <summary>
        /// Typed or scanned text. SetGiveCylinder leaves it unchanged when the lookup finds
        /// nothing, so CreateGiveCylinderWithCapacity can still use it as the number of a new
        /// cylinder.
        /// </summary>
        public string GiveCylinderNumber { get; set; }
        public string ExchangeCylinderName { get => $"{AppResources.App_Exchange} {AppResources.Pages_FGas_GasUsageCylinderNumberLabel}"; }
        public string CollectCylinderName { get => $"{AppResources.App_ActionSheet_Collect} {AppResources.Pages_FGas_GasUsageCylinderNumberLabel}"; }
        public string CollectCapacityName { get => collectcapacityname; set => SetProperty(ref collectcapacityname, value, nameof(CollectCapacityName)); }
        public string WeightLabel { get => weightlabel; set => SetProperty(ref weightlabel, value, nameof(WeightLabel)); }
        public string ContainsProductLabel => $"{AppResources.Gas_Contains} {AppResources.Pages_Stock_StockProductLabel}";
        public bool ContainsProduct
        {
            get { return _containsProduct; }
            set
            {
                SetProperty(ref _containsProduct, value, nameof(ContainsProduct));
                OnPropertyChanged(nameof(AddProductDetail));
            }
        }
        /// <summary>
        /// True only when the product switch is on and a give cylinder is chosen. SaveExchange uses
        /// it to decide whether the usage record is validated, linked to the job and saved.
        /// </summary>
        public bool AddProductDetail => ContainsProduct && CollectItemsVisible;
        public string ReferenceNote { get; set; }
        /// <summary>
        /// These text fields back numeric entries. SaveExchange and CreateGiveCylinderWithCapacity
        /// parse them with double.TryParse and treat blank as "0".
        /// </summary>
        public string Capacity_Culture { get; set; }
        public string Amount_Culture { get; set; }
        public string Purity_Culture { get; set; }
        public string CapacityGive_Culture
        {
            get { return _capacityGive_Culture; }
            set { SetProperty(ref _capacityGive_Culture, value, nameof(CapacityGive_Culture)); }
        }

        /// <summary>
        /// Turning this on while a collect cylinder exists gives it a generated number: "EX", the
        /// engineer's ServerID, then the UTC time as twelve digits (yyMMddHHmmss). For example,
        /// ServerID 42 yields "EX42" followed by those twelve digits. Turning it off blanks the
        /// number, even one typed by hand. CollectCylinder is raised because only a nested property
        /// changed.
        /// </summary>
        public bool IsUnknownSerial
        {
            get { return _isUnknownSerial; }
            set
            {
                SetProperty(ref _isUnknownSerial, value, nameof(IsUnknownSerial));
                if (value && CollectCylinder != null)
                {
                    // Relies on EngineerData having been loaded by InitModels.
                    CollectCylinder.CylinderNumber = $"EX{EngineerData.ServerID}{DateTime.UtcNow.ToString("yyMMddHHmmss")}";
                }
                else if (!value && CollectCylinder != null)
                {
                    CollectCylinder.CylinderNumber = string.Empty;
                }

                OnPropertyChanged(nameof(CollectCylinder));
                OnPropertyChanged(nameof(IsUnknownSerialColor));
            }
        }

        /// <summary>
        /// The highlight colour is read from the first merged resource dictionary under the key
        /// "SecondaryColor".
        /// </summary>
        public string IsUnknownSerialColor
        {
            get
            {
                return IsUnknownSerial ?
                       ((Color)Application.Current.Resources.MergedDictionaries.First()["SecondaryColor"]).GetHexString() :
                       "#000000";
            }
        }

        public string UnknownSerialLabel => $"{AppResources.App_Unknown} {AppResources.Pages_Customer_Equipment_SerialNumber}";
        public string CapacityWithUnit { get => capacitywithunit; set => SetProperty(ref capacitywithunit, value, nameof(CapacityWithUnit)); }

        /// <summary>
        /// Not-found also enables the give capacity entry and moves focus there. Found, or cleared,
        /// disables it and focuses the collect cylinder entry.
        /// </summary>
        public bool HaveNotFoundCylinder
        {
            get { return _haveNotFoundCylinder; }
            set
            {
                SetProperty(ref _haveNotFoundCylinder, value, nameof(HaveNotFoundCylinder));
                EnableGiveCapacity = value;
                if (value)
                {
                    FocusViewItem("giveCapacityEntry");
                }
                else
                {
                    FocusViewItem("collectCylinderEntry");
                }
            }
        }

        public bool EnableGiveCapacity
        {
            get { return _enableGiveCapacity; }
            set { SetProperty(ref _enableGiveCapacity, value, nameof(EnableGiveCapacity)); }
        }

        /// <summary>
        /// InitModels is not awaited, so the page can bind at once. Until it finishes, ProductList,
        /// EngineerData, CollectCylinder and CollectCylinderUsage are still null.
        /// </summary>
        public ExchangeStockViewModel(JobCore _job, IGTO gTO, IExternalCommsAccess externalCommsAccess, Interfaces.ICore.IEquipmentCore equipmentCore)
        {
            JobCore = _job;
            GTO = gTO;
            _equipmentCore = equipmentCore;
            _externalCommsAccess = externalCommsAccess;
            InitModels().SafeFireAndForget();
        }

        /// <summary>
        /// Favourites are read first so each product can be flagged before sorting: favourites
        /// first, then by name. CylinderGroupList keeps only in-stock groups that are not ready for
        /// pickup.
        /// </summary>
        public async Task InitModels()
        {
            var favouriteData = await GTO.LogonDatabase.GetFavoriteItems(typeof(Product), GTO);

            CylinderGroupList = GTO.Database.GetList<CylinderGroup>(VesselStockCore.ListOfCFMGroups_InStock_Query)
                                            .Where(x => !x.IsCylinderReadyForPickup())
                                            .ToList();

            EngineerData = GTO.Database.Get<EngineerData>(x => !x.Deleted);
            Permissions = GTO.Database.Get<EngineerPermission>(x => !x.Deleted);
            ProductList = GTO.Database.GetList<Product>()
                                .Select(x =>
                                {
                                    x.IsFavourite = Helpers.Extensions.IsFavourite(x, favouriteData);
                                    return x;
                                })
                                .OrderByDescending(x => x.IsFavourite)
                                .ThenBy(x => x.ProductName)
                                .ToList();

            // A "select" entry with ServerID 0 goes at index 0 and is chosen by default. If the
            // user never picks a product, SaveExchange writes ProductKey 0.
            ProductList.Insert(0, new Product() { ServerID = 0, ProductName = AppResources.UserControls_Picker_Select });
            SelectedProduct = ProductList.FirstOrDefault();

            // All three unit labels show pounds for the Australia region and kilograms for every
            // other region.
            this.CollectCapacityName = $"{AppResources.App_ActionSheet_Collect} {AppResources.App_Capacity} ({(EngineerData.GaldevioRegionKey == (int)enumGaldevioRegion.Australia ? AppResources.Unit_Pound : AppResources.Unit_Kilo)})";
            this.WeightLabel = string.Format(AppResources.Pages_FGas_GasUsageAmountLabel, (EngineerData.GaldevioRegionKey == (int)enumGaldevioRegion.Australia ? AppResources.Unit_Pound : AppResources.Unit_Kilo));
            this.CapacityWithUnit = $"{AppResources.App_Exchange} {AppResources.App_Capacity} ({(EngineerData.GaldevioRegionKey == (int)enumGaldevioRegion.Australia ? AppResources.Unit_Pound : AppResources.Unit_Kilo)})";

            // Both run last, so message handlers and the page reset see the loaded EngineerData
            // and lists.
            Subscribe();
            InitPageInfo();
        }

        /// <summary>
        /// Registers the two message handlers that Unsubscribe removes. Both run their work on the
        /// main thread because they change bound properties and may push a page.
        /// </summary>
        private void Subscribe()
        {
            // The message key is this class's name. The sender passes a Product and the name of
            // the property to set on this view model, and reflection assigns it. The name must
            // match a public property that accepts a Product.
            MessagingCenter.Subscribe(this, GetType().Name, (Product item, string property) =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    GetType().GetProperty(property).SetValue(this, item);
                });
            });

            // Runs the same lookup as CylinderSelectCommand for a cylinder group sent from another
            // page. A null group becomes an empty number, so the lookup returns null.
            MessagingCenter.Subscribe(this, "CylinderForGas", (CylinderGroup item) =>
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    string tmpCylinder = item?.CylinderNumber ?? string.Empty;
                    var updatedCyl = await UpdateCylinderModelBasedOnName(tmpCylinder);
                    SetGiveCylinder(updatedCyl);

                    // Black means the lookup found nothing, and the non-blank check means
                    // something was entered. For example, an unmatched "AB12" leaves the number as
                    // "AB12" with black text, so HaveNotFoundCylinder becomes true and capacity
                    // entry opens.
                    if (ControlTextColor == "#000000" && !string.IsNullOrWhiteSpace(GiveCylinderNumber))
                    {
                        HaveNotFoundCylinder = true;
                    }
                    else
                    {
                        HaveNotFoundCylinder = false;
                    }
                });
            });
        }

        /// <summary>
        /// The type arguments and keys must match those used in Subscribe, or the handlers stay
        /// registered and keep receiving messages.
        /// </summary>
        public void Unsubscribe()
        {
            MessagingCenter.Unsubscribe<Product, string>(this, GetType().Name);
            MessagingCenter.Unsubscribe<CylinderGroup>(this, "CylinderForGas");
        }

        /// <summary>
        /// Starts a fresh exchange: a new collect cylinder and a usage record tied to it by
        /// LocalGuid, with fixed type keys. CollectCylinder is created before GiveCylinder is
        /// cleared, because the GiveCylinder setter resets IsUnknownSerial, which writes to
        /// CollectCylinder.
        /// </summary>
        private void InitPageInfo()
        {
            CollectCylinder = new VesselStock()
            {
                LocalGuid = Guid.NewGuid(),
                CylinderNumber = string.Empty,
                VesselTypeKey = 1
            };

            CollectCylinderUsage = new VesselUsage()
            {
                LocalGuid = Guid.NewGuid(),
                VesselStock_Guid = CollectCylinder.LocalGuid,
                Purity = 0,
                Amount = 0,
                InOutKey = 1,
                VesselUsageTypeKey = 6
            };

            GiveCylinder = null;
            GiveCylinderNumber = string.Empty;
            ControlTextColor = "#000000";
            HaveNotFoundCylinder = false;

            Amount_Culture = CollectCylinderUsage.Amount.ToString();
            Purity_Culture = CollectCylinderUsage.Purity.ToString();
            // Keeps any non-blank capacity text already present and turns null or whitespace into
            // an empty string.
            CapacityGive_Culture = string.IsNullOrWhiteSpace(CapacityGive_Culture) ? string.Empty : CapacityGive_Culture;
            Capacity_Culture = CollectCylinder.Capacity.ToString();


            // These properties either have no notifying setter or were changed only in nested
            // fields, so the view is told about them here.
            OnPropertyChanged(nameof(CollectCylinder));
            OnPropertyChanged(nameof(GiveCylinder));
            OnPropertyChanged(nameof(GiveCylinderNumber));
            OnPropertyChanged(nameof(ControlTextColor));
            OnPropertyChanged(nameof(Amount_Culture));
            OnPropertyChanged(nameof(Purity_Culture));

            // Puts focus on the give cylinder entry so the next exchange can start at once.
            FocusViewItem("giveCylinderEntry");
        }

        /// <summary>
        /// Looks up a named control on the top page of the navigation stack. "productWeightEntry"
        /// is a DismissableNumericEntry; every other name is an EntryCellView. Nothing happens when
        /// there is no navigation, no page or no match. Exceptions are swallowed so a focus failure
        /// never interrupts the caller.
        /// </summary>
        private void FocusViewItem(string viewName)
        {
            try
            {
                var lastPage = Navigation?.NavigationStack?.LastOrDefault();
                if (lastPage != null)
                {
                    if (viewName == "productWeightEntry")
                    {
                        lastPage.FindByName<DismissableNumericEntry>(viewName)?.Focus();
                    }
                    else
                    {
                        lastPage.FindByName<EntryCellView>(viewName)?.Focus();
                    }
                }
            }
            catch { }
        }

        public ICommand CylinderSelectCommand
        {
            get
            {
                // Created on first read and reused after that, as are the other commands below.
                return _cylinderSelectCommand ??
                    (_cylinderSelectCommand = new Command<CylinderGroup>(async (CylinderGroup selectedCylinder) =>
                    {
                        // The command body returns at once and the lookup continues on the main
                        // thread, since it may push a selection page and updates bound properties.
                        Device.BeginInvokeOnMainThread(async () =>
                        {
                            string tmpCylinder = selectedCylinder?.CylinderNumber ?? string.Empty;
                            var updatedCyl = await UpdateCylinderModelBasedOnName(tmpCylinder);
                            SetGiveCylinder(updatedCyl);

                            if (ControlTextColor == "#000000" && !string.IsNullOrWhiteSpace(GiveCylinderNumber))
                            {
                                HaveNotFoundCylinder = true;
                            }
                            else
                            {
                                HaveNotFoundCylinder = false;
                            }
                        });
                    }));
            }
        }
        private ICommand _cylinderSelectCommand;

        public ICommand OpenScanner
        {
            get
            {
                // Puts the scan result into GiveCylinderNumber before the lookup. That way a
                // result with no match is kept as the number for a new cylinder.
                return _openScanner ??
                    (_openScanner = new Command(async () =>
                    {
                        string result = string.Empty;

                        try
                        {
                            result = await Helpers.Scanner.GetScannerData();
                        }
                        catch (Exception ex)
                        {
                            result = ex.Message;
                        }

                        GiveCylinderNumber = result;
                        SetGiveCylinder(await UpdateCylinderModelBasedOnName(result));

                        if (ControlTextColor == "#000000" && !string.IsNullOrWhiteSpace(GiveCylinderNumber))
                        {
                            HaveNotFoundCylinder = true;
                        }
                        else
                        {
                            HaveNotFoundCylinder = false;
                        }
                    }));
            }
        }
        private ICommand _openScanner;

        public ICommand OpenScanner2
        {
            get
            {
                // Scans a number for the collect cylinder instead. On failure the error is shown
                // and the existing number stays.
                return _openScanner2 ??
                    (_openScanner2 = new Command(async () =>
                    {
                        string result = string.Empty;

                        try
                        {
                            result = await Helpers.Scanner.GetScannerData();
                            CollectCylinder.CylinderNumber = result;
                        }
                        catch (Exception ex)
                        {
                            result = ex.Message;
                            await App.Current.MainPage.DisplayAlert(AppResources.App_Error, result, AppResources.App_ActionSheet_Cancel);
                        }
                        // Raised on both paths because only CylinderNumber inside CollectCylinder
                        // changed.
                        OnPropertyChanged(nameof(CollectCylinder));
                    }));
            }
        }
        private ICommand _openScanner2;

        public ICommand OpenCFM
        {
            get
            {
                return _openCFM ??
                    (_openCFM = new Command(async () =>
                    {
                        // Opens the cylinder list page with the "SHOW_ALL_EXCEPT_RFP" filter,
                        // passing along this page's services and job.
                        await Navigation.PushAsync(new CFMView2(AppResources.Pages_Stock_CFMTitle, GTO, _externalCommsAccess, _equipmentCore, JobCore, true, false, "SHOW_ALL_EXCEPT_RFP"));
                    }));
            }
        }
        private ICommand _openCFM;

        public ICommand ProductSelected
        {
            get
            {
                // Stores the picked product and moves focus to the weight entry so the amount can
                // be typed next.
                return _productSelected ??
                    (_productSelected = new Command<Product>(async (Product selectedProduct) =>
                    {
                        IsBusy = true;
                        SelectedProduct = selectedProduct;
                        if (SelectedProduct != null)
                        {
                            FocusViewItem("productWeightEntry");
                        }
                        IsBusy = false;
                    }));
            }
        }
        private ICommand _productSelected;

        /// <summary>
        /// Shows the lookup result as the give cylinder. When nothing is found, the typed number
        /// stays, the text turns black and the collect capacity is unchanged. When a cylinder is
        /// found, its number replaces the text and its capacity is copied to the collect cylinder.
        /// For example, Capacity 12.5 sets CollectCylinder.Capacity to 12.5 and
        /// CapacityGive_Culture to "12.5".
        /// </summary>
        public void SetGiveCylinder(VesselStockCore _giveCylinder)
        {
            GiveCylinder = _giveCylinder?.VesselStock;
            GiveCylinderNumber = GiveCylinder == null ? GiveCylinderNumber : GiveCylinder.CylinderNumber;
            ControlTextColor = GiveCylinder == null ? "#000000" : ((Color)Application.Current.Resources.MergedDictionaries.First()["PrimaryColor"]).GetHexString();

            if (_giveCylinder != null)
            {
                CollectCylinder.Capacity = GiveCylinder.Capacity;
            }

            CapacityGive_Culture = GiveCylinder?.Capacity.ToString() ?? string.Empty;
            Capacity_Culture = CollectCylinder.Capacity.ToString();
            OnPropertyChanged(nameof(Capacity_Culture));
            OnPropertyChanged(nameof(CollectCylinder));
            OnPropertyChanged(nameof(GiveCylinder));
            OnPropertyChanged(nameof(GiveCylinderNumber));
            OnPropertyChanged(nameof(ControlTextColor));
        }

        /// <summary>
        /// Builds a give cylinder from a typed number that matched no stock. Blank capacity parses
        /// as 0 and just clears GiveCylinder. A positive value first checks whether the number is
        /// already an in-stock group. If it is not, a new cylinder is built with a Collected
        /// location whose reference is "EXNG GEN " plus the work order number. If it is, the user
        /// is warned and the number is cleared. Text that cannot be parsed shows an alert and
        /// leaves GiveCylinder as it was.
        /// </summary>
        public async Task CreateGiveCylinderWithCapacity()
        {
            if (double.TryParse(string.IsNullOrWhiteSpace(CapacityGive_Culture) ? "0" : CapacityGive_Culture, out double _capacity))
            {
                if (_capacity > 0)
                {
                    var storedCylinder = GTO.Database.GetList<CylinderGroup>(VesselStockCore.GetCFMGroup_InStock_Query(GiveCylinderNumber))?.FirstOrDefault();

                    if (storedCylinder == null)
                    {
                        GiveCylinder = new VesselStock()
                        {
                            LocalGuid = Guid.NewGuid(),
                            CylinderNumber = GiveCylinderNumber,
                            Capacity = _capacity,
                            VesselTypeKey = 1
                        };

                        GiveCylinderLocation = new VesselStockLocation()
                        {
                            LocalGuid = Guid.NewGuid(),
                            VesselStock_Guid = GiveCylinder.LocalGuid,
                            VesselStockLocationTypeKey = Convert.ToInt32(CylinderLocation.VesselStockLocationTypeKey.Collected),
                            Reference = "EXNG GEN " + (JobCore.Job.ClientWorkOrderNumber ?? string.Empty)
                        };
                    }
                    else
                    {
                        await Application.Current.MainPage.DisplayAlert(AppResources.Pages_FGas_JobIsValidWarning, string.Format(AppResources.Pages_SomethingIsInUse, AppResources.Pages_FGas_GasUsageCylinderNumberPlaceholder), AppResources.App_Alert_OK);
                        GiveCylinder = null;
                        GiveCylinderNumber = string.Empty;
                    }
                }
                else
                    GiveCylinder = null;
            }
            else
            {
                await Application.Current.MainPage.DisplayAlert(AppResources.Pages_FGas_GasUsageIsValidWarningTitle, string.Format(AppResources.Pages_SomethingIsInvalid, $"{AppResources.App_Capacity}/{AppResources.Pages_Customer_Equipment_ContentEquipmentChargeLabel}"), AppResources.App_Alert_OK);
            }

            // This method has no parameter of this name, so _giveCylinder is the field; the test
            // equals GiveCylinder != null.
            if (_giveCylinder != null)
            {
                CollectCylinder.Capacity = GiveCylinder.Capacity;
            }

            CapacityGive_Culture = GiveCylinder?.Capacity.ToString() ?? string.Empty;
            Capacity_Culture = CollectCylinder.Capacity.ToString();
            OnPropertyChanged(nameof(Capacity_Culture));
            OnPropertyChanged(nameof(CollectCylinder));
            OnPropertyChanged(nameof(GiveCylinder));
            OnPropertyChanged(nameof(GiveCylinderNumber));
        }

        /// <summary>
        /// Called when the give cylinder number is typed. It runs the same lookup and not-found
        /// test as the scanner and list paths.
        /// </summary>
        public async Task CylinderChanged()
        {
            SetGiveCylinder(await UpdateCylinderModelBasedOnName(GiveCylinderNumber));

            if (ControlTextColor == "#000000" && !string.IsNullOrWhiteSpace(GiveCylinderNumber))
            {
                HaveNotFoundCylinder = true;
            }
            else
            {
                HaveNotFoundCylinder = false;
            }
        }

        /// <summary>
        /// Returns null for a blank number without querying. Otherwise it loads every undeleted
        /// cylinder whose number matches ignoring case. It drops those permanently out of stock or
        /// currently sold to a customer, and by default returns the heaviest by CurrentWeight. If
        /// the remaining cylinders form more than one display group, the user picks one on a
        /// selection page. Returns null when nothing remains.
        /// </summary>
        public async Task<VesselStockCore> UpdateCylinderModelBasedOnName(string cylinderNumber)
        {
            if (string.IsNullOrWhiteSpace(cylinderNumber))
                return null;

            var _models = await GTO.Database.GetList<VesselStock>(x => !x.Deleted && x.CylinderNumber.ToUpper() == cylinderNumber.ToUpper())
                                        .SelectAsync(async x => await VesselStockCore.InitAsync(x.LocalGuid, GTO, _equipmentCore));

            // A cylinder whose current location is null passes the second filter, because null
            // never equals the SellToCustomer key.
            _models = _models.Where(x => x.IsNotPermanentlyOutOfStock(x.GetCurrentLocation())).Where(x => x.GetCurrentLocation()?.VesselStockLocation.VesselStockLocationTypeKey != (int)CylinderLocation.VesselStockLocationTypeKey.SellToCustomer);

            VesselStockCore firstCylinder = _models.OrderByDescending(w => w.CurrentWeight()).FirstOrDefault();

            // A single match skips grouping and returns that cylinder.
            if (_models.Count() > 1)
            {
                // Sorts the engineer's own cylinders first, then those with no engineer name, then
                // by engineer name, location, number and product. GroupBy keeps groups in order of
                // first appearance, so this order decides the order of the picker list. Cylinders
                // identical in every key field share one group, counted by Quantity.
                var createCGroup = _models.OrderByDescending(x => x.GetCurrentLocation().VesselStockLocation.EngineerKey == EngineerData.ServerID)
                                          .ThenByDescending(x => string.IsNullOrEmpty(x.GetCurrentLocation().VesselStockLocation.EngineerName))
                                          .ThenBy(x => x.GetCurrentLocation().VesselStockLocation.EngineerName)
                                          .ThenBy(x => x.GetCurrentLocation().Location?.LocationName ?? string.Empty)
                                          .ThenBy(x => x.VesselStock.CylinderNumber)
                                          .ThenBy(x => x.Product?.ServerID ?? 0)
                                          .GroupBy(g => new
                                          {
                                              g.VesselStock.CylinderNumber,
                                              ProductName = g.Product?.ProductName ?? string.Empty,
                                              g.VesselStock.Capacity,
                                              CurrentWeight = g.CurrentWeight(),
                                              EngineerName = g.GetCurrentLocation().VesselStockLocation.EngineerName,
                                              IsEngineer = !string.IsNullOrWhiteSpace(g.GetCurrentLocation().VesselStockLocation.EngineerName),
                                              LocationName = g.GetCurrentLocation().Location?.LocationName ?? string.Empty,
                                              g.VesselStock.IsDisposable,
                                              g.RentalDetail,
                                              g.ChargeColor
                                          })

                                          .Select(z => new CylinderGroup()
                                          {
                                              CoreCylinders = z.Select(w => w).ToList(),
                                              CylinderNumber = z.Key.CylinderNumber,
                                              Product = z.Key.ProductName,
                                              Capacity = z.Key.Capacity,
                                              CurrentWeight = z.Key.CurrentWeight,
                                              Location = z.Key.IsEngineer ? z.Key.EngineerName : z.Key.LocationName,
                                              IsEngineer = z.Key.IsEngineer,
                                              IsDisposable = z.Key.IsDisposable,
                                              Quantity = z.Count(),
                                              RentalDetail = z.Key.RentalDetail,
                                              ChargeColour = z.Key.ChargeColor,
                                          });

                // For example, three matches where two agree on every key field form two groups
                // and show the picker. Three identical matches form one group, so the heaviest is
                // returned without asking.
                if (createCGroup.Count() > 1)
                {
                    var page = new DisposableSelectView(AppResources.Pages_Stock_CFMTitle, createCGroup.ToList(), GTO);
                    var selectionDone = new TaskCompletionSource<bool>();

                    // Runs when the picker closes. If an item was chosen, its first cylinder
                    // replaces the heaviest default; otherwise the default stays.
                    page.Disappearing += (o, s) =>
                    {
                        if (((DisposableSelectViewModel)page.BindingContext)?.ItemChosen != null)
                        {
                            firstCylinder = ((DisposableSelectViewModel)page.BindingContext)?.ItemChosen
                                                                                            .CoreCylinders
                                                                                            .FirstOrDefault();
                        }
                        // TrySetResult, unlike SetResult, does not throw if Disappearing fires
                        // more than once.
                        selectionDone.TrySetResult(true);
                    };

                    await Navigation.PushAsync(page);
                    // Waits until the picker page disappears, so the caller gets the user's choice
                    // rather than the default.
                    await selectionDone.Task;
                }
            }

            return firstCylinder;
        }

        public ICommand SaveExchange
        {
            get
            {
                // Checks run in this order: amount, purity, give cylinder present, collect
                // cylinder valid, collect number not in stock, usage valid when product detail is
                // on, then the give cylinder saved if new. Each failure shows one alert and saves
                // nothing further.
                return _saveExchange ??
                    (_saveExchange = new Command(async () =>
                    {
                        IsBusy = true;

                        if (double.TryParse(string.IsNullOrWhiteSpace(Amount_Culture) ? "0" : this.Amount_Culture, out double _amount))
                        {
                            if (double.TryParse(string.IsNullOrWhiteSpace(Purity_Culture) ? "0" : this.Purity_Culture, out double _purity))
                            {
                                // The usage fields are filled before validation so that
                                // CollectCylinderUsage.IsValid checks the entered values.
                                CollectCylinderUsage.Amount = _amount;
                                CollectCylinderUsage.Purity = _purity;
                                CollectCylinderUsage.ProductKey = SelectedProduct.ServerID;
                                CollectCylinderUsage.CylinderNumber = CollectCylinder.CylinderNumber;

                                if (CollectItemsVisible)
                                {
                                    if (string.IsNullOrEmpty(await CollectCylinder.IsValid()))
                                    {
                                        // The collect number must match no cylinder that is not
                                        // permanently out of stock. Unlike the lookup, this count
                                        // includes cylinders sold to customers.
                                        if ((await GTO.Database.GetList<VesselStock>(x => !x.Deleted && x.CylinderNumber.ToUpper() == (CollectCylinder.CylinderNumber.ToUpper()))
                                                        .SelectAsync(async x => await VesselStockCore.InitAsync(x.LocalGuid, GTO, _equipmentCore))).Where(x => x.IsNotPermanentlyOutOfStock(x.GetCurrentLocation())).Count() == 0)
                                        {
                                            if (!AddProductDetail || string.IsNullOrEmpty(await CollectCylinderUsage.IsValid()))
                                            {
                                                bool errGiveCyl = false;

                                                // A give cylinder with no in-stock record was built
                                                // by CreateGiveCylinderWithCapacity. It is saved
                                                // with its Collected location here, outside the
                                                // transaction below. A validation failure stops the
                                                // save.
                                                if ((await GTO.Database.GetList<VesselStock>(x => !x.Deleted && x.CylinderNumber.ToUpper() == (GiveCylinder.CylinderNumber.ToUpper()))
                                                        .SelectAsync(async x => await VesselStockCore.InitAsync(x.LocalGuid, GTO, _equipmentCore))).Where(x => x.IsNotPermanentlyOutOfStock(x.GetCurrentLocation())).Count() == 0)
                                                {
                                                    if (string.IsNullOrEmpty(await GiveCylinder.IsValid()))
                                                    {
                                                        GTO.Database.Save(GiveCylinder, false);
                                                        GTO.Database.Save(GiveCylinderLocation, false);
                                                    }
                                                    else
                                                    {
                                                        errGiveCyl = true;
                                                        await App.Current.MainPage.DisplayAlert(AppResources.Pages_FGas_GasUsageIsValidWarningTitle, await GiveCylinder.IsValid(), AppResources.App_Alert_OK);
                                                    }
                                                }

                                                if (!errGiveCyl)
                                                {
                                                    // The give cylinder's location becomes an exchange
                                                    // at the job's site, replacing any Collected
                                                    // location kept in the field. The link record ties
                                                    // that location to the job.
                                                    GiveCylinderLocation = new VesselStockLocation()
                                                    {
                                                        LocalGuid = Guid.NewGuid(),
                                                        VesselStock_Guid = GiveCylinder.LocalGuid,
                                                        VesselStockLocationTypeKey = Convert.ToInt32(CylinderLocation.VesselStockLocationTypeKey.Exchange),
                                                        Location_Guid = JobCore.Location.Location.LocalGuid,
                                                        EngineerName = string.Empty,
                                                        Reference = ReferenceNote ?? string.Empty
                                                    };

                                                    var GiveJobLinkVessel = new JobLinkVessel()
                                                    {
                                                        LocalGuid = Guid.NewGuid(),
                                                        VesselStockLocation_Guid = GiveCylinderLocation.LocalGuid,
                                                        ClientRefrigerantJob_Guid = JobCore.Job.LocalGuid
                                                    };

                                                    // The usage record is tied to the job only when it
                                                    // will be saved.
                                                    if (AddProductDetail)
                                                    {
                                                        CollectCylinderUsage.ClientRefrigerantJob_Guid = JobCore.Job.LocalGuid;
                                                    }

                                                    // The collected cylinder is placed with the current
                                                    // engineer. The same reference note is used for both
                                                    // locations.
                                                    var CollectCylinderLocation = new VesselStockLocation()
                                                    {
                                                        LocalGuid = Guid.NewGuid(),
                                                        VesselStock_Guid = CollectCylinder.LocalGuid,
                                                        VesselStockLocationTypeKey = Convert.ToInt32(CylinderLocation.VesselStockLocationTypeKey.CollectOnsite),
                                                        EngineerName = EngineerData.FullName,
                                                        EngineerKey = EngineerData.ServerID,
                                                        Reference = ReferenceNote ?? string.Empty
                                                    };

                                                    var CollectJobLinkVessel = new JobLinkVessel()
                                                    {
                                                        LocalGuid = Guid.NewGuid(),
                                                        VesselStockLocation_Guid = CollectCylinderLocation.LocalGuid,
                                                        ClientRefrigerantJob_Guid = JobCore.Job.LocalGuid
                                                    };

                                                    // Saves the locations, job links, optional usage and
                                                    // the collected cylinder together, so the exchange
                                                    // records are committed as one unit.
                                                    GTO.Database.BeginTransaction();
                                                    GTO.Database.Save(GiveCylinderLocation, false);
                                                    GTO.Database.Save(GiveJobLinkVessel, false);
                                                    if (AddProductDetail)
                                                    {
                                                        GTO.Database.Save(CollectCylinderUsage, false);
                                                    }
                                                    GTO.Database.Save(CollectCylinder, false);
                                                    GTO.Database.Save(CollectCylinderLocation, false);
                                                    GTO.Database.Save(CollectJobLinkVessel, false);
                                                    GTO.Database.Commit();

                                                    // DisplayAlert returns true for the first button
                                                    // (close) and false for the second (add). For
                                                    // example, choosing add returns false, and
                                                    // InitPageInfo resets the page for another exchange;
                                                    // choosing close pops the page.
                                                    var result = await Application.Current.MainPage.DisplayAlert($"{AppResources.App_SaveButton} {AppResources.Pages_FGas_JobCompletedText}",
                                                                            $"{AppResources.Pages_AddAnother} {AppResources.App_Exchange}?", AppResources.Pages_Web_Web_CloseButtonText, AppResources.App_ActionSheet_Add);

                                                    if (result == false)
                                                    {
                                                        InitPageInfo();
                                                    }
                                                    else
                                                    {

                                                        await Navigation.PopAsync();
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                await Application.Current.MainPage.DisplayAlert(AppResources.Pages_FGas_GasUsageIsValidWarningTitle, await CollectCylinderUsage.IsValid(), AppResources.App_Alert_OK);
                                            }
                                        }
                                        else
                                        {
                                            await Application.Current.MainPage.DisplayAlert(AppResources.Pages_FGas_GasUsageIsValidWarningTitle, string.Format(AppResources.Pages_SomethingIsInUse, AppResources.Pages_Customer_Equipment_SerialNumber), AppResources.App_Alert_OK);
                                        }
                                    }
                                    else
                                    {
                                        await Application.Current.MainPage.DisplayAlert(AppResources.Pages_FGas_GasUsageIsValidWarningTitle, await CollectCylinder.IsValid(), AppResources.App_Alert_OK);
                                    }
                                }
                                else
                                {
                                    await Application.Current.MainPage.DisplayAlert(AppResources.Pages_FGas_GasUsageIsValidWarningTitle, string.Format(AppResources.Pages_SomethingIsInvalid, this.ExchangeCylinderName), AppResources.App_Alert_OK);
                                }

                            }
                            else
                            {
                                await Application.Current.MainPage.DisplayAlert(AppResources.Pages_FGas_GasUsageIsValidWarningTitle, string.Format(AppResources.Pages_SomethingIsInvalid, AppResources.Pages_FGas_Purity), AppResources.App_Alert_OK);
                            }

                        }
                        else
                        {
                            await Application.Current.MainPage.DisplayAlert(AppResources.Pages_FGas_GasUsageIsValidWarningTitle, string.Format(AppResources.Pages_SomethingIsInvalid, AppResources.App_Amount), AppResources.App_Alert_OK);
                        }


                        // Reached after every branch, successful or not, so the busy indicator
                        // clears once the save attempt ends.
                        IsBusy = false;
                    }));
            }
        }
        private ICommand _saveExchange;
    }
}
