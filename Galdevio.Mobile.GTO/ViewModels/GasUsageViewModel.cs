/*
 * Records one gas usage against a job: it loads lookup lists, lets the user pick a cylinder
 * (vessel stock), product and direction, and saves the result. The constructor starts InitModels
 * without awaiting it. InitModels loads the engineer, the product and direction lists (favourites
 * first), the VesselUsageCore for gas_Guid and, if asked, a new in-memory equipment record, and
 * then subscribes to MessagingCenter. A cylinder can be set by scanner, by typed number, by a
 * selection command or by message. Each of these goes through UpdateCylinderModelBasedOnName, then
 * picks the vessel's product through ProductSelected and refreshes colours with
 * UpdateValidationBindings. SaveGasUsage validates the entry, warns about overfill, saves any new
 * equipment and its job link, saves the usage, and then either closes the page or resets it for
 * another entry.
 */
using Galdevio.Mobile.GTO.Data.Models;
using Galdevio.Mobile.GTO.Data.Models.StaticTables;
using Galdevio.Mobile.GTO.Helpers;
using Galdevio.Mobile.GTO.Interfaces;
using Galdevio.Mobile.GTO.Models.Core;
using Galdevio.Mobile.GTO.Models.Stock;
using Galdevio.Mobile.GTO.Pages.Web;
using Galdevio.Mobile.GTO.UserControls;
using Galdevio.Mobile.GTO.Views.PopUps;
using Galdevio.Mobile.GTO.Views.Stock;
using Galdevio.Mobile.Locale;
using Newtonsoft.Json;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;

using Xamarin.Essentials;
using Xamarin.Forms;


using Command = Xamarin.Forms.Command;

namespace Galdevio.Mobile.GTO.ViewModels
{
    /// <summary>
    /// Every bindable value is kept in a private backing field and set through SetProperty, so
    /// bound controls are notified when it changes.
    /// </summary>
    public class GasUsageViewModel : BaseViewModel, Interfaces.ViewModels.IBaseViewModel
    {
        /// <summary>
        /// The optional Guids default to Guid.Empty. Empty equipmentGuid and stockGuid are passed
        /// on as they are to VesselUsageCore.InitAsync.
        /// </summary>
        public GasUsageViewModel(Guid gasGuid, GWPCalculator gWPCalculator, IGTO gTO, IExternalCommsAccess externalCommsAccess, Interfaces.ICore.IEquipmentCore equipmentCore, Guid jobGuid = default, Guid equipmentGuid = default, Guid stockGuid = default, bool createEquipment = false)
        {
            GTO = gTO;
            _externalCommsAccess = externalCommsAccess;
            _gwpCalculator = gWPCalculator;
            gas_Guid = gasGuid;
            job_Guid = jobGuid;
            equipment_Guid = equipmentGuid;
            stock_Guid = stockGuid;
            CreateEquipment = createEquipment;
            _equipmentCore = equipmentCore;
            // This is not awaited, so the constructor returns before the data loads. ProductList,
            // Job, EngineerData and VesselUsage stay null until InitModels reaches them.
            InitModels().SafeFireAndForget();
        }

        private IEnumerable<CylinderGroup> _cylinderGroupList;

        /// <summary>
        /// Holds the engineer-held, in-stock cylinder groups shown for selection. Search replaces
        /// this list as the user types.
        /// </summary>
        public IEnumerable<CylinderGroup> CylinderGroupList
        {
            get => _cylinderGroupList;
            set => SetProperty(ref _cylinderGroupList, value);
        }

