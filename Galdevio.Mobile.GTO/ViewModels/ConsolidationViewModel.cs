/*
 * Lets the user move part or all of the gas in one in-stock cylinder (Source) into another
 * (Target) and records the transfer. Either side is chosen by typing a number, scanning a barcode,
 * picking from CylinderGroupList, or through the CFM page, whose pick arrives as a
 * "CylinderForGas" message. The CFMSourceSearched flag decides which side that message fills.
 * WeightChanged and WeightValueChanged keep ConsolidateMass within bounds, and UpdateLabels
 * redraws the weight deltas and the overfill and contamination flags. Save writes paired out/in
 * VesselUsage rows in one transaction, then broadcasts RefreshMessage so the subscribed handler
 * reloads both cylinders. Subscribe and Unsubscribe must be paired.
 */
using Galdevio.Mobile.GTO.Data.Models;
using Galdevio.Mobile.GTO.ViewModels;
using Xamarin.Forms;
using System.Windows.Input;
using System;
using System.Runtime.CompilerServices;
using Galdevio.Mobile.GTO.Interfaces.ViewModels;
using Galdevio.Mobile.GTO.Models.Stock;
using System.Linq;
using System.Collections.Generic;
using System.Threading.Tasks;
using Galdevio.Mobile.GTO.Data.Models.OtherTables;
using Galdevio.Mobile.GTO.Enumerations;
using Galdevio.Mobile.GTO.Helpers;
using Galdevio.Mobile.GTO.Models.Core;
using Galdevio.Mobile.GTO.Views.Stock;

namespace Galdevio.Mobile.GTO.ViewModels
{
    public partial class ConsolidationViewModel : BaseViewModel, IBaseViewModel
    {
        #region "Bool Properties"
        /// <summary>
        /// Set while Save is running so that a second tap returns at once; the finally block of
        /// Save clears it on every exit path.
        /// </summary>
        private bool _consolidationRunning;
        #endregion
        #region "Services"
        /// <summary>
        /// Gives access to Database and Sync, and is passed on to the CFM page together with the
        /// two services below.
        /// </summary>
        private Interfaces.IGTO GTO;
        private Interfaces.IExternalCommsAccess _externalCommsAccess;
        private Interfaces.ICore.IEquipmentCore _equipmentCore;
        #endregion
        #region "Models"
        private EngineerData edat;
        public EngineerData EngineerData
        {
            get { return edat; }
            set { SetProperty(ref edat, value); }
        }

        /// <summary>
        /// Cylinder groups in stock, minus those where IsCylinderReadyForPickup is true; loaded by
        /// InitModels.
        /// </summary>
        private List<CylinderGroup> cylinderGroupList;
        public List<CylinderGroup> CylinderGroupList
        {
            get { return cylinderGroupList; }
            set { SetProperty(ref cylinderGroupList, value); }
        }
        #endregion
        #region "Colour Picker for Source + Target"
        private string _sourceColor = "#000000";
        public string SourceColor
        {
            get { return _sourceColor; }
            set { SetProperty(ref _sourceColor, value); }
        }
        private string _targetColor = "#000000";
        public string TargetColor
        {
            get { return _targetColor; }
            set { SetProperty(ref _targetColor, value); }
        }
        #endregion
        #region "Constructor"

        /// <summary>
        /// SourceCurrentWeight and TargetCurrentWeight start as empty FormattedStrings because
        /// UpdateLabels edits their Spans in place. InitModels contains no await, so it runs to
        /// completion inside the constructor even though it is not awaited.
        /// </summary>
        public ConsolidationViewModel(Interfaces.IGTO gTO, Interfaces.IExternalCommsAccess externalCommsAccess, Interfaces.ICore.IEquipmentCore equipmentCore)
        {
            this.GTO = gTO;
            this._externalCommsAccess = externalCommsAccess;
            this._equipmentCore = equipmentCore;

            MaxPoint = 1;
            ConsolidateMass = 0;
            SourceCurrentWeight = new FormattedString();
            TargetCurrentWeight = new FormattedString();

            InitModels();
        }

