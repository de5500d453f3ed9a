/*
 * Backs a page that adjusts one stock cylinder: recording a leak, marking it empty, or editing its
 * vessel type, product and capacity. The constructor seeds the leak slider range and the capacity
 * text, then starts InitModels in the background, which snapshots the cylinder as it stands, loads
 * sorted type and product pick lists and subscribes to Product messages. Save reloads the cylinder
 * into a separate copy and applies the chosen edits and reversal usages to that copy. It validates
 * them and writes to the database only after the user confirms a before-and-after preview. The
 * owner of the view model must call Unsubscribe to drop the message subscription.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Galdevio.Mobile.GTO.Data.Models;
using Galdevio.Mobile.GTO.Data.Models.OtherTables;
using Galdevio.Mobile.GTO.Data.Models.StaticTables;
using Galdevio.Mobile.GTO.Helpers;
using Galdevio.Mobile.GTO.Interfaces;
using Galdevio.Mobile.GTO.Models.Core;
using Galdevio.Mobile.GTO.Models.Stock;
using Galdevio.Mobile.Locale;
using Xamarin.Forms;

namespace Galdevio.Mobile.GTO.ViewModels
{
    public class AdjustStockViewModel : BaseViewModel, Interfaces.ViewModels.IBaseViewModel
    {
        /// <summary>
        /// Snapshot of the cylinder as loaded, built in InitModels; Save shows it as the before
        /// side of the preview.
        /// </summary>
        private CylinderGroup _originalCylinder;
        private EngineerData edat;
        /// <summary>
        /// The cylinder passed in; Save reads its current weight for limits and ratios but writes
        /// changes to a freshly loaded copy instead.
        /// </summary>
        private VesselStockCore _baseCylinder;
        private Product _selectedVesselProduct;
        private List<Product> vesselproductlist;
        public List<VesselType> vesseltypelist;
        private VesselType _selectedVesselType;
        private bool _vesselProductVisible;
        private bool _weightAdjustVisible;
        /// <summary>
        /// Capacity as free text bound to an entry; CapacityChanged and Save parse it, treating
        /// blank text as 0.
        /// </summary>
        private string _capacity_Culture = "0";
        private string _reference = string.Empty;
        private string _disposableChange = string.Empty;
        private string cylindercurrentweightlabel = string.Empty;
        private bool _setLeak;
        private bool _setEmpty;
        private bool _setCylinder;
        private double _leakMass = 1;
        private string _leakMassText = "0";
        /// <summary>
        /// Upper bound for the leak slider, fixed at construction from the cylinder's weight and
        /// never below 1.
        /// </summary>
        private double _maxPoint = 1;

        private IGTO GTO;

        private Interfaces.ICore.IEquipmentCore _equipmentCore;

        private ICommand _vesselTypeSelected;
        private ICommand _vesselProductSelected;
        private ICommand _weightValueChange;
        private ICommand _capacityChanged;
        private ICommand _save;

        public CylinderGroup OriginalCylinder
        {
            get => _originalCylinder;
            set => SetProperty(ref _originalCylinder, value);
        }
        public EngineerData EngineerData
        {
            get => edat;
            set => SetProperty(ref edat, value);
        }

        public VesselStockCore Cylinder
        {
            get => _baseCylinder;
            set => SetProperty(ref _baseCylinder, value);
        }

        public Product SelectedVesselProduct
        {
            get => _selectedVesselProduct;
            set => SetProperty(ref _selectedVesselProduct, value);
        }

        public List<Product> VesselProductList
        {
            get => vesselproductlist;
            set => SetProperty(ref vesselproductlist, value);
        }

        public List<VesselType> VesselTypeList
        {
            get => vesseltypelist;
            set => SetProperty(ref vesseltypelist, value);
        }

        public VesselType SelectedVesselType
        {
            get => _selectedVesselType;
            set => SetProperty(ref _selectedVesselType, value);
        }

        public bool VesselProductVisible
        {
            get => _vesselProductVisible;
            set => SetProperty(ref _vesselProductVisible, value);
        }

        public bool WeightAdjustVisible
        {
            get => _weightAdjustVisible;
            set => SetProperty(ref _weightAdjustVisible, value);
        }

        public string Capacity_Culture
        {
            get => _capacity_Culture;
            set => SetProperty(ref _capacity_Culture, value);
        }

        public string Reference
        {
            get => _reference;
            set => SetProperty(ref _reference, value);
        }

        public string DisposableChange
        {
            get => _disposableChange;
            set => SetProperty(ref _disposableChange, value);
        }

        public string CurrentWeightLabel
        {
            get => cylindercurrentweightlabel;
            set => SetProperty(ref cylindercurrentweightlabel, value);
        }

        public string CylinderProduct =>
            $"{AppResources.Pages_FGas_GasUsageCylinderNumberLabel} {AppResources.Pages_FGas_GasUsageProductLabel}";

        /// <summary>
        /// SetLeak and SetEmpty are mutually exclusive: turning one on turns the other off, while
        /// turning one off leaves the other as it is.
        /// </summary>
        public bool SetLeak
        {
            get => _setLeak;
            set
            {
                SetProperty(ref _setLeak, value);
                if (value) SetEmpty = false;
            }
        }

        public bool SetEmpty
        {
            get => _setEmpty;
            set
            {
                SetProperty(ref _setEmpty, value);
                if (value) SetLeak = false;
            }
        }

        /// <summary>
        /// Turning cylinder editing off always hides the product picker; turning it on shows the
        /// picker only when the selected vessel type has ServerID 3, the same rule
        /// VesselTypeSelected applies.
        /// </summary>
        public bool SetCylinder
        {
            get => _setCylinder;
            set
            {
                SetProperty(ref _setCylinder, value);
                if (!value)
                {
                    VesselProductVisible = false;
                    return;
                }

                if (SelectedVesselType?.ServerID == 3) VesselProductVisible = true;
            }
        }

        public double LeakMass
        {
            get => _leakMass;
            set
            {
                SetProperty(ref _leakMass, value);
                // Keeps the display text in step, rounded to 4 decimal places, so 2.345678 is
                // shown as 2.3457.
                LeakMassText = Math.Round(value, 4).ToString();
            }
        }

        public string LeakMassText
        {
            get => _leakMassText;
            set => SetProperty(ref _leakMassText, value);
        }

        public double MaxPoint
        {
            get => _maxPoint;
            set => SetProperty(ref _maxPoint, value);
        }

        public AdjustStockViewModel(VesselStockCore cylinder, IGTO gTO, Interfaces.ICore.IEquipmentCore equipmentCore)
        {
            GTO = gTO;
            _equipmentCore = equipmentCore;

            Cylinder = cylinder;

            // A weight of 12.5 gives a range up to 12.5, while a weight of 0.4 or a null cylinder
            // gives 1, keeping the range at least 1.
            MaxPoint = cylinder == null ? 1 : cylinder.CurrentWeight() < 1 ? 1 : cylinder.CurrentWeight();

            // Setting LeakMass also resets LeakMassText to 0.
            LeakMass = 0;

            Capacity_Culture = Cylinder.VesselStock.Capacity.ToString();

            DisposableChange = AppResources.DisposableChangeOnlyAffectSingleUnit;

            // Loading runs without being awaited, so the pick lists, OriginalCylinder and the
            // weight label stay unset until it finishes.
            InitModels().SafeFireAndForget();
        }

        public async Task InitModels()
        {
            var _favouriteDataList = await GTO.LogonDatabase.GetAllFavoriteItems(GTO);

            // Before-state for the preview, taken from the cylinder as passed in and its stored
            // contents.
            OriginalCylinder = new CylinderGroup
            {
                CoreCylinders = new List<VesselStockCore>
                {
                    Cylinder
                },
                ChargeColour = Cylinder.ChargeColor,
                CylinderNumber = Cylinder.VesselStock.CylinderNumber,
                IsDisposable = Cylinder.VesselStock.IsDisposable,
                Quantity = 1,
                RentalDetail = Cylinder.RentalDetail,
                CurrentWeight = Cylinder.CurrentWeight(),
                Capacity = Cylinder.VesselStock.Capacity,
                Product = Cylinder.Product?.ProductName ?? string.Empty,
                ContainsProduct = VesselContentsHelper.MixListInline(Cylinder.VesselStock.LocalGuid),
                MinPurity = VesselContentsHelper.MinPurityInline(Cylinder.VesselStock.LocalGuid),
            };

            // Favourites come first, then alphabetical by name; IsFavourite is set on each item as
            // it is projected.
            VesselTypeList = GTO.Database.GetList<VesselType>()
                .Select(x =>
                {
                    x.IsFavourite = Helpers.Extensions.IsFavourite(x, _favouriteDataList);
                    return x;
                })
                .OrderByDescending(x => x.IsFavourite)
                .ThenBy(x => x.VesselTypeName)
                .ToList();

            // A key of 0 skips preselection, and a key with no matching entry leaves
            // SelectedVesselType null.
            if (Cylinder.VesselStock.VesselTypeKey != 0)
            {
                SelectedVesselType = VesselTypeList
                    .Where(t => t.ServerID == Cylinder.VesselStock.VesselTypeKey)
                    .FirstOrDefault();
            }

            VesselProductList = GTO.Database.GetList<Product>()
                .Select(x =>
                {
                    x.IsFavourite = Helpers.Extensions.IsFavourite(x, _favouriteDataList);
                    return x;
                })
                .OrderByDescending(x => x.IsFavourite)
                .ThenBy(x => x.ProductName)
                .ToList();

            if (Cylinder.VesselStock.ProductKey != 0)
            {
                SelectedVesselProduct = VesselProductList
                    .Where(p => p.ServerID == Cylinder.VesselStock.ProductKey)
                    .FirstOrDefault();
            }

            // Takes the first non-deleted engineer record; region key 4 switches the weight label
            // to the pound unit, any other key to kilo.
            EngineerData = GTO.Database.Get<EngineerData>(x => x.Deleted == false);
            CurrentWeightLabel = string.Format(
                $"{AppResources.Pages_FGas_GasUsageCylinderNumberLabel} {AppResources.Pages_FGas_GasUsageAmountLabel}",
                EngineerData.GaldevioRegionKey == 4 ? AppResources.Unit_Pound : AppResources.Unit_Kilo);

            Subscribe();
        }

        /// <summary>
        /// Lets other pages push a Product into this view model. The message name is this class's
        /// name, and the string argument names the property to set by reflection on the main
        /// thread, so that property must exist and accept a Product or SetValue fails.
        /// </summary>
        private void Subscribe()
        {
            MessagingCenter.Subscribe<Product, string>(this, this.GetType().Name,
                (item, property) =>
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        this.GetType().GetProperty(property).SetValue(this, item);
                    });
                });
        }

        /// <summary>
        /// Must use the same sender type and message name as Subscribe, or the subscription stays
        /// active.
        /// </summary>
        public void Unsubscribe()
        {
            MessagingCenter.Unsubscribe<Product, string>(this, this.GetType().Name);
        }

        /// <summary>
        /// Shows the product picker only for vessel type ServerID 3 while cylinder editing is on,
        /// the same rule the SetCylinder setter uses.
        /// </summary>
        public ICommand VesselTypeSelected =>
            _vesselTypeSelected ?? (_vesselTypeSelected = new Command<VesselType>(async (VesselType selectedVesselType) =>
            {
                IsBusy = true;
                SelectedVesselType = selectedVesselType;
                VesselProductVisible = SelectedVesselType?.ServerID == 3 && SetCylinder;
                IsBusy = false;
            }));

        public ICommand VesselProductSelected =>
            _vesselProductSelected ?? (_vesselProductSelected = new Command<Product>(async (Product selectedVesselProduct) =>
            {
                IsBusy = true;
                SelectedVesselProduct = selectedVesselProduct;
                IsBusy = false;
            }));

        /// <summary>
        /// Clamps LeakMass to the range 0 to MaxPoint and to the current weight, then rounds it to
        /// a whole number unless it already equals the weight. Math.Round sends halves to the even
        /// number and can overshoot, so the weight is checked again at the end. With weight and
        /// MaxPoint both 3.6: 3.55 rounds to 4 and is cut back to 3.6, 2.3 becomes 2, and 5 is cut
        /// to 3.6 and left unrounded. A weight of 0 forces 0.
        /// </summary>
        public void WeightChangedLeak()
        {
            var curWeight = Cylinder.CurrentWeight();

            if (curWeight == 0)
            {
                LeakMass = 0;
            }
            else if (LeakMass < 0)
            {
                LeakMass = 0;
            }
            else if (LeakMass > MaxPoint)
            {
                LeakMass = MaxPoint;
            }
            else if (LeakMass > curWeight)
            {
                LeakMass = curWeight;
            }

            if (LeakMass != curWeight)
            {
                LeakMass = Math.Round(LeakMass);
            }

            if (LeakMass > curWeight)
            {
                LeakMass = curWeight;
            }
        }

        /// <summary>
        /// Handles typed leak text: text that does not parse becomes 0 and values above the current
        /// weight are cut to it, while negative values pass through unchanged.
        /// </summary>
        public ICommand WeightValueChanged =>
            _weightValueChange ?? (_weightValueChange = new Command<string>(async (string text) =>
            {
                var curWeight = Cylinder.CurrentWeight();
                double checkDouble = 0;
                double.TryParse(text, out checkDouble);
                if (checkDouble > curWeight) checkDouble = curWeight;

                LeakMass = checkDouble;
                // Raises the change again so bound controls re-read the value, for example when
                // clamping produced the same number as before.
                OnPropertyChanged("LeakMass");
            }));

        /// <summary>
        /// Only validates the capacity text and stores nothing; blank text counts as 0, and the
        /// alerts are shown without waiting for them.
        /// </summary>
        public ICommand CapacityChanged =>
            _capacityChanged ?? (_capacityChanged = new Command(() =>
            {
                double capacity = 0;

                if (double.TryParse(string.IsNullOrWhiteSpace(Capacity_Culture) ? "0" : Capacity_Culture,
                    out capacity))
                {
                    if (capacity < 0)
                        Application.Current.MainPage.DisplayAlert("Error", "Capacity Cannot Be Negative", "OK");
                }
                else
                {
                    Application.Current.MainPage.DisplayAlert("Error", "Capacity must be Numerical", "OK");
                }
            }));

        /// <summary>
        /// Works on tempCylinder, a fresh load of the same stock record, so neither Cylinder nor
        /// the database changes unless the preview is confirmed.
        /// </summary>
        public ICommand Save => _save ?? (_save = new Command(async () =>
        {
            var tempCylinder = await VesselStockCore.InitAsync(Cylinder.VesselStock.LocalGuid, GTO, _equipmentCore);
            var reversals = new List<VesselUsage>(); //Used for proper reporting of leakages.
            var errorMessage = string.Empty;

            double capacity = 0;

            // Capacity is parsed only when cylinder editing is on; otherwise it stays 0 and passes
            // the non-negative check below.
            if (SetCylinder &&
                !double.TryParse(string.IsNullOrWhiteSpace(Capacity_Culture) ? "0" : Capacity_Culture,
                    out capacity) ||
                SetCylinder &&
                !double.TryParse(string.IsNullOrWhiteSpace(Capacity_Culture) ? "0" : Capacity_Culture,
                    out capacity))
            {
                await Application.Current.MainPage.DisplayAlert("Error", "Capacity must be Numerical", "OK");
                return;
            }

            if (capacity >= 0)
            {
                if (SetCylinder)
                {
                    if (SelectedVesselType == null)
                    {
                        await Application.Current.MainPage.DisplayAlert("Error", "Vessel Type must be selected", "OK");
                        return;
                    }

                    tempCylinder.VesselStock.VesselTypeKey = SelectedVesselType.ServerID;
                    // The product is kept only while the product picker is visible; otherwise the
                    // key is set to 0 before the Product is looked up by key.
                    tempCylinder.VesselStock.ProductKey = VesselProductVisible ? SelectedVesselProduct.ServerID : 0;

                    tempCylinder.Product = GTO.Database.Get<Product>(x => x.ServerID == tempCylinder.VesselStock.ProductKey);

                    tempCylinder.VesselStock.Capacity = capacity;
                }

                // LeakMass is the amount used for a leak; an empty uses 0 instead.
                var amount = LeakMass;

                if (SetLeak || SetEmpty)
                {
                    if (SetEmpty)
                    {
                        amount = 0;
                    }

                    if (SetLeak)
                    {
                        // A leak must be at least 0.01 and below the current weight, so with a
                        // weight of 10 both 0 and 10 are rejected.
                        if (amount < 0.01 || amount >= Cylinder.CurrentWeight())
                        {
                            await Application.Current.MainPage.DisplayAlert("Error", "Leak value not valid.", "OK");
                            return;
                        }
                    }

                    double modifier = 1;

                    try
                    {
                        // Share of each content line to record: a weight of 10 and an amount of
                        // 2.5 give 1 - 0.25 = 0.75, and an empty, with amount 0, gives 1, so every
                        // line is taken in full.
                        modifier = 1 - Math.Round((amount / Cylinder.CurrentWeight()), 4);
                    }
                    catch (Exception ex)
                    {
                        await Application.Current.MainPage.DisplayAlert("Error", ex.Message, "OK");
                        return;
                    }

                    // Reads the stored contents of the stock record, passing whether the
                    // cylinder's weight is negative.
                    var contents = VesselContentsHelper.CylinderContents(
                        tempCylinder.VesselStock.LocalGuid,
                        Guid.Empty,
                        null,
                        Cylinder.CurrentWeight() < 0);

                    for (int i = 0; i < contents.Count; i++)
                    {
                        var c = contents[i];
                        // Each line is scaled and rounded to 4 places, so a line of 8 with
                        // modifier 0.75 becomes 6.
                        var am = Math.Round(c.Amount * modifier, 4);
                        var pt = c.Purity;
                        var pk = c.ProductKey;

                        // The sign of the scaled amount chooses InOutKey 1 for negative and 2
                        // otherwise, while Amount stores its magnitude; the usage type is 4 for a
                        // leak and 5 for an empty.
                        VesselUsage reversal = new VesselUsage()
                        {
                            LocalGuid = Guid.NewGuid(),
                            VesselStock_Guid = tempCylinder.VesselStock.LocalGuid,
                            VesselUsageTypeKey = SetLeak ? 4 : 5,
                            ProductKey = pk,
                            Purity = pt,
                            Amount = Math.Abs(am),
                            WasteConsignmentNotes = Reference,
                            InOutKey = am < 0 ? 1 : 2,
                            CylinderNumber = tempCylinder.VesselStock.CylinderNumber
                        };

                        reversals.Add(reversal);
                    }

                    // Wraps each reversal in a usage core that is attached to tempCylinder in
                    // memory only. Assigning the reversal to core.VesselUsage carries its
                    // LocalGuid, and the later steps use that GUID to pick these new usages out of
                    // UsagesCore.
                    foreach (var x in reversals)
                    {
                        var core = await VesselUsageCore.InitAsync(Guid.NewGuid(), x.CylinderNumber, GTO, _equipmentCore, stockGuid: tempCylinder.VesselStock.LocalGuid,
                            usageType: x.VesselUsageTypeKey);
                        core.VesselUsage = x;
                        await core.SetDirection(GTO.Database.Get<InOut>(z => z.ServerID.Equals(x.InOutKey)));
                        await core.SetProduct(GTO.Database.Get<Product>(z => z.ServerID.Equals(x.ProductKey)));
                        tempCylinder.UsagesCore.Add(core);
                    }
                }

                // After-state for the preview: ContainsProduct comes from the in-memory usages,
                // including the new reversals, while MinPurity is read by stock GUID as in the
                // before-state.
                var tempCylinderGroup = new CylinderGroup
                {
                    CoreCylinders = new List<VesselStockCore>
                    {
                        tempCylinder
                    },
                    ChargeColour = tempCylinder.ChargeColor,
                    CylinderNumber = tempCylinder.VesselStock.CylinderNumber,
                    IsDisposable = tempCylinder.VesselStock.IsDisposable,
                    Quantity = 1,
                    RentalDetail = tempCylinder.RentalDetail,
                    CurrentWeight = tempCylinder.CurrentWeight(),
                    Capacity = tempCylinder.VesselStock.Capacity,
                    Product = tempCylinder.Product?.ProductName ?? string.Empty,
                    ContainsProduct = VesselContentsHelper.MixListInline(tempCylinder.UsagesCore),
                    MinPurity = VesselContentsHelper.MinPurityInline(tempCylinder.VesselStock.LocalGuid),
                };


                // With no option ticked, Save does nothing further. Otherwise the reversal usages
                // are checked in order, stopping at the first error message, and the cylinder
                // itself is checked only when its details were edited and the usages passed.
                if (SetLeak || SetCylinder || SetEmpty)
                {
                    foreach (var x in tempCylinder.UsagesCore.Where(x => reversals.Any(r => r.LocalGuid.Equals(x.VesselUsage.LocalGuid))))
                    {
                        errorMessage = await x.CheckOrReturnErrorMessage(x.VesselUsage.Amount.ToString(),
                            x.VesselUsage.Purity.ToString());

                        if (!string.IsNullOrEmpty(errorMessage))
                        {
                            break;
                        }
                    }

                    if (SetCylinder && string.IsNullOrEmpty(errorMessage))
                    {
                        errorMessage = await tempCylinder.CheckOrReturnError();
                    }

                    if (string.IsNullOrEmpty(errorMessage))
                    {
                        // Nothing is written until the user confirms the preview; cancelling
                        // leaves the page open and stores no changes.
                        var confimResetDialog = new Views.PopUps.CylinderAdjustPreview("Reset Preview",
                            OriginalCylinder, tempCylinderGroup);
                        if (await confimResetDialog.Show())
                        {
                            // Saves only the new reversal usages, then the cylinder record if its
                            // details were edited, and then leaves the page.
                            foreach (var v in tempCylinder.UsagesCore.Where(x => reversals.Any(r => r.LocalGuid.Equals(x.VesselUsage.LocalGuid))))
                            {
                                v.Save();
                            }

                            if (SetCylinder) tempCylinder.Save();
                            await Navigation.PopAsync();
                        }
                    }
                    else
                    {
                        await Application.Current.MainPage.DisplayAlert(AppResources.Pages_Customer_Equipment_IsValidWarningTitle, errorMessage, AppResources.App_Alert_OK);
                    }
                }
            }
            else
            {
                await Application.Current.MainPage.DisplayAlert("Error", "Capacity Cannot Be Negative", "OK");
            }
        }));
    }
}