        /// <summary>
        /// The order of steps matters. EngineerData must load before the cylinder filter and the
        /// labels read it. Job must load before GWPVisible and equipment creation use it.
        /// VesselUsage must exist before its amount, purity, product and direction are copied out.
        /// </summary>
        public async Task InitModels()
        {
            //get favourites
            var favouriteData = await GTO.LogonDatabase.GetAllFavoriteItems(GTO);

            EngineerData = GTO.Database.Get<Data.Models.OtherTables.EngineerData>(x => !x.Deleted);
            // Where is deferred, so EngineerData.ServerID is read each time the sequence is
            // enumerated, not when it is assigned.
            CylinderGroupList = GTO.Database.GetList<CylinderGroup>(query: VesselStockCore.ListOfCFMGroups_InStock_Query).Where(d => d.IsEngineer && d.EngineerKey == EngineerData.ServerID);

            // Items are flagged in place and then sorted with favourites first and then by name.
            // For example, A (not favourite), B (favourite) and C (favourite) come out as B, C, A.
            ProductList = GTO.Database.GetList<Product>()
                .Select(x =>
                {
                    x.IsFavourite = Helpers.Extensions.IsFavourite(x, favouriteData);
                    return x;
                })
                .OrderByDescending(x => x.IsFavourite)
                .ThenBy(x => x.ProductName)
                .ToList();
            Job = GTO.Database.Get<ClientRefrigerantJob>(x => x.LocalGuid.Equals(job_Guid));

            InOutList = GTO.Database.GetList<InOut>()
                .Select(x =>
                {
                    x.IsFavourite = Helpers.Extensions.IsFavourite(x, favouriteData);
                    return x;
                })
                .OrderByDescending(x => x.IsFavourite)
                .ThenBy(x => x.InOutName)
                .ToList();

            // This is checked before InitAsync. True means no saved usage with gas_Guid exists
            // yet, and SaveGasUsage uses it to decide whether to offer adding another usage.
            IsNewUsage = GTO.Database.Get<VesselUsage>(x => x.LocalGuid.Equals(gas_Guid)) == null;

            VesselUsage = await VesselUsageCore.InitAsync(gas_Guid, string.Empty, GTO, _equipmentCore, job_Guid, equipment_Guid, stock_Guid);

            // The capacity label is used only when the customer key equals 27; every other key
            // gets the equipment charge label.
            ChargeLabel = EngineerData.GaldeVioCustomerKey != 27
                ? AppResources.Pages_Customer_Equipment_ContentEquipmentChargeLabel
                : AppResources.App_Capacity;
            // Region key 4 selects pounds and any other key selects kilos. The unit name is then
            // formatted into the amount label.
            Unit = EngineerData.GaldevioRegionKey == 4 ? AppResources.Unit_Pound : AppResources.Unit_Kilo;
            WeightLabel = string.Format(AppResources.Pages_FGas_GasUsageAmountLabel, Unit);

            // Amount and purity are edited as text and converted back by CheckOrReturnErrorMessage
            // on save. ToString on a number uses the current culture's format.
            Amount_Culture = VesselUsage.VesselUsage.Amount.ToString();
            Purity_Culture = VesselUsage.VesselUsage.Purity.ToString(); 
            

            // GWP details are shown only for jobs whose type key is 1.
            GWPVisible = Job.JobTypeKey == 1;

            SelectedProduct = VesselUsage.Product;
            SelectedDirection = VesselUsage.Direction;

            // Equipment is created only when requested and no equipment Guid was supplied. It is
            // built in memory here and written to the database only in SaveGasUsage.
            if (CreateEquipment && equipment_Guid == Guid.Empty)
            {
                var equip = await _equipmentCore.InitAsync(
                    Guid.NewGuid(),
                    Job.Location_Guid,
                    GTO );
                // The type is loaded by ServerID 43, and its key and object are copied onto the
                // new equipment before it gets a sequential name.
                var equipmentType = GTO.Database.Get<EquipmentType>(x => x.ServerID == 43);
                equip.Equipment.EquipmentTypeKey = equipmentType.ServerID;
                equip.EquipmentType = equipmentType;
                await equip.GiveSequentialName(equipmentType);
                // Points the usage at the new equipment's LocalGuid, so the saved usage references
                // the equipment that SaveGasUsage saves.
                VesselUsage.VesselUsage.Equipment_Guid = equip.Equipment.LocalGuid;
                VesselUsage.EquipmentCore = equip;
            }

            // Handlers are registered only after all lists are loaded, because the cylinder
            // message handler reads ProductList and VesselUsage.
            Subscribe();
        }

