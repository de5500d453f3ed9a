/*
 * Records cylinders moving in bulk, and chooses its behaviour by comparing the page title with the
 * localized Collect and Return action-sheet texts; any other title is handled as a single-cylinder
 * entry. InitModels must run first. It loads the engineer record, the permissions and the pick
 * lists sorted with favourites first. On its first run only, it picks a starting segment through
 * SegmentDirectionUpdate. That segment and the title set SegmentDirectionMultiple, which decides
 * whether the page shows a tickable list (loaded by RebindStock, then filtered and grouped by
 * ShowStock) or the form. SaveItem reads the same flag to call SaveTicked or SaveForm, and on
 * success starts a background sync and pops the page.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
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
using Galdevio.Mobile.GTO.Pages.Web;
using Galdevio.Mobile.GTO.Views.PopUps;
using Galdevio.Mobile.GTO.Views.Stock;
using Galdevio.Mobile.Locale;
using Xamarin.Forms;

namespace Galdevio.Mobile.GTO.ViewModels
{
    /// <summary>
    /// Cylinders in bulk, by the title the fleet manager opens it with:
    /// Collect — segment Wholesaler: a cylinder (or a disposable's units) from a supplier/wholesaler, typed in the form;
    ///           segment Stock: the cylinders ticked in the company's stock list come to the engineer;
    /// Return  — the engineer's ticked cylinders go back to the wholesaler (segment Wholesaler) or to stock (segment Stock);
    /// Pickup  — (with a job) a cylinder the system doesn't know, picked up from the job's site, typed in the form.
    /// </summary>
    public class MultiReturnViewModel : BaseViewModel, IBaseViewModel
    {
        /// <summary>
        /// Segment indices as passed to SegmentDirectionUpdate: 0 is the wholesaler side, 1 the
        /// company stock side.
        /// </summary>
        private const int SegmentWholesaler = 0;
        private const int SegmentStock = 1;

        /// <summary>
        /// Null outside a job. When set, SaveForm records an on-site pickup linked to this job, and
        /// SaveItem also takes the cylinder-list page off the navigation stack.
        /// </summary>
        private readonly JobCore _job;
        private readonly IGTO GTO;
        private readonly IEquipmentCore _equipmentCore;
        /// <summary>
        /// Source of the tickable list, refilled by RebindStock. ShowStock only filters and groups
        /// these same objects, so the Selected flags that SaveTicked reads survive searches and
        /// header taps.
        /// </summary>
        private List<CylinderGroup> _cylinders = new List<CylinderGroup>();
        /// <summary>
        /// Set by UserChangedCylinderNumber when the typed number belongs to a non-disposable
        /// cylinder that has left the fleet; SaveForm then updates that record instead of creating
        /// a new one.
        /// </summary>
        private VesselStock _knownCylinder;
        private string currentSearchTerm = string.Empty;
        /// <summary>
        /// Keeps a repeated InitModels call from overriding the segment the person has since
        /// chosen.
        /// </summary>
        private bool _shown;

        public MultiReturnViewModel(string title, JobCore job, IGTO gTO, IEquipmentCore equipmentCore)
        {
            Title = title;
            _job = job;
            GTO = gTO;
            _equipmentCore = equipmentCore;
        }

        /// <summary>
        /// Mode comes from the localized title, so the constructor's title must be exactly the
        /// Collect or Return action-sheet text for these to be true.
        /// </summary>
        private bool IsCollect => Title == AppResources.App_ActionSheet_Collect;

        private bool IsReturn => Title == AppResources.App_ActionSheet_Return;

        /// <summary>
        /// A pickup for a job takes the form only: the cylinder comes from the job's site, not from stock.
        /// </summary>
        public bool AllowCollectWholesalerForJob => _job != null;

        #region Model

        public EngineerData EngineerData { get; private set; }

        public EngineerPermission Permissions { get; private set; }

        private int _segmentDirection;
        public int SegmentDirection
        {
            get => _segmentDirection;
            set => SetProperty(ref _segmentDirection, value);
        }

        private bool _segmentDirectionMultiple;
        /// <summary>
        /// True while the page shows the list of cylinders to tick, false while it shows the form of one cylinder.
        /// </summary>
        public bool SegmentDirectionMultiple
        {
            get => _segmentDirectionMultiple;
            set
            {
                SetProperty(ref _segmentDirectionMultiple, value);
                // ZeroItems depends on this flag, so it is raised too.
                OnPropertyChanged(nameof(ZeroItems));
            }
        }

        private ObservableCollection<Grouping<string, CylinderGroup>> _stockList = new ObservableCollection<Grouping<string, CylinderGroup>>();
        public ObservableCollection<Grouping<string, CylinderGroup>> StockList
        {
            get => _stockList;
            set
            {
                SetProperty(ref _stockList, value);
                OnPropertyChanged(nameof(ZeroItems));
            }
        }

        /// <summary>
        /// True only in list mode with a null or empty list, so the form never shows the empty-list
        /// message.
        /// </summary>
        public bool ZeroItems => SegmentDirectionMultiple && !(StockList?.Any() ?? false);

        private CylinderGroup _selectedItem;
        public CylinderGroup SelectedItem
        {
            get => _selectedItem;
            set => SetProperty(ref _selectedItem, value);
        }

        /// <summary>
        /// Only its number and disposable flag are used; SaveForm copies them onto a fresh or known
        /// VesselStock and never saves this instance.
        /// </summary>
        private VesselStock _cylinder = new VesselStock();
        public VesselStock Cylinder
        {
            get => _cylinder;
            set => SetProperty(ref _cylinder, value);
        }

        /// <summary>
        /// Black by default; UserChangedCylinderNumber switches it to the theme's SecondaryColor
        /// when the form is filled from a known cylinder, and back to black on the next number.
        /// </summary>
        private string _controlTextColor = "#000000";
        public string ControlTextColor
        {
            get => _controlTextColor;
            set => SetProperty(ref _controlTextColor, value);
        }

        private List<Supplier> _supplierList;
        public List<Supplier> SupplierList { get => _supplierList; set => SetProperty(ref _supplierList, value); }

        private Supplier _selectedSupplier;
        public Supplier SelectedSupplier { get => _selectedSupplier; set => SetProperty(ref _selectedSupplier, value); }

        private List<Wholesaler> _wholesalerList;
        public List<Wholesaler> WholesalerList { get => _wholesalerList; set => SetProperty(ref _wholesalerList, value); }

        private Wholesaler _selectedWholesaler;
        public Wholesaler SelectedWholesaler { get => _selectedWholesaler; set => SetProperty(ref _selectedWholesaler, value); }

        private List<VesselType> _vesselTypeList;
        public List<VesselType> VesselTypeList { get => _vesselTypeList; set => SetProperty(ref _vesselTypeList, value); }

        private VesselType _selectedVesselType;
        public VesselType SelectedVesselType
        {
            get => _selectedVesselType;
            set
            {
                SetProperty(ref _selectedVesselType, value);
                OnPropertyChanged(nameof(CylinderProductTypeVisible));
            }
        }

        /// <summary>
        /// A cylinder of type 3 is sold with its gas: it names its product and can be a disposable.
        /// </summary>
        public bool CylinderProductTypeVisible => SelectedVesselType?.ServerID == 3;

        public string CylinderProduct => AppResources.Pages_Stock_StockProductLabel;

        private List<Product> _productList;
        public List<Product> ProductList { get => _productList; set => SetProperty(ref _productList, value); }

        private Product _selectedProduct;
        public Product SelectedProduct { get => _selectedProduct; set => SetProperty(ref _selectedProduct, value); }

        private Product _selectedProductGas;
        public Product SelectedProductGas { get => _selectedProductGas; set => SetProperty(ref _selectedProductGas, value); }

        /// <summary>
        /// Kept as text for the entry. SaveForm parses it only for a disposable, and
        /// DisposableToggled puts it back to 1 when disposable is switched off.
        /// </summary>
        private string _disposableQuantity = "1";
        public string DisposableQuantity { get => _disposableQuantity; set => SetProperty(ref _disposableQuantity, value); }

        /// <summary>
        /// Parsed with App.CultureInfo in SaveForm; blank counts as 0, which is refused because
        /// capacity must be above 0.
        /// </summary>
        private string _capacity_Culture = "0";
        public string Capacity_Culture { get => _capacity_Culture; set => SetProperty(ref _capacity_Culture, value); }

        private bool _isFullEmpty;
        /// <summary>
        /// The cylinder comes empty; when off, what it holds is typed (gas, weight, purity).
        /// </summary>
        public bool IsFullEmpty
        {
            get => _isFullEmpty;
            set
            {
                SetProperty(ref _isFullEmpty, value);
                OnPropertyChanged(nameof(FullEmptyLabel));
            }
        }

        public string FullEmptyLabel => IsFullEmpty ? AppResources.IsEmpty : AppResources.IsFull;

        private string _weightLabel = string.Empty;
        public string WeightLabel { get => _weightLabel; set => SetProperty(ref _weightLabel, value); }

        /// <summary>
        /// Typed gas amount, parsed like capacity. It must be 0 or more and not above capacity:
        /// capacity 10 with amount 12 is refused as an overfill.
        /// </summary>
        private string _amount_Culture = "0";
        public string Amount_Culture { get => _amount_Culture; set => SetProperty(ref _amount_Culture, value); }

        /// <summary>
        /// Percentage, accepted from 0 to 100 inclusive.
        /// </summary>
        private string _purity_Culture = "0";
        public string Purity_Culture { get => _purity_Culture; set => SetProperty(ref _purity_Culture, value); }

        private string _reference = string.Empty;
        public string Reference { get => _reference; set => SetProperty(ref _reference, value); }

        #endregion

        /// <summary>
        /// Every save path reads EngineerData, RebindStock compares against its ServerID, and the
        /// default segment reads Permissions, so this must complete before the page is used.
        /// </summary>
        public async Task InitModels()
        {
            IsBusy = true;

            EngineerData = GTO.Database.Get<EngineerData>(x => !x.Deleted);
            Permissions = GTO.Database.Get<EngineerPermission>(x => !x.Deleted);
            // Region key 4 labels the weight in pounds; any other region gets kilos.
            WeightLabel = string.Format(AppResources.Pages_FGas_GasUsageAmountLabel, EngineerData.GaldevioRegionKey == 4 ? AppResources.Unit_Pound : AppResources.Unit_Kilo);

            var favourites = await GTO.LogonDatabase.GetAllFavoriteItems(GTO);
            // Flags each item in place against the favourites, then sorts favourites first and by
            // name within each part: favourites D and B with plain C and A come out B, D, A, C.
            List<T> Ordered<T>(IEnumerable<T> items, Func<T, string> name) where T : BaseStaticTable
                => items.Select(x => { x.IsFavourite = Helpers.Extensions.IsFavourite(x, favourites); return x; })
                        .OrderByDescending(x => x.IsFavourite).ThenBy(name).ToList();

            SupplierList = Ordered(GTO.Database.GetList<Supplier>(), x => x.SupplierName);
            WholesalerList = Ordered(GTO.Database.GetList<Wholesaler>(), x => x.WholesalerName);
            VesselTypeList = Ordered(GTO.Database.GetList<VesselType>(), x => x.VesselTypeName);
            ProductList = Ordered(GTO.Database.GetList<Product>(), x => x.ProductName);
            // Keeps an earlier choice when run again; otherwise defaults to the plain cylinder
            // type, or null if that type is not in the table.
            SelectedVesselType = SelectedVesselType ?? VesselTypeList.FirstOrDefault(x => x.ServerID == (int)VesselTypeKey.Cylinder);

            if (!_shown)
            {
                _shown = true;
                // A job pickup, or an engineer allowed to track cylinders, starts on the
                // wholesaler segment; everyone else starts on stock.
                SegmentDirectionUpdate(AllowCollectWholesalerForJob || Permissions.ShowTrackCylinder ? SegmentWholesaler : SegmentStock);
            }

            IsBusy = false;
        }

        public void Unsubscribe()
        {
        }

        /// <summary>
        /// The segment the person chose (the page has checked the permission for it).
        /// </summary>
        public void SegmentDirectionUpdate(int segment)
        {
            SegmentDirection = segment;
            // List mode for every Return and for Collect from stock; Collect from a wholesaler and
            // any other title use the form.
            SegmentDirectionMultiple = IsReturn || (IsCollect && segment == SegmentStock);
            // Clears the list in form mode or reloads it in list mode, so the view matches the new
            // flag.
            RebindStock();
        }

        private void RebindStock()
        {
            // In form mode both the source and the shown list are emptied.
            if (!SegmentDirectionMultiple)
            {
                _cylinders = new List<CylinderGroup>();
                StockList = new ObservableCollection<Grouping<string, CylinderGroup>>();
                return;
            }

            // In-stock cylinder groups, leaving out those ready for pickup.
            var inStock = GTO.Database.GetList<CylinderGroup>(VesselStockCore.ListOfCFMGroups_InStock_Query).Where(x => !x.IsCylinderReadyForPickup());
            // Return offers the cylinders held by this engineer. Otherwise it offers those not
            // held by any engineer whose location equals the stock title, compared without case.
            _cylinders = (IsReturn
                    ? inStock.Where(x => x.IsEngineer && x.EngineerKey == EngineerData.ServerID)
                    : inStock.Where(x => !x.IsEngineer && x.Location.Equals(AppResources.Pages_Stock_StockTitle, StringComparison.OrdinalIgnoreCase)))
                .ToList();

            // A null tap rebuilds the list without toggling any header.
            ShowStock(null);
        }

        /// <summary>
        /// tapped is the header just tapped, or null when the list is rebuilt or searched.
        /// </summary>
        private void ShowStock(Grouping<string, CylinderGroup> tapped)
        {
            // A cylinder matches when the term is blank or appears anywhere in its number or
            // product, ignoring case; a null product counts as empty. Matches are sorted by
            // number, grouped by location, and each group carries its count.
            var groups = _cylinders
                .Where(x => string.IsNullOrWhiteSpace(currentSearchTerm)
                            || x.CylinderNumber.IndexOf(currentSearchTerm, StringComparison.OrdinalIgnoreCase) >= 0
                            || (x.Product ?? string.Empty).IndexOf(currentSearchTerm, StringComparison.OrdinalIgnoreCase) >= 0)
                .OrderBy(x => x.CylinderNumber)
                .GroupBy(x => x.Location)
                .Select(x => new Grouping<string, CylinderGroup>(x.Key, x, x.Count()))
                .ToList();

            // While searching (not on a header tap), every group is shown expanded so the hits are
            // visible. Otherwise the collapse helper applies ListGroupCollapseMode, and it gets
            // the current list only on a tap so it can toggle that header.
            StockList = tapped == null && !string.IsNullOrWhiteSpace(currentSearchTerm)
                ? new ObservableCollection<Grouping<string, CylinderGroup>>(groups.Select(x => { x.IsExpanded = true; return x; }))
                : Utility.CollapseUnCollapseHeader(groups, ListGroupCollapseMode, tapped, tapped == null ? null : StockList).GetAwaiter().GetResult();
        }

        /// <summary>
        /// After the cylinder number is typed: a number in use can't be collected again; one that has left the fleet
        /// (returned, sold) is collected as that cylinder, its details filled in.
        /// </summary>
        public async void UserChangedCylinderNumber()
        {
            // Clears the previous match first, so a changed number never saves over the old
            // cylinder.
            _knownCylinder = null;
            ControlTextColor = "#000000";
            var number = Cylinder.CylinderNumber?.Trim() ?? string.Empty;
            // A blank number leaves the form as it is.
            if (number.Length == 0)
            {
                return;
            }

            // Finds every non-deleted cylinder with the same number, compared in upper case, and
            // loads each one's full details so its current location can be checked.
            var known = (await GTO.Database.GetList<VesselStock>(x => !x.Deleted && x.CylinderNumber.ToUpper() == number.ToUpper())
                .SelectAsync(async x => await VesselStockCore.InitAsync(x.LocalGuid, GTO, _equipmentCore))).ToList();

            // Any match still in the fleet blocks the number: the warning is shown and the number
            // is cleared, so another must be entered.
            if (known.Any(x => x.IsNotPermanentlyOutOfStock(x.GetCurrentLocation())))
            {
                await Application.Current.MainPage.DisplayAlert(AppResources.Pages_Stock_StockCylinderExistsWarningTitle,
                    $"{AppResources.Pages_Stock_StockCylinderExistsWarningMessage}{Environment.NewLine}{AppResources.Pages_Stock_StockCylinderExistsWarningEntry}", AppResources.App_Alert_OK);
                Cylinder.CylinderNumber = string.Empty;
                // The number was changed on the object itself, so the binding is refreshed by
                // hand.
                OnPropertyChanged(nameof(Cylinder));
                return;
            }

            // The first non-disposable match is taken over (every match has left the fleet at this
            // point). Disposables never are, so their numbers always create new records.
            _knownCylinder = known.Where(x => !x.VesselStock.IsDisposable).Select(x => x.VesselStock).FirstOrDefault();
            if (_knownCylinder != null)
            {
                ControlTextColor = ((Color)Application.Current.Resources.MergedDictionaries.First()["SecondaryColor"]).GetHexString();
                // Copies the known cylinder into the form. A type, supplier or wholesaler not
                // found in its list keeps the current choice, while a product not found becomes
                // null.
                Capacity_Culture = _knownCylinder.Capacity.ToString(App.CultureInfo);
                SelectedVesselType = VesselTypeList?.FirstOrDefault(x => x.ServerID == _knownCylinder.VesselTypeKey) ?? SelectedVesselType;
                SelectedProduct = ProductList?.FirstOrDefault(x => x.ServerID == _knownCylinder.ProductKey);
                SelectedSupplier = SupplierList?.FirstOrDefault(x => x.ServerID == _knownCylinder.SupplierKey) ?? SelectedSupplier;
                SelectedWholesaler = WholesalerList?.FirstOrDefault(x => x.ServerID == _knownCylinder.WholesalerKey) ?? SelectedWholesaler;
            }
        }

        public void DisposableToggled(bool isDisposable)
        {
            // Turning disposable off puts the quantity back to 1, so a single record is saved.
            Cylinder.IsDisposable = isDisposable;
            if (!isDisposable)
            {
                DisposableQuantity = "1";
            }
        }

        #region Commands

        private ICommand _supplierSelected;
        private ICommand _wholesalerSelected;
        private ICommand _vesselTypeSelected;
        private ICommand _productSelected;
        private ICommand _productGasSelected;
        private ICommand _openScanner;
        private ICommand _searchCommand;
        private ICommand _groupHeaderTapped;
        private ICommand _helpTapped;
        private ICommand _saveItem;

        public ICommand SupplierSelected => _supplierSelected ?? (_supplierSelected = new Command<Supplier>(x => SelectedSupplier = x));

        public ICommand WholeSalerSelected => _wholesalerSelected ?? (_wholesalerSelected = new Command<Wholesaler>(x => SelectedWholesaler = x));

        /// <summary>
        /// A type that doesn't carry its gas drops the product and the disposable flag, which only
        /// such types use. Cylinder is raised so the disposable switch re-reads its value.
        /// </summary>
        public ICommand VesselTypeSelected => _vesselTypeSelected ?? (_vesselTypeSelected = new Command<VesselType>(x =>
        {
            SelectedVesselType = x;
            if (!CylinderProductTypeVisible)
            {
                SelectedProduct = null;
                DisposableToggled(false);
                OnPropertyChanged(nameof(Cylinder));
            }
        }));

        public ICommand ProductSelected => _productSelected ?? (_productSelected = new Command<Product>(x => SelectedProduct = x));

        public ICommand ProductGasSelected => _productGasSelected ?? (_productGasSelected = new Command<Product>(x => SelectedProductGas = x));

        public ICommand OpenScanner => _openScanner ?? (_openScanner = new Command(async () =>
        {
            // A non-blank scan is trimmed and handled like a typed number, including the in-use
            // check.
            var result = await Scanner.GetScannerData();
            if (!string.IsNullOrWhiteSpace(result))
            {
                Cylinder.CylinderNumber = result.Trim();
                OnPropertyChanged(nameof(Cylinder));
                UserChangedCylinderNumber();
            }
        }));

        public ICommand SearchCommand => _searchCommand ?? (_searchCommand = new Command<string>(text =>
        {
            // The trimmed term is kept, so a later RebindStock after a segment change filters the
            // same way.
            currentSearchTerm = text?.Trim() ?? string.Empty;
            ShowStock(null);
        }));

        public ICommand GroupHeaderTapped => _groupHeaderTapped ?? (_groupHeaderTapped = new Command<Grouping<string, CylinderGroup>>(group => ShowStock(group)));

        public new ICommand HelpTapped => _helpTapped ?? (_helpTapped = new Command(async () =>
        {
            IsBusy = true;
            await Navigation.PushAsync(new Web(WebUrl.CFM, GTO));
            IsBusy = false;
        }));

        public ICommand SaveItem => _saveItem ?? (_saveItem = new Command(async () =>
        {
            IsBusy = true;
            try
            {
                // The mode flag picks the save path; a false result (validation failed or popup
                // cancelled) leaves the page open.
                var saved = SegmentDirectionMultiple ? await SaveTicked() : await SaveForm();
                if (saved)
                {
                    GTO.Sync.Background.InvokeSyncIfAutoSyncEnabled();
                    if (_job != null)
                    {
                        // With a job, the cylinder-list page is also removed from the stack, so
                        // popping this page doesn't return to it.
                        var cfm = Navigation.NavigationStack.FirstOrDefault(p => p is CFMView2);
                        if (cfm != null)
                        {
                            Navigation.RemovePage(cfm);
                        }
                    }
                    await Navigation.PopAsync();
                }
            }
            finally
            {
                // Runs even when a save throws, so the page doesn't stay busy.
                IsBusy = false;
            }
        }));

        #endregion

        #region Saving

        private async Task Alert(string message)
        {
            await Application.Current.MainPage.DisplayAlert(AppResources.Pages_FGas_GasUsageIsValidWarningTitle, message, AppResources.App_Alert_OK);
        }

        /// <summary>
        /// The distributor (other than the app's own, key 1) whose stock a wholesaler key is, if any.
        /// </summary>
        private LinkedDistributor DistributorOf(int wholesalerKey)
        {
            // Key 0 is refused inside the predicate, so a missing wholesaler always yields null.
            return GTO.Database.GetList<LinkedDistributor>(x => !x.Deleted)
                .FirstOrDefault(x => x.ServerID != 1 && x.LinkedWholesalerKey == wholesalerKey && wholesalerKey != 0);
        }

        /// <summary>
        /// The ticked cylinders of the list: collected from stock, or returned to the wholesaler or to stock.
        /// </summary>
        private async Task<bool> SaveTicked()
        {
            // Ticks are read from the full source list, so a ticked cylinder that the current
            // search hides is still saved.
            var ticked = _cylinders.Where(x => x.Selected).ToList();
            if (!ticked.Any())
            {
                await Alert(AppResources.App_ZeroItems);
                return false;
            }

            // Each group expands to its cylinders' guids; a guid with no stored row is dropped.
            var stocks = ticked.SelectMany(x => x.VesselStock_GuidList)
                .Select(g => GTO.Database.Get<VesselStock>(x => x.LocalGuid == g))
                .Where(x => x != null).ToList();

            // Only a Return on the wholesaler segment sends cylinders to a wholesaler; a Return on
            // the stock segment reassigns them.
            var toWholesaler = IsReturn && SegmentDirection == SegmentWholesaler;
            if (toWholesaler)
            {
                // Cylinders whose wholesaler belongs to a linked distributor can't be returned
                // here: the warning lists the distributors found and nothing is saved.
                var refused = stocks.Select(x => DistributorOf(x.WholesalerKey)).Where(x => x != null).Distinct().ToList();
                if (refused.Any())
                {
                    var message = new StringBuilder();
                    refused.ForEach(x => message.AppendLine(string.Format(AppResources.DistributorStockWarning_Return, x.LinkedDistributorName)));
                    await Application.Current.MainPage.DisplayAlert(AppResources.App_Error, message.ToString(), AppResources.App_Alert_OK);
                    return false;
                }
            }

            // Popup summary: the title, then one cylinder number per line, with a disposable
            // followed by its quantity in brackets.
            var info = new StringBuilder(Title + ":");
            ticked.ForEach(x => info.Append(Environment.NewLine + x.CylinderNumber + (x.IsDisposable ? " [" + x.QuantityString + "]" : string.Empty)));
            var reference = string.Empty;
            var popup = new EnterReferenceView(Title, info.ToString());
            // The reference is read as the popup closes; without its view model it stays empty.
            popup.Disappearing += (o, e) => reference = (popup.BindingContext as EnterReferenceViewModel)?.Reference ?? string.Empty;
            // Cancelling the popup saves nothing.
            if (!await popup.Show())
            {
                return false;
            }

            foreach (var stock in stocks)
            {
                // One location row per cylinder. Collect transfers it to this engineer; a
                // wholesaler Return marks it returned under that cylinder's own wholesaler; a
                // stock Return reassigns it. The engineer fields are filled only for Collect.
                GTO.Database.Save(new VesselStockLocation
                {
                    LocalGuid = Guid.NewGuid(),
                    VesselStock_Guid = stock.LocalGuid,
                    VesselStockLocationTypeKey = IsCollect
                        ? (int)CylinderLocation.VesselStockLocationTypeKey.EngineerTransfer
                        : toWholesaler ? (int)CylinderLocation.VesselStockLocationTypeKey.Returned : (int)CylinderLocation.VesselStockLocationTypeKey.Reassign,
                    EngineerName = IsCollect ? EngineerData.FullName : string.Empty,
                    EngineerKey = IsCollect ? EngineerData.ServerID : 0,
                    WholesalerKey = toWholesaler ? stock.WholesalerKey : 0,
                    Reference = reference
                });
            }
            return true;
        }

        /// <summary>
        /// The cylinder of the form (a disposable: its units): collected from the wholesaler, or picked up on the job's site;
        /// with what it holds unless it comes empty.
        /// </summary>
        private async Task<bool> SaveForm()
        {
            // Checks run one by one, each with its own alert, and the first failure stops the save
            // before anything is written.
            var number = Cylinder.CylinderNumber?.Trim() ?? string.Empty;
            if (number.Length == 0)
            {
                await Alert(AppResources.Models_GasUsage_GasUsageCylinderNumberRequired);
                return false;
            }

            if (SelectedVesselType == null)
            {
                await Alert(string.Format(AppResources.Pages_SomethingIsInvalid, AppResources.Pages_Stock_StockCylinderTypeLabel));
                return false;
            }

            // A product is required only when the chosen type carries its gas.
            if (CylinderProductTypeVisible && !SelectedProduct.IsValidProduct())
            {
                await Alert(AppResources.Pages_Stock_ProductRequired);
                return false;
            }

            // Capacity must parse in the app culture and be above 0; blank is read as 0 and so
            // fails.
            if (!double.TryParse(string.IsNullOrWhiteSpace(Capacity_Culture) ? "0" : Capacity_Culture, NumberStyles.Any, App.CultureInfo, out var capacity) || capacity <= 0)
            {
                await Alert(string.Format(AppResources.Pages_SomethingIsInvalid, AppResources.App_Capacity));
                return false;
            }

            var quantity = 1;
            // Quantity stays 1 unless the cylinder is disposable. Then the typed count must be a
            // whole number of at least 1: '3' saves three units under the same number.
            if (Cylinder.IsDisposable && (!int.TryParse(DisposableQuantity, out quantity) || quantity < 1))
            {
                await Alert(string.Format(AppResources.Pages_SomethingIsInvalid, AppResources.Pages_Stock_DisposableQuantity));
                return false;
            }

            // A wholesaler is required only outside a job. A job pickup without one passes key 0
            // to the distributor check, which never matches.
            if (_job == null && SelectedWholesaler == null)
            {
                await Alert(string.Format(AppResources.Pages_SomethingIsInvalid, AppResources.Pages_Stock_StockWholesalerLabel));
                return false;
            }

            // Stock of a wholesaler that belongs to a linked distributor can't be collected.
            var distributor = DistributorOf(SelectedWholesaler?.ServerID ?? 0);
            if (distributor != null)
            {
                await Application.Current.MainPage.DisplayAlert(AppResources.App_Error, string.Format(AppResources.DistributorStockWarning_Collect, distributor.LinkedDistributorName), AppResources.App_Alert_OK);
                return false;
            }

            double amount = 0, purity = 0;
            // Contents are checked only when the cylinder isn't marked empty; an empty one keeps
            // amount and purity at 0 and writes no usage.
            if (!IsFullEmpty)
            {
                if (!double.TryParse(string.IsNullOrWhiteSpace(Amount_Culture) ? "0" : Amount_Culture, NumberStyles.Any, App.CultureInfo, out amount) || amount < 0)
                {
                    await Alert(AppResources.Pages_FGas_GasUsageInvalidAmountWarningText);
                    return false;
                }

                if (!double.TryParse(string.IsNullOrWhiteSpace(Purity_Culture) ? "0" : Purity_Culture, NumberStyles.Any, App.CultureInfo, out purity) || purity < 0 || purity > 100)
                {
                    await Alert(string.Format(AppResources.Pages_SomethingIsInvalid, AppResources.Pages_FGas_Purity));
                    return false;
                }

                // A gas product is needed only when some amount is in the cylinder.
                if (amount > 0 && !SelectedProductGas.IsValidProduct())
                {
                    await Alert(string.Format(AppResources.Pages_SomethingIsInvalid, AppResources.Pages_FGas_GasUsageProductLabel));
                    return false;
                }

                // Refused with the number and amount/capacity in the message, e.g. 12/10.
                if (amount > capacity)
                {
                    await Alert($"{AppResources.Gas_Overfill}: {number} {amount}/{capacity}");
                    return false;
                }
            }

            // One pass per unit: a non-disposable runs once, while a disposable of quantity 3
            // makes three stock rows, each with its own location, link and usage rows.
            for (var unit = 0; unit < quantity; unit++)
            {
                // Only the first unit of a non-disposable reuses the known cylinder; every other
                // case starts a new record with a fresh guid.
                var stock = unit == 0 && _knownCylinder != null && !Cylinder.IsDisposable ? _knownCylinder : new VesselStock { LocalGuid = Guid.NewGuid() };
                stock.CylinderNumber = number;
                stock.Capacity = capacity;
                stock.VesselTypeKey = SelectedVesselType.ServerID;
                stock.ProductKey = CylinderProductTypeVisible ? SelectedProduct.ServerID : 0;
                // An unset supplier or wholesaler keeps whatever the record already holds.
                stock.SupplierKey = SelectedSupplier?.ServerID ?? stock.SupplierKey;
                stock.WholesalerKey = SelectedWholesaler?.ServerID ?? stock.WholesalerKey;
                stock.IsDisposable = Cylinder.IsDisposable;
                stock.CollectedDateUTC = DateTime.UtcNow;
                GTO.Database.Save(stock);

                // Collected from the wholesaler without a job, picked up on site with one; it
                // always names this engineer and carries the form's reference.
                var location = new VesselStockLocation
                {
                    LocalGuid = Guid.NewGuid(),
                    VesselStock_Guid = stock.LocalGuid,
                    VesselStockLocationTypeKey = _job == null ? (int)CylinderLocation.VesselStockLocationTypeKey.Collected : (int)CylinderLocation.VesselStockLocationTypeKey.PickupOnsite,
                    EngineerName = EngineerData.FullName,
                    EngineerKey = EngineerData.ServerID,
                    WholesalerKey = SelectedWholesaler?.ServerID ?? 0,
                    Reference = Reference ?? string.Empty
                };
                GTO.Database.Save(location);

                // The pickup is tied to the job through this unit's location row.
                if (_job != null)
                {
                    GTO.Database.Save(new JobLinkVessel
                    {
                        LocalGuid = Guid.NewGuid(),
                        VesselStockLocation_Guid = location.LocalGuid,
                        ClientRefrigerantJob_Guid = _job.Job.LocalGuid
                    });
                }

                // A usage row for the contents, with the reference as its notes and InOutKey 1, is
                // written only when the cylinder isn't marked empty and the amount is above 0.
                if (!IsFullEmpty && amount > 0)
                {
                    GTO.Database.Save(new VesselUsage
                    {
                        LocalGuid = Guid.NewGuid(),
                        VesselStock_Guid = stock.LocalGuid,
                        CylinderNumber = number,
                        ProductKey = SelectedProductGas.ServerID,
                        Amount = amount,
                        Purity = purity,
                        InOutKey = 1,
                        WasteConsignmentNotes = Reference ?? string.Empty,
                        VesselUsageTypeKey = _job == null ? (int)VesselUsageTypeKey.Collected : (int)VesselUsageTypeKey.CollectOnsite
                    });
                }
            }
            return true;
        }

        #endregion
    }
}