        public async Task InitModels()
        {
            EngineerData = GTO.Database.Get<EngineerData>(x => !x.Deleted);
            // The query runs with null parameters, and the pickup filter is applied in memory
            // afterwards.
            CylinderGroupList = GTO.Database.GetList<CylinderGroup>(VesselStockCore.ListOfCFMGroups_InStock_Query, null).Where(x=> !x.IsCylinderReadyForPickup()).ToList();

            // Subscribe is called last, so RefreshMessage is built from whatever page is on top of
            // Navigation at this moment.
            Subscribe();
        }

        #endregion

        #region "Subscribe and Unsubscribe"
        /// <summary>
        /// Built once in Subscribe and reused by Unsubscribe and by Save. A top page of type X
        /// gives "RefreshX". With no Navigation, the null-conditional chain yields null and the key
        /// is just "Refresh".
        /// </summary>
        string RefreshMessage;
        public void Subscribe()
        {
            RefreshMessage = "Refresh" + Navigation?.NavigationStack?.LastOrDefault()?.GetType().Name;
            // Reloads both sides by their stored cylinder numbers, running the lookups off the UI
            // thread. IsBusy is cleared once the lookup task ends, but SetSource and SetTarget are
            // only queued on the main thread and may run after that.
            MessagingCenter.Subscribe<object>(this, RefreshMessage, async (sender) =>
            {
                IsBusy = true;
                await Task.Run(async () =>
                {
                    var sourceVesselStockCore = UpdateCylinderModelBasedOnName(SourceCylinderNumber);
                    var targetVesselStockCore = UpdateCylinderModelBasedOnName(TargetCylinderNumber);

                    //Do the UI work on the Main Thread
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        await SetSource(sourceVesselStockCore, false);
                        await SetTarget(targetVesselStockCore, false);
                    });
                });
                IsBusy = false;
            });