        private string amountculture = string.Empty;
        private string purityculture = string.Empty;
        private string weightlable = string.Empty;
        private string unit = string.Empty;
        private List<Product> products = null;
        private ClientRefrigerantJob job = default;
        private Data.Models.OtherTables.EngineerData edat = default;
        private bool qwpvisible = false;
        private List<InOut> directionList = null;
        private VesselUsageCore vesselUsage = default;
        private bool showhide = false;
        private bool newusage = false;
        private Product _selectedProduct;
        private InOut _selecteddirection;
        private bool _purityVisible = false;
        private bool _controlsVisible = false;
        private ICommand _showHideDetails;
        private ICommand _searchVessel;
        private ICommand _vesselSelectCommand;
        private ICommand _directionSelected;
        private ICommand _openScanner;
        private ICommand _openGrossTare;
        private ICommand _openCFM;
        private Color _controlTextColor = Color.Black;
        private Color _productTextColor = Color.Black;
        private ICommand _productSelected;
        private ICommand _saveGasUsage;
        private string chargelabel = string.Empty;
        private bool _productMatchesEquipment;
        private bool _mixError;
        private string _mixMessage = string.Empty;
        private ICommand _helpTapped;
        /// <summary>
        /// These identifiers come from the constructor. equipment_Guid is reassigned in
        /// SaveGasUsage once the new equipment is saved, so an added usage reuses that equipment.
        /// </summary>
        private Guid gas_Guid;
        private Guid job_Guid;
        private Guid equipment_Guid;
        private Guid stock_Guid;
        /// <summary>
        /// Together with an empty equipment_Guid, this flag triggers equipment creation in
        /// InitModels and saving in SaveGasUsage.
        /// </summary>
        private bool CreateEquipment;
        private IGTO GTO;
        private IExternalCommsAccess _externalCommsAccess;
        private Interfaces.ICore.IEquipmentCore _equipmentCore;
        private GWPCalculator _gwpCalculator;

        /// <summary>
        /// Raw text of the amount and purity inputs. They are not numbers until validation in
        /// SaveGasUsage parses them.
        /// </summary>
        public string Amount_Culture { get => amountculture; set => SetProperty(ref amountculture, value); }
        public string Purity_Culture { get => purityculture; set => SetProperty(ref purityculture, value); }
        public string WeightLabel { get => weightlable; set => SetProperty(ref weightlable, value); }
        public string Unit { get => unit; set => SetProperty(ref unit, value); }

        public List<Product> ProductList { get => products; set => SetProperty(ref products, value); }

        public ClientRefrigerantJob Job { get => job; set => SetProperty(ref job, value); }

        public Data.Models.OtherTables.EngineerData EngineerData { get => edat; set => SetProperty(ref edat, value); }


        public bool GWPVisible { get => qwpvisible; set => SetProperty(ref qwpvisible, value); }


        public List<InOut> InOutList { get => directionList; set => SetProperty(ref directionList, value); }

        public Product SelectedProduct { get => _selectedProduct; set { SetProperty(ref _selectedProduct, value); } }
        public InOut SelectedDirection
        {
            get => _selecteddirection;
            set { SetProperty(ref _selecteddirection, value); }
        }
        public bool PurityVisible { get => _purityVisible; set => SetProperty(ref _purityVisible, value); }
        public bool ControlsVisible { get => _controlsVisible; set => SetProperty(ref _controlsVisible, value); }
        /// <summary>
        /// Updates both the local selection and the usage core. Purity is shown only for the
        /// direction with ServerID 1, and the remaining controls appear once any direction is
        /// chosen. A null item hides both.
        /// </summary>
        public ICommand DirectionSelected => _directionSelected ?? (_directionSelected = new Xamarin.Forms.Command<InOut>(async item =>
        {
            IsBusy = true;
            SelectedDirection = item;

            await VesselUsage.SetDirection(item);
            // With a null item, the lifted comparison is false, so purity is hidden.
            PurityVisible = item?.ServerID == 1;
            ControlsVisible = item != null;
            IsBusy =false;
        }));

        /// <summary>
        /// Binds the search box text to Search.
        /// </summary>
        public ICommand SearchVessel => _searchVessel ?? (_searchVessel = new Xamarin.Forms.Command<string>(async (searchTxt) =>
        {
            await Search(searchTxt);
        }));

        /// <summary>
        /// Re-queries the database each time instead of filtering the previous result, so deleting
        /// characters widens the list again. Empty or whitespace text restores the full list. Any
        /// other text keeps groups whose cylinder number, product or location contains it, ignoring
        /// case.
        /// </summary>
        private async Task Search(string text)
        {
            CylinderGroupList = GTO.Database.GetList<CylinderGroup>(query: VesselStockCore.ListOfCFMGroups_InStock_Query)
                .Where(d => d.IsEngineer && d.EngineerKey == EngineerData.ServerID);
            if (!string.IsNullOrWhiteSpace(text))
            {
                CylinderGroupList = CylinderGroupList.Where(n => n.CylinderNumber.Contains(text, StringComparison.OrdinalIgnoreCase) |
                    n.Product.Contains(text, StringComparison.OrdinalIgnoreCase) |
                    n.Location.Contains(text, StringComparison.OrdinalIgnoreCase)
                );
            }
        }
        /// <summary>
        /// A parameter that is not a CylinderGroup becomes null, which SetVesselProp ignores.
        /// </summary>
        public ICommand VesselSelectCommand => _vesselSelectCommand ?? (_vesselSelectCommand = new Xamarin.Forms.Command<object>(obj =>
        {
            SetVesselProp(obj as CylinderGroup);
        }));

        /// <summary>
        /// Runs the GWP calculation with the current _sWeight, passes the product to the usage
        /// core, and then checks for mixed gas. That check runs only when both a product and a
        /// vessel are set; otherwise the mix warning is cleared.
        /// </summary>
        public ICommand ProductSelected => _productSelected ?? (_productSelected = new Xamarin.Forms.Command<Product>(async item =>
        {
            IsBusy = true;
            this.SelectedProduct = item;
            _gwpCalculator.CalcRequirements(SelectedProduct, _sWeight);
            await VesselUsage.SetProduct(item);

            if (item != null && VesselUsage.VesselStock != null)
            {
                // The mix check uses the usage, the vessel and the product id. The list of mixed
                // contents is built only when a mix is found.
                MixError = VesselContentsHelper.IsMixedGas(VesselUsage.VesselUsage.LocalGuid, VesselUsage.VesselStock.LocalGuid, item.ServerID);
                MixMessage = MixError ? VesselContentsHelper.MixList(VesselUsage.VesselUsage.LocalGuid, VesselUsage.VesselStock.LocalGuid, item.ServerID) : string.Empty;
                UpdateValidationBindings();
            }
            else
            {
                MixError = false;
                MixMessage = string.Empty;
            }
            IsBusy = false;
        }));
         
        
        /// <summary>
        /// The setter also derives ProductTextColor. The product text takes the primary colour only
        /// when the control colour is primary and a product with a ServerID above 0 is selected.
        /// For example, a vessel is found but the selected product has ServerID 0: the control is
        /// primary and the product text is black.
        /// </summary>
        public Color ControlTextColor { get => _controlTextColor; set 
            {
                SetProperty(ref _controlTextColor, value);
                ProductTextColor =  value == (Color)Xamarin.Forms.Application.Current.Resources.MergedDictionaries.First()["PrimaryColor"] && SelectedProduct?.ServerID > 0? 
                                    (Color)Xamarin.Forms.Application.Current.Resources.MergedDictionaries.First()["PrimaryColor"] : 
                                    Color.Black;
            } 
        }
        public Color ProductTextColor
        {
            get => _productTextColor; set
            {
                SetProperty(ref _productTextColor, value);
                
            }
        }