            // The cylinder sent with the message is passed through as item, so
            // UpdateCylinderModelBasedOnName returns it without a database query. A null item
            // gives an empty number and therefore null, which clears the chosen side.
            MessagingCenter.Subscribe<CylinderGroup>(this, "CylinderForGas", async (CylinderGroup item) =>
            {
                IsBusy = true;
                await Task.Run(async () =>
                {
                    string cylinderNumber = item?.CylinderNumber ?? string.Empty;
                    var vesselStockCore = UpdateCylinderModelBasedOnName(cylinderNumber, item);

                    //Do the UI work on the Main Thread
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        if (CFMSourceSearched)
                        {
                            await SetSource(vesselStockCore, false);
                        }
                        else
                        {
                            await SetTarget(vesselStockCore, false);
                        }
                    });
                });
                IsBusy = false;
            });
        }

        /// <summary>
        /// Uses the RefreshMessage stored by Subscribe, so it removes exactly the key that was
        /// registered.
        /// </summary>
        public void Unsubscribe()
        {
            MessagingCenter.Unsubscribe<CylinderGroup>(this, "CylinderForGas");
            MessagingCenter.Unsubscribe<object>(this, RefreshMessage);
        }
        #endregion
        #region "Cylinder Search Helpers"
        /// <summary>
        /// Resolves a cylinder number in order. A blank number returns null even when item is
        /// given. A non-null item returns item. Otherwise the first in-stock match from the
        /// database is returned, or null when the query returns null or an empty list.
        /// </summary>
        public CylinderGroup UpdateCylinderModelBasedOnName(string cylinderNumber, CylinderGroup item = null)
        {
            if (string.IsNullOrWhiteSpace(cylinderNumber))
            {
                return null;
            }
            else if (item != null)
            {
                return item;
            }

            var results = GTO.Database.GetList<CylinderGroup>(VesselStockCore.GetCFMGroup_InStock_Query(cylinderNumber));
            if (results == null)
            {
                return null;
            }

            return results.FirstOrDefault();
        }
        #endregion
        #region "Source/Target Properties Binding"
        #region "Consolidation Mass"
        /// <summary>
        /// The constructor overwrites this with 0, which also sets ConsolidateMassText to "0".
        /// </summary>
        private double _consolidationMass = 1;
        public double ConsolidateMass
        {
            get { return _consolidationMass; }
            // The text copy is rounded to four decimals; for example 2.123456 shows as "2.1235".
            set { SetProperty(ref _consolidationMass, value); ConsolidateMassText = Math.Round(value, 4).ToString(); }
        }

        private string _consolidateMassText = "0";
        public string ConsolidateMassText
        {
            get { return _consolidateMassText; }
            set { SetProperty(ref _consolidateMassText, value); }
        }
        #endregion 

        #region "Max Point + Values Changed"
        /// <summary>
        /// Upper limit applied by WeightChanged. The constructor sets it to 1 and nothing shown
        /// changes it afterwards.
        /// </summary>
        private double _maxPoint = 1;
        public double MaxPoint
        {
            get { return _maxPoint; }
            set { SetProperty(ref _maxPoint, value); }
        }
        /// <summary>
        /// These two are plain auto-properties with no change notification, so UpdateLabels raises
        /// PropertyChanged for them by hand.
        /// </summary>
        public bool ContaminationVisible { get; set; }
        public bool OverfillVisible { get; set; }
        /// <summary>
        /// Only the first matching clamp applies: 0 when there is no Source, then the lower bound
        /// 0, then MaxPoint, then the source weight. After that any value other than the full
        /// source weight is rounded to a whole number, and the result is capped again. Example:
        /// weight 2.7 and mass 2.6 round to 3, which is over 2.7, so the mass ends at 2.7.
        /// Math.Round rounds halves to even, so 2.5 becomes 2.
        /// </summary>
        public void WeightChanged()
        {
            if (Source == null)
            {
                ConsolidateMass = 0;
            }
            else if (ConsolidateMass < 0)
            {
                ConsolidateMass = 0;
            }
            else if (ConsolidateMass > MaxPoint)
            {
                ConsolidateMass = MaxPoint;
            }
            else if (ConsolidateMass > Source.CurrentWeight)
            {
                ConsolidateMass = Source.CurrentWeight;
            }

            // Skipping the rounding when the mass equals the full weight lets an exact "empty the
            // source" value such as 12.5 survive.
            if (ConsolidateMass != (Source?.CurrentWeight ?? 0))
            {
                ConsolidateMass = Math.Round(ConsolidateMass);
            }

            if (ConsolidateMass > (Source?.CurrentWeight ?? 0))
            {
                ConsolidateMass = Source?.CurrentWeight ?? 0;
            }
            UpdateLabels();

            OnPropertyChanged(nameof(ConsolidateMass));
        }

        /// <summary>
        /// Contains no await, so it runs synchronously. Each FormattedString is treated as a fixed
        /// first span plus one delta span that is replaced on every call. The source shows the
        /// negated mass and the target the mass itself. Positive deltas use TertiaryColor, zero
        /// uses black and negative uses PrimaryColor, all taken from the first merged resource
        /// dictionary. Example: a mass of 3.456 gives "   [-3.46]" on the source and "   [+3.46]"
        /// on the target.
        /// </summary>
        private async void UpdateLabels()
        {
            if (Source != null)
            {
                // Only a count of exactly 2 removes the old delta. With any other count the new
                // span is simply appended.
                if (SourceCurrentWeight.Spans.Count == 2)
                {
                    SourceCurrentWeight.Spans.Remove(SourceCurrentWeight.Spans.Last());
                }

                SourceCurrentWeight.Spans.Add(new Span { Text = $"   [{((ConsolidateMass * -1) > 0 ? "+" + Math.Round(ConsolidateMass * -1, 2).ToString() : Math.Round(ConsolidateMass * -1, 2).ToString())}]", TextColor = (ConsolidateMass * -1) > 0 ? (Color)Xamarin.Forms.Application.Current.Resources.MergedDictionaries.First()["TertiaryColor"] : (ConsolidateMass * -1) == 0 ? Color.Black : (Color)Xamarin.Forms.Application.Current.Resources.MergedDictionaries.First()["PrimaryColor"] });
            }

            if (Target != null)
            {
                if (TargetCurrentWeight.Spans.Count == 2)
                {
                    TargetCurrentWeight.Spans.Remove(TargetCurrentWeight.Spans.Last());
                }

                TargetCurrentWeight.Spans.Add(new Span { Text = $"   [{(ConsolidateMass > 0 ? "+" + Math.Round(ConsolidateMass, 2).ToString() : Math.Round(ConsolidateMass, 2).ToString())}]", TextColor = ConsolidateMass > 0 ? (Color)Xamarin.Forms.Application.Current.Resources.MergedDictionaries.First()["TertiaryColor"] : ConsolidateMass == 0 ? Color.Black : (Color)Xamarin.Forms.Application.Current.Resources.MergedDictionaries.First()["PrimaryColor"] });
            }

            // True when the mass exceeds the target's free space. For example, capacity 50 and
            // current weight 45 leave 5 free, so a mass of 6 sets the flag.
            OverfillVisible = (Source != null && Target != null) && ConsolidateMass > (Target.Capacity - Target.CurrentWeight);
            if (Source != null && Target != null)
            {
                // Contents are read only for the first VesselStock guid of each cylinder, with
                // Guid.Empty as the second argument.
                var sourceContents = Models.Stock.VesselContentsHelper.CylinderContents(Source.VesselStock_GuidList.FirstOrDefault(), Guid.Empty);
                var targetContents = Models.Stock.VesselContentsHelper.CylinderContents(Target.VesselStock_GuidList.FirstOrDefault(), Guid.Empty);
                if (targetContents.Count() > 0)
                {
                    // Flags contamination when any source content item has no equal in the target,
                    // as judged by VesselContentComparer. An empty target is never flagged.
                    ContaminationVisible = sourceContents.Except(targetContents, new Models.Stock.VesselContentsHelper.VesselContentComparer()).Count() > 0;
                }
                else
                {
                    ContaminationVisible = false;
                }
            }

            if (Source == null || Target == null)//Reset
            {
                ContaminationVisible = false;
            }

            // The spans were changed in place, so notifications are raised for every affected
            // property to make bindings re-read them.
            OnPropertyChanged(nameof(OverfillVisible));
            OnPropertyChanged(nameof(ContaminationVisible));

            OnPropertyChanged(nameof(SourceCurrentWeight));
            OnPropertyChanged(nameof(TargetCurrentWeight));
        }
        #endregion
        #endregion
        #region "Save and Value Change Button"
        private ICommand _save;
        public ICommand Save
        {
            get
            {
                return _save ?? (_save = new Command(async () =>
                {
                    // Guards against re-entry; the early returns below still reach the finally
                    // block that clears the flag.
                    if (_consolidationRunning)
                    {
                        return;
                    }
                    _consolidationRunning = true;

                    try
                    {
                        #region 1. Basic Checks
                        if (Source == null || Target == null)
                        {
                            await Application.Current.MainPage.DisplayAlert("Warning", "Source and/or Target Vessel NOT specified.", "OK");
                            return;
                        }
                        // The mass must be positive and no more than the source holds, which also
                        // means Source.CurrentWeight is positive before the division below.
                        if (ConsolidateMass <= 0 || ConsolidateMass > Source.CurrentWeight)
                        {
                            await Application.Current.MainPage.DisplayAlert("Error", "Weight value not valid.", "OK");
                            return;
                        }
                        #endregion

                        double PercentageOfConsolidation = 100;
                        try
                        {
                            // A ratio rounded to four decimals, not a percentage. For example, 3
                            // out of 12 gives 0.25.
                            PercentageOfConsolidation = (Math.Round((ConsolidateMass) / (Source.CurrentWeight), 4));
                            // When less than 0.01 would remain, the whole contents are moved. For
                            // example, weight 10 and mass 9.995 leave 0.005, so the ratio becomes
                            // 1.
                            if (Math.Round((Source.CurrentWeight - ConsolidateMass), 4) < 0.01)
                            {
                                PercentageOfConsolidation = 1;
                            }
                        }
                        catch (Exception ex)
                        {
                            await Application.Current.MainPage.DisplayAlert("Error", ex.Message, "OK");
                            return;
                        }

                        var sourceContents = Models.Stock.VesselContentsHelper.CylinderContents(Source.VesselStock_GuidList.FirstOrDefault(), Guid.Empty);

                        // The target total for all usage rows. The last loop pass uses it to
                        // absorb rounding left by the per-item amounts.
                        double VesselUsageTotal = Math.Round(sourceContents.Sum(x => x.Amount) * PercentageOfConsolidation, 4);
                        double AmountOfEachSavedSoFar = 0;

                        try
                        {
                            this.GTO.Database.BeginTransaction();

                            // With no source contents the loop writes nothing, yet the transaction
                            // still commits and the success alert is shown.
                            for (int i = 0; i < sourceContents.Count; i++)
                            {
                                var item = sourceContents[i];

                                //5. Create VesselUsages based on each contents of vessel.amount * percentage of consolidation
                                double vesselUsageAmount = Math.Round(item.Amount * PercentageOfConsolidation, 4);
                                //Remove any rounding issues - always minus the latest one if estimated
                                if (i == sourceContents.Count - 1)
                                {
                                    // The last item takes whatever is left of the total, so the
                                    // row amounts add up exactly to VesselUsageTotal. Example with
                                    // ratio 1 and two items of 0.00003: each rounds to 0, but the
                                    // total rounds to 0.0001, so the last row gets 0.0001.
                                    vesselUsageAmount = Math.Round(VesselUsageTotal - AmountOfEachSavedSoFar, 4);
                                }
                                double purity = item.Purity;
                                int productID = item.ProductKey;


                                // Each content item produces a mirrored pair of rows: Out on the
                                // source stock and In on the target stock. Both carry the same
                                // amount, purity and product and both are typed Transfill. The
                                // notes record the other side's ServerID.
                                var VesselUsageOUT = new VesselUsage
                                {
                                    LocalGuid = Guid.NewGuid(),
                                    VesselStock_Guid = Source.VesselStock_GuidList.FirstOrDefault(),
                                    CylinderNumber = Source.CylinderNumber,
                                    Purity = purity,
                                    Amount = vesselUsageAmount,
                                    InOutKey = (int)Enumerations.InOutKeys.Out,
                                    ProductKey = productID,
                                    WasteConsignmentNotes = "Consolidate TgtKey=" + Target.ServerID
                                };
                                VesselUsageOUT.VesselUsageTypeKey = (int)VesselUsageTypes.Transfill;

                                var VesselUsageIN = new VesselUsage
                                {
                                    LocalGuid = Guid.NewGuid(),
                                    VesselStock_Guid = Target.VesselStock_GuidList.FirstOrDefault(),
                                    CylinderNumber = Target.CylinderNumber,
                                    Purity = purity,
                                    Amount = vesselUsageAmount,
                                    InOutKey = (int)Enumerations.InOutKeys.In,
                                    ProductKey = productID,
                                    WasteConsignmentNotes = "Consolidate SrcKey=" + Source.ServerID
                                };
                                VesselUsageIN.VesselUsageTypeKey = (int)VesselUsageTypes.Transfill;

                                this.GTO.Database.Save(VesselUsageOUT, false);
                                this.GTO.Database.Save(VesselUsageIN, false);

                                AmountOfEachSavedSoFar += vesselUsageAmount;
                            }

                            //5. Close Current - Transaction
                            this.GTO.Database.Commit();
                            // Sent only after the commit. This instance is subscribed to the same
                            // key, so its own handler reloads both cylinders, and a background
                            // sync is then started.
                            MessagingCenter.Send<object>(new object(), RefreshMessage);
                            this.GTO.Sync.Background.Sync();
                        }
                        catch (Exception)
                        {
                            // Undoes every row written in this pass, then rethrows so the outer
                            // catch shows the error and the finally block releases the guard.
                            this.GTO.Database.Rollback();
                            throw;
                        }

                        // After the success alert, both sides are reloaded and WeightChanged
                        // re-clamps the mass against the new source weight.
                        await Application.Current.MainPage.DisplayAlert(Locale.AppResources.App_SaveButton, Locale.AppResources.Pages_FGas_JobListStatusComplete, Locale.AppResources.App_Alert_OK);
                        await SetSource(Source);
                        await SetTarget(Target);
                        WeightChanged();
                    }
                    catch (Exception e)
                    {
                        //Generic Exceptions
                        await Application.Current.MainPage.DisplayAlert("Exception", e.Message + Environment.NewLine + e.StackTrace, "OK");
                    }
                    finally
                    {
                        _consolidationRunning = false;
                    }
                }));
            }
        }

        /// <summary>
        /// Parses the entered text, leaving 0 when parsing fails (for example "abc"), and caps the
        /// value at the source weight. Unlike WeightChanged, it does not round the value and does
        /// not apply MaxPoint or the lower bound.
        /// </summary>
        private ICommand _weightValueChange;
        public ICommand WeightValueChanged
        {
            get
            {
                return _weightValueChange ?? (_weightValueChange = new Command<string>(async (text) =>
                    {
                        double result = 0;
                        double.TryParse(text, out result);
                        if (result > (Source?.CurrentWeight ?? 0))
                        {
                            result = Source?.CurrentWeight ?? 0;
                        }
                        ConsolidateMass = result;
                        UpdateLabels();
                        OnPropertyChanged(nameof(ConsolidateMass));
                    }));
            }
        }
        #endregion
        #region "Source/Target Cylinder Selection and 'X' <-> '|' with Labels"
        /// <summary>
        /// Clears the source side by passing null with true as the second argument.
        /// </summary>
        private ICommand _clearSource;
        public ICommand ClearSource
        {
            get
            {
                return _clearSource ?? (_clearSource = new Xamarin.Forms.Command(async () =>
                {
                    await SetSource(null, true);
                }));
            }
        }
        public CylinderGroup Source { get; set; }
        public string SourceLocation { get; set; }
        public string SourceCylinderNumber { get; set; }
        public FormattedString SourceCurrentWeight { get; set; }
        public string SourceMixListInline { get; set; }
        public string SourceMinPurityInline { get; set; }
        /// <summary>
        /// Returns true only when the stock has no engineer name and the location name is null or
        /// empty.
        /// </summary>
        private bool IsStoreStock(VesselStockLocationCore vesselStockLocationCore)
        {
            if (string.IsNullOrEmpty(vesselStockLocationCore.VesselStockLocation.EngineerName))
            {
                return string.IsNullOrEmpty(vesselStockLocationCore.Location?.LocationName ?? string.Empty);
            }
            else
            {
                return false;
            }
        }
        /// <summary>
        /// An empty argument falls back to the bound SourceCylinderNumber. The lookup runs on a
        /// worker thread and SetSource is queued on the main thread.
        /// </summary>
        public async Task SourceCylinderChanged(string sourceCylinderNumber = "")
        {
            IsBusy = true;
            await Task.Run(async () =>
            {
                if (string.IsNullOrEmpty(sourceCylinderNumber)) { sourceCylinderNumber = SourceCylinderNumber; }
                var cylinder = UpdateCylinderModelBasedOnName(sourceCylinderNumber);

                //Do the UI work on the Main Thread
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await SetSource(cylinder, false);
                });
            });
            IsBusy = false;
        }
        /// <summary>
        /// Starts as true and is set again by OpenCFM_Source. The CylinderForGas handler reads it
        /// to choose between SetSource and SetTarget.
        /// </summary>
        private bool CFMSourceSearched = true;
        private ICommand _openScanner_Source;
        /// <summary>
        /// Any non-empty text from the scanner is looked up as the source cylinder number; an empty
        /// result does nothing.
        /// </summary>
        public ICommand OpenScanner_Source
        {
            get
            {
                return _openScanner_Source ?? (_openScanner_Source = new Command(async () =>
                {
                    var barcode = string.Empty;
                    try
                    {
                        barcode = await Scanner.GetScannerData();
                    }
                    catch (Exception e)
                    {
                        barcode = e.Message;
                    }

                    if (!string.IsNullOrEmpty(barcode))
                    {
                        await SourceCylinderChanged(barcode);
                    }
                }));
            }
        }
        private ICommand _openCFM_Source;
        /// <summary>
        /// Sets CFMSourceSearched before opening the page, so a CylinderForGas message received
        /// afterwards fills the source side. The page is opened with the "SHOW_ALL_EXCEPT_RFP"
        /// argument.
        /// </summary>
        public ICommand OpenCFM_Source
        {
            get
            {
                return _openCFM_Source ?? (_openCFM_Source = new Command(async () =>
                {
                    CFMSourceSearched = true;
                    await Navigation.PushAsync(new CFMView2(Locale.AppResources.Pages_Stock_CFMTitle, this.GTO,
                                                                                                      this._externalCommsAccess,
                                                                                                      this._equipmentCore,
                                                                                                      null, true, false, "SHOW_ALL_EXCEPT_RFP"));
                }));
            }
        }
        private ICommand _clearTarget;
        /// <summary>
        /// Clears the target side by passing null with true as the second argument.
        /// </summary>
        public ICommand ClearTarget
        {
            get
            {
                return _clearTarget ?? (_clearTarget = new Xamarin.Forms.Command(async () =>
                {
                    await SetTarget(null, true);
                }));
            }
        }
        public CylinderGroup Target { get; set; }
        public string TargetLocation { get; set; }
        public string TargetCylinderNumber { get; set; }
        public FormattedString TargetCurrentWeight { get; set; }
        public string TargetMixListInline { get; set; }
        public string TargetMinPurityInline { get; set; }

        /// <summary>
        /// Mirrors SourceCylinderChanged for the target side, falling back to TargetCylinderNumber
        /// when the argument is empty.
        /// </summary>
        public async Task TargetCylinderChanged(string targetCylinderNumber = "")
        {
            IsBusy = true;
            await Task.Run(async () =>
            {
                if (string.IsNullOrEmpty(targetCylinderNumber)) { targetCylinderNumber = TargetCylinderNumber; }
                var cylinder = UpdateCylinderModelBasedOnName(targetCylinderNumber);

                //Do the UI work on the Main Thread
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await SetTarget(cylinder, false);
                });
            });
            IsBusy = false;
        }
        private ICommand _targetCylinderSelectCommand;

        /// <summary>
        /// Stores the picked cylinder's number before setting it, so a later refresh message can
        /// reload this side by number.
        /// </summary>
        public ICommand TargetCylinderSelectCommand
        {
            get
            {
                return _targetCylinderSelectCommand ?? (_targetCylinderSelectCommand = new Command<CylinderGroup>(async (CylinderGroup targetSelectedCylinder) =>
                {
                    TargetCylinderNumber = targetSelectedCylinder.CylinderNumber;
                    await SetTarget(targetSelectedCylinder, false);

                }));
            }
        }

        private ICommand _sourceCylinderSelectCommand;

        /// <summary>
        /// Mirrors TargetCylinderSelectCommand for the source side, storing SourceCylinderNumber so
        /// the refresh handler can reload it.
        /// </summary>
        public ICommand SourceCylinderSelectCommand
        {
            get
            {
                return _sourceCylinderSelectCommand ?? (_sourceCylinderSelectCommand = new Command<CylinderGroup>(async (CylinderGroup sourceSelectedCylinder) =>
                {
                    SourceCylinderNumber = sourceSelectedCylinder.CylinderNumber;
                    await SetSource(sourceSelectedCylinder, false);

                }));
            }
        }

        private ICommand _openScanner_Target;
        /// <summary>
        /// Any non-empty text from the scanner is looked up as the target cylinder number; an empty
        /// result does nothing.
        /// </summary>
        public ICommand OpenScanner_Target
        {
            get
            {
                return _openScanner_Target ?? (_openScanner_Target = new Command(async () =>
                {
                    var barcode = string.Empty;
                    try
                    {
                        barcode = await Scanner.GetScannerData();
                    }
                    catch (Exception e)
                    {
                        barcode = e.Message;
                    }

                    if (!string.IsNullOrEmpty(barcode))
                    {
                        await TargetCylinderChanged(barcode);
                    }
                }));
            }
        }
        #endregion
    }
}