        public bool ProductMatchesEquipment { get => _productMatchesEquipment; set => SetProperty(ref _productMatchesEquipment, value); }

        public bool MixError { get => _mixError; set => SetProperty(ref _mixError, value); }
        public string MixMessage { get => _mixMessage; set => SetProperty(ref _mixMessage, value); }
        #region Class Specific Events

        /// <summary>
        /// Product messages are keyed by this class's name and carry a property name. Reflection
        /// then sets that property to the product on the main thread, so the sender must name a
        /// public property of this class that can hold a Product, such as SelectedProduct.
        /// </summary>
        public void Subscribe()
        {
            MessagingCenter.Subscribe<Data.Models.StaticTables.Product, string>(this, GetType().Name, (item, property) =>
            {
                Device.BeginInvokeOnMainThread(()=> GetType().GetProperty(property).SetValue(this, item));
            });
            // A CylinderGroup sent under this key is applied on the main thread, the same way as
            // VesselSelectCommand.
            MessagingCenter.Subscribe<CylinderGroup>(this, "CylinderForGas", (item) =>
            {
                Device.BeginInvokeOnMainThread(() => SetVesselProp(item));
            });
        }
        /// <summary>
        /// Does nothing for a null group or an empty cylinder number. Otherwise the group's first
        /// stock Guid is used both for the usage and to narrow the lookup, and then the vessel's
        /// product is selected.
        /// </summary>
        private async Task SetVesselProp(CylinderGroup item)
        {
            var cylNo = item?.CylinderNumber ?? string.Empty;
            if (!string.IsNullOrEmpty(cylNo))
            {
                VesselUsage.VesselUsage.CylinderNumber = cylNo;
                // An empty Guid list gives Guid.Empty, which makes the lookup below accept any
                // stock with this cylinder number.
                VesselUsage.VesselUsage.VesselStock_Guid = item.VesselStock_GuidList.FirstOrDefault();
                await UpdateCylinderModelBasedOnName(cylNo, item.VesselStock_GuidList.FirstOrDefault());
                // The product is matched by the vessel's ProductKey. If no vessel was found, this
                // is null and no product command runs.
                SelectedProduct = ProductList.Where(x => x.ServerID == VesselUsage.VesselStock?.ProductKey).FirstOrDefault();
                if (SelectedProduct != null)
                {
                    // Execute starts the async command without waiting for it, so MixError may
                    // change after UpdateValidationBindings below has run.
                    ProductSelected?.Execute(SelectedProduct);
                }
                UpdateValidationBindings();
            }
            

        }


        /// <summary>
        /// Removes the same two registrations that Subscribe adds, using the same keys.
        /// </summary>
        public void Unsubscribe()
        {
            MessagingCenter.Unsubscribe<Product, string>(this, GetType().Name);
            MessagingCenter.Unsubscribe<CylinderGroup>(this, "CylinderForGas");
        }
        #endregion Class Specific Events

        public VesselUsageCore VesselUsage { get => vesselUsage; set => SetProperty(ref vesselUsage, value); }
        public bool ShowHide
        {
            get => showhide; set
            {
                SetProperty(ref showhide, value);
            }
        }

        /// <summary>
        /// Weight text passed to the GWP calculation each time a product is selected.
        /// </summary>
        public string _sWeight { get; set; } //QWP helper

        public ICommand ShowHideDetails => _showHideDetails ?? (_showHideDetails = new Command(() =>
        {
            ShowHide = !ShowHide;
        }));

        /// <summary>
        /// The scanned text becomes the cylinder number. If the scanner throws, the exception
        /// message is stored and looked up instead. The lookup is not narrowed to a stock Guid.
        /// </summary>
        public ICommand OpenScanner => _openScanner ?? (_openScanner = new Command(async () =>
        {
            var scanMsg = string.Empty;
            try
            {
                scanMsg = await Scanner.GetScannerData();
                
            }
            catch (Exception ex)
            {
                scanMsg = ex.Message;
            }
            VesselUsage.VesselUsage.CylinderNumber = scanMsg;
            
            await UpdateCylinderModelBasedOnName(scanMsg);
            SelectedProduct = ProductList.Where(x => x.ServerID == VesselUsage.VesselStock?.ProductKey).FirstOrDefault();
            if (SelectedProduct != null)
            {
                ProductSelected?.Execute(SelectedProduct);
            }
            UpdateValidationBindings();
        }));

        public bool IsNewUsage { get => newusage; set => SetProperty(ref newusage, value); }

        public string ChargeLabel { get => chargelabel; set => SetProperty(ref chargelabel, value); }

        /// <summary>
        /// The controls turn the primary colour once a vessel is identified.
        /// ProductMatchesEquipment is true only when a product is selected and its ServerID equals
        /// that of the equipment's product. VesselUsage.EquipmentCore must be set when this runs.
        /// </summary>
        private void UpdateValidationBindings()
        {
            ControlTextColor = VesselUsage.VesselStock != null
                ? (Color)Xamarin.Forms.Application.Current.Resources.MergedDictionaries.First()["PrimaryColor"]
                : Color.Black;
            ProductMatchesEquipment = SelectedProduct?.ServerID.Equals(VesselUsage.EquipmentCore.Product?.ServerID) == true; 

        }

        /// <summary>
        /// Finds non-deleted stock whose cylinder number matches ignoring case. If a stock Guid is
        /// given, only that stock is kept; Guid.Empty means no restriction. Vessels that are
        /// permanently out of stock at their current location are dropped. When several candidates
        /// remain, they are sorted so that vessels held by this engineer come first, then vessels
        /// held by other engineers, then those at locations. They are then grouped by number,
        /// product, capacity, weight, holder, location, disposability, rental and charge colour.
        /// Identical vessels collapse into one group with a Quantity.
        /// </summary>
        private async Task UpdateCylinderModelBasedOnName(string cylinderNumber, Guid vesselStock_Guid = default)
        {
            var potential = await GTO.Database.GetList<VesselStock>(x => !x.Deleted && x.CylinderNumber.ToUpper().Equals(cylinderNumber.ToUpper()) && (Guid.Empty.Equals(vesselStock_Guid) || x.LocalGuid.Equals(vesselStock_Guid))).SelectAsync(async x => await VesselStockCore.InitAsync(x.LocalGuid, GTO, _equipmentCore));


            // Each candidate is already wrapped in a VesselStockCore, so its current location can
            // be checked here.
            potential = potential.Where(x => x.IsNotPermanentlyOutOfStock(x.GetCurrentLocation()));

            // The heaviest remaining vessel is the default. For weights 5 and 12, the 12 is
            // chosen. If no candidate is left, VesselStock becomes null.
            VesselUsage.VesselStock = potential.OrderByDescending(w => w.CurrentWeight()).FirstOrDefault()?.VesselStock;
            if (VesselUsage.VesselStock != null)
            {
                // The usage's stock Guid is updated only when a vessel was found, so a failed
                // lookup keeps the previous Guid.
                VesselUsage.VesselUsage.VesselStock_Guid = VesselUsage.VesselStock.LocalGuid; 
            }
            //If more than one instance of this vessel is found, present the user with a choice of vessels

            if (potential.Count() > 1)
            {
                //group by cyl number and product, putting engineer-held vessels at the start of the list (if any)
                var potentialGroups = await potential.OrderByDescending(x => x.GetCurrentLocation().VesselStockLocation.EngineerKey == EngineerData.ServerID)
                    .ThenBy(x => string.IsNullOrWhiteSpace(x.GetCurrentLocation().VesselStockLocation.EngineerName))
                    .ThenBy(x => x.GetCurrentLocation().VesselStockLocation.EngineerName)
                    .ThenBy(x => x.GetCurrentLocation().Location?.LocationName ?? string.Empty)
                    .ThenBy(x => x.VesselStock.CylinderNumber)
                    .ThenBy(x => x.VesselStock.ProductKey)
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
                    .SelectAsync(async z => new CylinderGroup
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
                        ContainsProduct = VesselContentsHelper.MixListInline(z.FirstOrDefault()?.VesselStock.LocalGuid ?? Guid.Empty),
                        MinPurity = VesselContentsHelper.MinPurityInline(z.FirstOrDefault()?.VesselStock.LocalGuid ?? Guid.Empty)
                    });


                //if there is more than one group of vessels, present a choice of which vessel usage to change it to.

                if (potentialGroups.Count() > 1)
                {
                    // The choice page is shown only when there is more than one distinct group.
                    // For example, two cylinders with the same number and the same product, weight
                    // and holder form one group with Quantity 2, so no page appears. If the user
                    // picks nothing, the heaviest vessel stays selected.
                    var page = new DisposableSelectView(AppResources.Pages_Stock_CFMTitle, potentialGroups.ToList(), GTO);
                    // Connects the page's Disappearing event to an awaitable task, so the caller
                    // continues only after the user leaves the page. TrySetResult ignores any
                    // later Disappearing events.
                    var selectionDone = new TaskCompletionSource<bool>();
                   
                    page.Disappearing += (o, s) =>
                    {
                        if (page.BindingContext?.ItemChosen != null)
                        {
                            // The first cylinder of the chosen group becomes the usage's vessel.
                            VesselUsage.VesselStock = page.BindingContext?.ItemChosen.CoreCylinders.FirstOrDefault()?.VesselStock;
                            if (VesselUsage.VesselStock != null)
                            {
                                VesselUsage.VesselUsage.VesselStock_Guid = VesselUsage.VesselStock.LocalGuid;
                            }
                        }
                        selectionDone.TrySetResult(true);
                    };

                    // PushAsync finishes once the page is shown, which is why the next line waits
                    // on the selection task.
                    await Navigation.PushAsync(page);
                    await selectionDone.Task;
                }
            }

        }
        /// <summary>
        /// Used for a typed cylinder number. The lookup is not narrowed to a stock Guid, and the
        /// product and colours are then refreshed as after a scan.
        /// </summary>
        public async Task UserChangedCylinderNumber()
        {
            await UpdateCylinderModelBasedOnName(VesselUsage.VesselUsage.CylinderNumber);
            SelectedProduct = ProductList.Where(x => x.ServerID == VesselUsage.VesselStock?.ProductKey).FirstOrDefault();
            if (SelectedProduct != null)
            {
                ProductSelected?.Execute(SelectedProduct);
            }
            UpdateValidationBindings();
        }

        /// <summary>
        /// The Disappearing handler captures the direction and net weight before Show returns. The
        /// net is taken only when a direction was chosen, otherwise 0. The sign is dropped and the
        /// direction carries it instead. For example, net -3.5 with direction 2 stores 3.5 and
        /// selects direction 2.
        /// </summary>
        public ICommand OpenGrossTare => _openGrossTare ?? (_openGrossTare = new Command(async () =>
        {
            double potentialNet = 0;
            int potentialDirection = 0;
            var refPagePopup = new GrossTareView(AppResources.Pages_ProductInfo_ProductInfoWeightLabel, GTO);
            refPagePopup.Disappearing += (object o, EventArgs i) =>
            {
                potentialDirection = refPagePopup.BindingContext?.Direction?.ServerID ?? 0;
                potentialNet = potentialDirection != 0 ? Convert.ToDouble(refPagePopup.BindingContext?.Net) : 0;
            };

            if (await refPagePopup.Show())
            {
                VesselUsage.VesselUsage.Amount = Math.Abs(potentialNet);
                Amount_Culture = VesselUsage.VesselUsage.Amount.ToString();
                if (potentialDirection != 0)
                {
                    // Selects the matching direction through the command, so purity and control
                    // visibility update too. If no direction in the list has that id, null is
                    // passed and both are hidden.
                    DirectionSelected.Execute(InOutList.Where(x => x.ServerID == potentialDirection).FirstOrDefault());
                }
            }
        }));

        /// <summary>
        /// Opens the cylinder selection page in gas usage mode.
        /// </summary>
        public ICommand OpenCFM => _openCFM ?? (_openCFM = new Command(async () =>
        {
            await Navigation.PushAsync(new Views.Stock.CFMView2(AppResources.Pages_Stock_CFMTitle, GTO, this._externalCommsAccess, _equipmentCore, isForGasUsage: true));
        }));

        /// <summary>
        /// An empty or whitespace result from validation means the amount and purity are
        /// acceptable.
        /// </summary>
        public ICommand SaveGasUsage => _saveGasUsage ?? (_saveGasUsage = new Command(async () =>
        {
             IsBusy = true;
             var valError = await VesselUsage.CheckOrReturnErrorMessage(Amount_Culture, Purity_Culture);
            if (string.IsNullOrWhiteSpace(valError))
            {
                var willOverFill = await VesselUsage.CheckOverFillAndReturnMessage();
                // Any text spans in the overfill result mean a warning. If the user declines on
                // the reference page, the save is abandoned.
                if (willOverFill.Spans.Count > 0)
                {
                    var page = new EnterReferenceView(AppResources.Pages_FGas_JobIsValidWarning, willOverFill, 50, false, string.Empty);

                    if (await page.Show() == false)
                    {
                        IsBusy = false;
                        return;
                    }
                }
                // The new equipment is saved first, then its link to the job, and then the usage
                // that references it.
                if (CreateEquipment && equipment_Guid == Guid.Empty)
                {
                    GTO.Database.Save(VesselUsage.EquipmentCore.Equipment);

                    var jel = await JobEquipmentLinkCore.InitAsync(
                    Guid.NewGuid(),
                    Job.LocalGuid,
                    VesselUsage.EquipmentCore.Equipment.LocalGuid,
                    GTO,
                    _equipmentCore,
                    false);

                    GTO.Database.Save(jel.JobEquipmentLink);

                    // Records the saved equipment's Guid, so a reset usage attaches to it and no
                    // second equipment is created.
                    equipment_Guid = VesselUsage.EquipmentCore.Equipment.LocalGuid;

                }


                VesselUsage.Save();
                var answer = false;
                if (IsNewUsage)
                {
                    // DisplayAlert returns true for the first button (close), and the result is
                    // negated here. So answer is true only when the user picks Add. For an
                    // existing usage, answer stays false and the page closes.
                    answer = !await Xamarin.Forms.Application.Current.MainPage.DisplayAlert($"{AppResources.App_SaveButton} {AppResources.Pages_FGas_JobCompletedText}", $"{AppResources.Pages_AddAnother} {AppResources.Pages_FGas_GasUsageCylinderNumberLabel}?", AppResources.Pages_Web_Web_CloseButtonText, AppResources.App_ActionSheet_Add);
                    
                }
                if (!answer)
                {
                    await Navigation.PopAsync();
                }
                else
                {
                    // Resets the page for another entry: a new usage Guid, the amount text set to
                    // 0 and the direction cleared, with the same job, equipment and stock. The
                    // product and purity text are not reset here.
                    Amount_Culture = "0";
                    VesselUsage = await VesselUsageCore.InitAsync(Guid.NewGuid(), string.Empty, GTO, _equipmentCore, job_Guid, equipment_Guid, stock_Guid);
                    SelectedDirection = null;
                    UpdateValidationBindings();
                }

            }
            else
            {
                // Validation failed: the message is shown and nothing is saved.
                await Xamarin.Forms.Application.Current.MainPage.DisplayAlert(AppResources.Pages_FGas_GasUsageIsValidWarningTitle, valError, AppResources.App_Alert_OK);
                
            }
            IsBusy = false;
        }));

        /// <summary>
        /// Opens the gas usage help page, with the busy flag set while it is being pushed.
        /// </summary>
        public ICommand HelpTapped => _helpTapped ?? (_helpTapped = new Command(async () =>
        {
            IsBusy = true;
            await Navigation.PushAsync(new Web(WebUrl.FGas_GasUsage, GTO));
            IsBusy = false;
        }));
    }
}
