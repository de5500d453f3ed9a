/*
 * Loads cylinder groups from the local database, narrows them according to how the screen was
 * opened (snapshot lookup, gas usage, a job, or a job movement action), sorts and groups them by
 * location, and exposes the result as StockList for a grouped list with collapsible headers and
 * text search. Tapping a cylinder loads its VesselStockCore, then either hands it back through the
 * "CylinderForGas" message or shows an action sheet built by GiveOptions and carries out the
 * chosen action by opening another page or saving VesselStockLocation, JobLinkVessel and
 * PayloadData rows. Saves are followed by a refresh message, whose name Subscribe builds from the
 * top page of the navigation stack, and a background sync request. InitModels loads Permissions,
 * builds the list and subscribes, so it has to run before the commands that read Permissions.
 * CylinderGroupList, the grouped lists and currentSearchTerm are shared by the rebuild, search and
 * header-tap paths.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;
using Galdevio.Mobile.GTO.Data.Models;
using Galdevio.Mobile.GTO.Data.Models.OtherTables;
using Galdevio.Mobile.GTO.Helpers;
using Galdevio.Mobile.GTO.Interfaces;
using Galdevio.Mobile.GTO.Interfaces.ViewModels;
using Galdevio.Mobile.GTO.Models.Core;
using Galdevio.Mobile.GTO.Models.Stock;
using Galdevio.Mobile.GTO.Views.Customer;
using Galdevio.Mobile.GTO.Views.PopUps;
using Galdevio.Mobile.GTO.Views.Stock;
using Galdevio.Mobile.Locale;
using Galdevio.Mobile.GTO.Views;
using static Galdevio.Mobile.GTO.Models.Core.ExternalCommsAccess;
using Galdevio.Mobile.GTO.Pages.Web;
using Galdevio.Mobile.GTO.Interfaces.ICore;

namespace Galdevio.Mobile.GTO.ViewModels
{
    /// <summary>
    /// Mode flags and injected services are fixed in the constructor; everything else is rebuilt
    /// from the database on each refresh.
    /// </summary>
    public class CFMViewModel2 : BaseViewModel, IBaseViewModel
    {
        #region Model

        /// <summary>
        /// The job the list was opened for, or null for the standalone stock screen; Filter,
        /// GiveOptions and the saved location types all branch on it.
        /// </summary>
        public JobCore JobCore
        {
            get => jobcore;
            set => SetProperty(ref jobcore, value);
        }
        private JobCore jobcore;

        /// <summary>
        /// When true, tapping a cylinder sends it back through the "CylinderForGas" message and
        /// pops the page instead of offering actions.
        /// </summary>
        public bool IsForGasUsage
        {
            get => isforgas;
            set => SetProperty(ref isforgas, value);
        }
        private bool isforgas;

        /// <summary>
        /// Compared by value against localized action-sheet texts and the literal
        /// "SHOW_ALL_EXCEPT_RFP"; an empty string means no movement action was chosen.
        /// </summary>
        public string _JobMovementAction
        {
            get => jobmovement;
            set => SetProperty(ref jobmovement, value);
        }
        private string jobmovement = string.Empty;

        /// <summary>
        /// Its ServerID is the ownership test used throughout: a cylinder counts as "own" when its
        /// EngineerKey equals it.
        /// </summary>
        public EngineerData EngineerData
        {
            get => edat;
            set => SetProperty(ref edat, value);
        }
        private EngineerData edat;

        /// <summary>
        /// Assigned only in InitModels, so ItemClicked, GiveOptions, AddItem and RemoveItem depend
        /// on InitModels having run.
        /// </summary>
        public EngineerPermission Permissions
        {
            get => eperm;
            set => SetProperty(ref eperm, value);
        }
        private EngineerPermission eperm;

        /// <summary>
        /// Bound visibility of the add command; the constructor sets it and can later turn it on
        /// for a pickup.
        /// </summary>
        public bool AddVisible
        {
            get => addvisible;
            set => SetProperty(ref addvisible, value);
        }
        private bool addvisible;

        public bool RemoveVisible
        {
            get => removevisible;
            set => SetProperty(ref removevisible, value);
        }
        private bool removevisible;
        /// <summary>
        /// Built once in Subscribe; the same string is used to send refreshes after saves and to
        /// unsubscribe.
        /// </summary>
        private string RefreshMessage;

        private IGTO GTO;
        private IExternalCommsAccess _externalCommsAccess;
        private IEquipmentCore _equipmentCore;
        /// <summary>
        /// Snapshot lookup mode; in Filter it is checked before the job and gas conditions, so it
        /// wins when several are set.
        /// </summary>
        private bool _cylLookUpForSnapShot;

        /// <summary>
        /// Each command is created on first read and cached in these fields, so bindings always get
        /// the same instance.
        /// </summary>
        private ICommand _itemClicked;
        private ICommand _groupHeaderTapped;
        private ICommand _searchCommand;
        private ICommand _addItem;
        private ICommand _removeItem;
        private ICommand _helpTapped;


        /// <summary>
        /// Replaced as a whole rather than edited in place, so the setter raises the change
        /// notification each time the list is rebuilt.
        /// </summary>
        public ObservableCollection<Grouping<string, CylinderGroup>> StockList
        {
            get => _stockList;
            set
            {
                SetProperty(ref _stockList, value);
            }
        }

        /// <summary>
        /// Filtered but unsearched rows from the last RebindStock; Search matches against this list
        /// and does not query the database again.
        /// </summary>
        private List<CylinderGroup> CylinderGroupList { get; set; }
        /// <summary>
        /// Grouped form of CylinderGroupList, shown again when the search text is cleared.
        /// </summary>
        private List<Grouping<string, CylinderGroup>> _unfiltstockList = new List<Grouping<string, CylinderGroup>>();
        private List<Grouping<string, CylinderGroup>> _filtstockList = new List<Grouping<string, CylinderGroup>>();
        private ObservableCollection<Grouping<string, CylinderGroup>> _stockList = new ObservableCollection<Grouping<string, CylinderGroup>>();
        /// <summary>
        /// Non-empty while a search is active; ResetStockList reads it to decide whether collapse
        /// handling applies.
        /// </summary>
        private string currentSearchTerm = string.Empty;

        /// <summary>
        /// Example: job null and gas false makes both buttons visible; with a job, both start
        /// hidden and only Add may be turned back on below.
        /// </summary>
        public CFMViewModel2(JobCore job, bool gas, bool cylLookUpForSnapShot, string jobMovementAction, IGTO gTO, IExternalCommsAccess externalCommsAccess, IEquipmentCore equipmentCore)
        {
            GTO = gTO;
            _externalCommsAccess = externalCommsAccess;
            JobCore = job;
            IsForGasUsage = gas;
            _JobMovementAction = jobMovementAction;
            _equipmentCore = equipmentCore;
            _cylLookUpForSnapShot = cylLookUpForSnapShot;
            AddVisible = RemoveVisible = job == null && !IsForGasUsage;

            // Takes the non-deleted EngineerData row; later ownership checks and saved records use
            // its ServerID and FullName.
            EngineerData = GTO.Database.Get<EngineerData>(x => x.Deleted == false);

            if (job != null)
            {
                // Null or whitespace is turned into an empty string so it can be compared with the
                // localized pickup text.
                string action = string.IsNullOrWhiteSpace(jobMovementAction) ? string.Empty : jobMovementAction;

                //if we're here we've just done a pickup (from the dialog box) or Job Movement on the CFM page
                if (action == AppResources.App_ActionSheet_Pickup && EngineerData.GaldeVioCustomerKey != 27)
                {
                    // Only Add is shown for a pickup; Remove stays hidden.
                    AddVisible = true;
                }

            }

        }

        /// <summary>
        /// Order matters: Permissions must be loaded before the list and commands use it, and
        /// Subscribe runs last. Nothing in the body is awaited, so it finishes synchronously.
        /// </summary>
        public async Task InitModels()
        {
            IsBusy = true;

            Permissions = GTO.Database.Get<EngineerPermission>(x => x.Deleted == false);

            RebindStock();

            Subscribe();

            IsBusy = false;
        }

        private void Subscribe()
        {
            // Example: if the top page is a CFMView2 the name is "RefreshCFMView2"; if Navigation
            // is null the name is just "Refresh".
            RefreshMessage = "Refresh" + Navigation?.NavigationStack.LastOrDefault()?.GetType()?.Name;

            // Senders may not be on the UI thread, so the handler moves the rebuild onto the main
            // thread before touching bound properties.
            MessagingCenter.Subscribe<object>(this, RefreshMessage, (item) =>
            {
                

                Device.BeginInvokeOnMainThread(() =>
                {
                    IsBusy = true;

                    RebindStock();

                    IsBusy = false;
                });
            });
        }

        /// <summary>
        /// Has to use the same RefreshMessage string that Subscribe registered, or the subscription
        /// stays.
        /// </summary>
        public void Unsubscribe()
        {
            MessagingCenter.Unsubscribe<object>(this, RefreshMessage);
        }

        /// <summary>
        /// Declared async void, so callers cannot await it and StockList may be assigned after they
        /// have returned.
        /// </summary>
        private async void ResetStockList(List<Grouping<string, CylinderGroup>> stockList)
        {
            // With no search active, Utility applies the current ListGroupCollapseMode to the
            // groups; during a search the groups are shown as given, without that processing.
            if (string.IsNullOrWhiteSpace(currentSearchTerm))
            {
                StockList = await Utility.CollapseUnCollapseHeader(stockList.ToList(), ListGroupCollapseMode);
            }
            else
            {
                StockList = new ObservableCollection<Grouping<string, CylinderGroup>>(stockList);
            }
        }

        /// <summary>
        /// Mode priority: snapshot lookup first, then job or gas usage narrowed by the movement
        /// action; with neither, every row is returned.
        /// </summary>
        private List<CylinderGroup> Filter(IEnumerable<CylinderGroup> data)
        {
            if (_cylLookUpForSnapShot)
            {
                // Snapshot lookup keeps only rows whose location equals the stock title
                // (case-insensitive), that are not ready for pickup and not disposable.
                data = data.Where(d =>
                    d.Location.Equals(AppResources.Pages_Stock_StockTitle, StringComparison.OrdinalIgnoreCase) &&
                    !d.IsCylinderReadyForPickup() &&
                    !d.IsDisposable);
            }
            else if (JobCore != null || IsForGasUsage)
            {
                // No movement action and Sell apply the same rule: only cylinders held by this
                // engineer.
                if (string.IsNullOrWhiteSpace(_JobMovementAction))
                {
                    //undone CFM
                    data = data.Where(d => d.IsEngineer && d.EngineerKey == EngineerData.ServerID);
                }
                else if (_JobMovementAction == AppResources.App_ActionSheet_Sell)
                {
                    //show only engineers cylinders
                    data = data.Where(d => d.IsEngineer && d.EngineerKey == EngineerData.ServerID);
                }
                else if (_JobMovementAction == AppResources.App_ActionSheet_SiteTransfer)
                {
                    //remove disposables and show only engineers cylinders
                    data = data.Where(d => d.IsEngineer && d.IsDisposable == false && d.EngineerKey == EngineerData.ServerID);
                }
                else if (_JobMovementAction == AppResources.App_ActionSheet_Pickup)
                {
                    //show cylinders at the job's location that are not yet linked to the job
                    data = data.Where(d =>
                        d.Location.Equals(JobCore.Location.Customer.Customer.CustomerName + " - " + JobCore.Location.Location.LocationName, StringComparison.OrdinalIgnoreCase)
                        &&
                        !JobCore.JobLinkVessels.Select(v => v.VesselStockLocation_Guid).Any(jlv => d.LatestVesselStockLocation_GuidList.Any(g => g.Equals(jlv))));
                }
                else if (_JobMovementAction == "SHOW_ALL_EXCEPT_RFP")
                {
                    //show all but those which are ready for pickup
                    data = data.Where(x => !x.IsCylinderReadyForPickup());
                }
            }
            // Materialized so later sorting, grouping and searching do not enumerate the query
            // again.
            return data.ToList();
        }

        /// <summary>
        /// Sort keys in order: this engineer's rows first (true sorts first when descending), then
        /// engineer-held rows, then non-stock-title locations before the stock title (false sorts
        /// first when ascending), then location. GroupBy keeps groups in the order their keys first
        /// appear, so group order follows this sort, and each group is given its item count.
        /// </summary>
        private List<Grouping<string, CylinderGroup>> Group(IEnumerable<CylinderGroup> data)
        {
            return data
                //NOTE: must keep in-line with VesselStockCore - ListOfCFMGroups_InStock_Query!
                .OrderByDescending(x => x.EngineerKey == EngineerData.ServerID)
                .ThenByDescending(x => x.IsEngineer)
                .ThenBy(x => x.Location.Equals(AppResources.Pages_Stock_StockTitle, StringComparison.OrdinalIgnoreCase))
                .ThenBy(x => x.Location)
                .ThenBy(x => x.CurrentVesselStockLocationTypeKey != (int)CylinderLocation.VesselStockLocationTypeKey.ReadyForPickup)
                .ThenBy(x => x.Location.ToUpperInvariant())
                .GroupBy(x => x.Location).Select(x => new Grouping<string, CylinderGroup>(x.Key, x, x.Count())).ToList();
        }

        public CylinderGroup SelectedItem
        {
            get => selectedItem;
            set => SetProperty(ref selectedItem, value);
        }

        private CylinderGroup selectedItem;

        /// <summary>
        /// Early returns come before IsBusy is set and skip ResetListSelectionMode; every other
        /// path reaches the reset at the end.
        /// </summary>
        public ICommand ItemClicked => _itemClicked ?? (_itemClicked = new Command<CylinderGroup>(async (CylinderGroup item) =>
        {
            if (ListSelectionBlocked)
            {
                return;
            }

            if (item == null)
            {
                return;
            }

            IsBusy = true;

            // Only the first VesselStock guid of the group is loaded, and CoreCylinders is
            // replaced with that single core, which the later [0] and FirstOrDefault accesses rely
            // on.
            var tempcore = await VesselStockCore.InitAsync(item.VesselStock_GuidList.FirstOrDefault(), GTO, _equipmentCore);
            item.CoreCylinders = new List<VesselStockCore>() { tempcore };

            // In gas or snapshot mode the tapped item is the result: listeners of "CylinderForGas"
            // receive it, and the page closes.
            if (IsForGasUsage || _cylLookUpForSnapShot)
            {
                MessagingCenter.Send<CylinderGroup>(item, "CylinderForGas");
                await Navigation.PopAsync();
            }
            else
            {
            // A null result or Cancel runs none of the branches below and falls through to the
            // selection reset.
            string resultAction = await GiveOptions(item, JobCore);

            if (resultAction != null && resultAction != AppResources.App_ActionSheet_Cancel)
            {
                // The texts are built the same way as in GiveOptions; the two have to stay
                // identical or the string comparisons never match.
                string editWeightText = $"{AppResources.App_ToolbarItem_Edit} {AppResources.Pages_ProductInfo_ProductInfoWeightLabel}";


                if(resultAction == editWeightText)
                {
                    var editPage = new EditStockWeightView(editWeightText, item.CoreCylinders[0], GTO, _equipmentCore);
                    
                    await Navigation.PushAsync(editPage);

                }
                else if (resultAction == $"{AppResources.App_ToolbarItem_Edit} {AppResources.Pages_FGas_GasUsageCylinderNumberLabel}")
                {
                    // A cylinder held by another engineer cannot have its number edited; the
                    // site-transfer warning is shown instead.
                    if (item.IsEngineer && item.EngineerKey != EngineerData.ServerID)
                    {
                        await Application.Current.MainPage.DisplayAlert(AppResources.Pages_Stock_CFMSiteTransfer_SiteTransferWarningTitle, AppResources.Pages_Stock_CFMSiteTransfer_SiteTransferWarningText, AppResources.App_Alert_OK);
                    }
                    else
                    {
                        var editPage = new AdjustStockItem(item.CoreCylinders[0], GTO, _equipmentCore);

                        await Navigation.PushAsync(editPage);
                    }
                }
                else if (resultAction == AppResources.App_ActionSheet_Ready_For_Pickup)
                {
                    // Marking a cylinder ready for pickup happens on SnapshotView, which gets the
                    // whole group.
                    await Navigation.PushAsync(new SnapshotView(item, GTO, _externalCommsAccess, _equipmentCore));
                }
                else if (Permissions.AllowLocationEdit)
                {
                    // Both return options begin with the Return text; the suffix after it decides
                    // stock or wholesaler. Every action from here on needs AllowLocationEdit,
                    // otherwise the alert at the end is shown.
                    if (resultAction.StartsWith(AppResources.App_ActionSheet_Return))
                    {
                        if (item.EngineerKey != EngineerData.ServerID)
                        {
                            await Application.Current.MainPage.DisplayAlert(AppResources.Pages_Stock_CFMSiteTransfer_SiteTransferWarningTitle, AppResources.Pages_Stock_CFMSiteTransfer_SiteTransferWarningText, AppResources.App_Alert_OK);
                        }
                        else
                        {
                            //return to wholesaler
                            bool returnToWholesaler = resultAction.EndsWith(AppResources.Pages_Stock_StockWholesalerLabel);

                            // Stays null unless some distributor blocks the return; null is what
                            // lets the return go ahead below.
                            List<Tuple<LinkedDistributor, CylinderGroup>> DisallowedItems = null;
                            if (returnToWholesaler)
                            {
                                //check cylinders can be returned
                                var distributors = GTO.Database.GetList<LinkedDistributor>(x => x.Deleted == false).Distinct().Where(x => x.ServerID != 1).ToList();

                                // A distributor blocks the return when its linked wholesaler key
                                // equals the wholesaler key of any loaded core; example:
                                // wholesaler 7 on the cylinder and a distributor linked to 7 adds
                                // one entry.
                                distributors.ForEach(d =>
                                {
                                    if (item.CoreCylinders.Any(c => d.LinkedWholesalerKey == c.VesselStock.WholesalerKey))
                                    {
                                        DisallowedItems = DisallowedItems ?? new List<Tuple<LinkedDistributor, CylinderGroup>>();
                                        DisallowedItems.Add(Tuple.Create(d, item));
                                    }
                                });

                                if (DisallowedItems != null)
                                {
                                    StringBuilder linkedMsg = new StringBuilder();
                                    // One warning line per blocking distributor, all shown in a
                                    // single alert.
                                    DisallowedItems.ForEach(x => linkedMsg.AppendLine(string.Format(AppResources.DistributorStockWarning_Return, x.Item1.LinkedDistributorName)));
                                    await Application.Current.MainPage.DisplayAlert(AppResources.App_Error, linkedMsg.ToString(), AppResources.App_Alert_OK);
                                }
                            }

                            if (DisallowedItems == null)
                            {
                                // Disposables go through SellStockView with a placeholder location
                                // and customer both named with the Return text; other cylinders
                                // get a reference popup.
                                if (item.IsDisposable)
                                {
                                    await Navigation.PushAsync(new SellStockView(AppResources.App_ActionSheet_Return, item, new Location() { LocationName = AppResources.App_ActionSheet_Return }, new EndCustomer() { CustomerName = AppResources.App_ActionSheet_Return }, GTO, returning: true, toWholesaler: returnToWholesaler));
                                }
                                else
                                {
                                    string referenceForReturn = string.Empty;

                                    // Popup text example: "Stock:" then a new line and the
                                    // cylinder number.
                                    StringBuilder addText = new StringBuilder((returnToWholesaler ? AppResources.Pages_Stock_StockWholesalerLabel : AppResources.Pages_Stock_StockTitle) + ":");
                                    addText.Append(Environment.NewLine + item.CylinderNumber + (item.IsDisposable ? " [" + item.QuantityString + "]" : string.Empty));

                                    var refPagePopup = new EnterReferenceView(AppResources.App_ActionSheet_Return, addText.ToString());

                                    // Copies the reference typed into the popup when it closes; a
                                    // null reference becomes an empty string.
                                    refPagePopup.Disappearing += (o, i) =>
                                    {
                                        referenceForReturn = (refPagePopup.BindingContext as EnterReferenceViewModel).Reference ?? string.Empty;
                                    };

                                    if (await refPagePopup.Show())
                                    {
                                        // Returned for the wholesaler, Reassign for the stock
                                        // return; the record points at the first loaded core's
                                        // VesselStock.
                                        VesselStockLocation returnModel = new VesselStockLocation()
                                        {
                                            LocalGuid = Guid.NewGuid(),
                                            VesselStock_Guid = item.CoreCylinders.FirstOrDefault().VesselStock.LocalGuid,
                                            VesselStockLocationTypeKey = returnToWholesaler ? (int)CylinderLocation.VesselStockLocationTypeKey.Returned : (int)CylinderLocation.VesselStockLocationTypeKey.Reassign,
                                            Reference = referenceForReturn
                                        };
                                        GTO.Database.Save(returnModel);
                                    }
                                }
                            }

                            // Sent after every completed return attempt, saved or not, so the list
                            // rebuilds; a sync is then requested when auto sync is on.
                            MessagingCenter.Send(new object(), RefreshMessage);
                            GTO.Sync.Background.InvokeSyncIfAutoSyncEnabled();

                        }

                    }
                    else if (resultAction == AppResources.App_ActionSheet_Pickup)
                    {
                        // A disposable pickup goes through SellStockView, passing the job's guid
                        // or an empty Guid when there is no job.
                        if (item.IsDisposable)
                        {
                            Location loc = new Location();
                            loc.LocationName = AppResources.App_ActionSheet_Return;

                            await Navigation.PushAsync(new SellStockView(AppResources.App_ActionSheet_Pickup, item, loc, new EndCustomer() { CustomerName = AppResources.App_ActionSheet_Return }, GTO, JobCore?.Job != null ? JobCore.Job.LocalGuid : default(Guid), false, false, true));
                        }
                        else
                        {
                            //dialog for reference
                            string pickupReference = string.Empty;
                            StringBuilder addText = new StringBuilder(AppResources.App_ActionSheet_Pickup + ":");
                            addText.Append(Environment.NewLine + item.CylinderNumber + (item.IsDisposable ? " [" + item.QuantityString + "]" : string.Empty));

                            var refPagePopup = new EnterReferenceView(AppResources.App_ActionSheet_Pickup, addText.ToString());

                            refPagePopup.Disappearing += (o, i) =>
                            {
                                pickupReference = (refPagePopup.BindingContext as EnterReferenceViewModel).Reference ?? string.Empty;
                            };

                            if (await refPagePopup.Show())
                            {
                                // Read before the new location row is saved: whether the cylinder
                                // currently sits at a Location, which decides below whether an
                                // external payload is built.
                                bool isLoc = item.CoreCylinders.FirstOrDefault().GetCurrentLocation().Location != null;

                                // With no job this is an engineer transfer, with a job a pickup on
                                // site; either way this engineer becomes the holder.
                                VesselStockLocation stockLocation = new Data.Models.VesselStockLocation()
                                {
                                    LocalGuid = Guid.NewGuid(),
                                    VesselStock_Guid = item.CoreCylinders.FirstOrDefault().VesselStock.LocalGuid,
                                    VesselStockLocationTypeKey = JobCore == null ? (int)CylinderLocation.VesselStockLocationTypeKey.EngineerTransfer : (int)CylinderLocation.VesselStockLocationTypeKey.PickupOnsite,
                                    Reference = pickupReference,
                                    EngineerName = EngineerData.FullName,
                                    EngineerKey = EngineerData.ServerID
                                };

                                GTO.Database.Save(stockLocation);

                                if (JobCore != null)
                                {
                                    // Links the new location row to the job, which is what the
                                    // Pickup filter later uses to hide this cylinder.
                                    JobLinkVessel jlv = new JobLinkVessel()
                                    {
                                        LocalGuid = Guid.NewGuid(),
                                        VesselStockLocation_Guid = stockLocation.LocalGuid,
                                        ClientRefrigerantJob_Guid = JobCore.Job.LocalGuid
                                    };

                                    GTO.Database.Save(jlv);

                                    // Takes the first CFMView2 found in the navigation stack out
                                    // of the stack.
                                    var jobView = Navigation.NavigationStack.FirstOrDefault(p => p is CFMView2);
                                    if (jobView != null)
                                    {
                                        Navigation.RemovePage(jobView);
                                    }
                                }
                                else if (JobCore == null && isLoc)
                                {
                                    // Only for a pickup without a job from a location, and only
                                    // when external comms has auth and enough data for a cylinder
                                    // pickup; the payload is saved tied to the new location row.
                                    IExternalCommsAccess externalsrc = await _externalCommsAccess.InitAsync(GTO);
                                    if (externalsrc.Auth != null && externalsrc.IsCommsDataSufficient(ModelTypeNames.Custom, CustomActionTypes.CylinderPickup))
                                    {
                                        var model = externalsrc.Models.Where(m => m.ModelTypeKey == 5 && m.ActionType == (int)CustomActionTypes.CylinderPickup).FirstOrDefault();
                                        string payload = await model.Payload.CylinderPayload(item.CoreCylinders.FirstOrDefault(), externalsrc.Auth, GTO);
                                        PayloadData pdata = new PayloadData() { LocalGuid = Guid.NewGuid(), VesselStockLocation_Guid = stockLocation.LocalGuid, ExternalCommsModelKey = model.ServerID, Payload = payload };
                                        GTO.Database.Save(pdata);
                                    }
                                }

                                // Rebuilds the list and requests a sync once the pickup is saved.
                                MessagingCenter.Send(new object(), RefreshMessage);
                                GTO.Sync.Background.InvokeSyncIfAutoSyncEnabled();
                            }
                        }
                    }
                    else if (resultAction == AppResources.App_ActionSheet_Sell)
                    {
                        // With no job the customer must be chosen first, and only for this
                        // engineer's own cylinder; with a job the sale opens for the job's
                        // location and customer.
                        if (JobCore == null)
                        {
                            if (item.EngineerKey == EngineerData.ServerID)
                            {
                                await Navigation.PushAsync(new CustomerListView(AppResources.Pages_Customer_Customer_CustomerListTitle, GTO, _externalCommsAccess, _equipmentCore, false, item, true));
                            }
                            else
                            {
                                await Application.Current.MainPage.DisplayAlert(AppResources.Pages_Stock_CFMSiteTransfer_SiteTransferWarningTitle, AppResources.Pages_Stock_CFMSiteTransfer_SiteTransferWarningText, AppResources.App_Alert_OK);
                            }
                        }
                        else
                        {
                            await Navigation.PushAsync(new SellStockView(AppResources.App_ActionSheet_Sell, item, JobCore.Location.Location, JobCore.Location.Customer.Customer, GTO, JobCore.Job.LocalGuid));
                        }
                    }
                    else if (resultAction == AppResources.App_ActionSheet_SiteTransfer)
                    {
                        // The same ownership rule as Sell applies when no job is linked; the final
                        // flag passed to CustomerListView is false here and true for Sell.
                        if (JobCore == null) //if no job is linked, first select the customer
                        {
                            if (item.EngineerKey == EngineerData.ServerID)
                            {
                                await Navigation.PushAsync(new CustomerListView(AppResources.Pages_Customer_Customer_CustomerListTitle, GTO, _externalCommsAccess, _equipmentCore, false, item, false));
                            }
                            else
                            {
                                await Application.Current.MainPage.DisplayAlert(AppResources.Pages_Stock_CFMSiteTransfer_SiteTransferWarningTitle, AppResources.Pages_Stock_CFMSiteTransfer_SiteTransferWarningText, AppResources.App_Alert_OK);
                            }
                        }
                        else
                        {
                            // With a job, the transfer to the job's site needs confirmation and is
                            // saved at once.
                            if (await Application.Current.MainPage.DisplayAlert(AppResources.Pages_Customer_LocationListSiteTransferTitle, string.Format(AppResources.Pages_Customer_LocationListSiteTransferText, item.CylinderNumber, JobCore.Location.Customer.Customer.CustomerName, JobCore.Location.Location.LocationName), AppResources.App_Alert_OK, AppResources.App_Alert_Cancel))
                            {
                                // The location row and its job link are saved together; PopAsync
                                // then leaves this page without sending a refresh.
                                VesselStockLocation stockLocation = new VesselStockLocation()
                                {
                                    LocalGuid = Guid.NewGuid(),
                                    VesselStock_Guid = item.CoreCylinders.FirstOrDefault().VesselStock.LocalGuid,
                                    Location_Guid = JobCore.Location.Location.LocalGuid,
                                    VesselStockLocationTypeKey = (int)CylinderLocation.VesselStockLocationTypeKey.SiteTransfer
                                };
                                GTO.Database.Save(stockLocation);
                                JobLinkVessel jlv = new JobLinkVessel
                                {
                                    LocalGuid = Guid.NewGuid(),
                                    VesselStockLocation_Guid = stockLocation.LocalGuid,
                                    ClientRefrigerantJob_Guid = JobCore.Job.LocalGuid
                                };
                                GTO.Database.Save(jlv);

                                await Navigation.PopAsync();
                            }
                        }
                    }
                }
                else
                {
                    // Shown when the chosen action needs AllowLocationEdit and the engineer lacks
                    // it.
                    await Application.Current.MainPage.DisplayAlert(AppResources.Pages_Stock_CFMSiteTransfer_EditLocationPermissionTitle, AppResources.Pages_Stock_CFMSiteTransfer_EditLocationPermissionTitle, AppResources.App_Alert_OK);
                }
            }
            }
            // Runs after gas-mode pops and after every action branch, including cancelled sheets.
            ResetListSelectionMode();
            IsBusy = false;
        }));

        /// <summary>
        /// Builds the actions allowed for one cylinder and shows them as an action sheet. Example:
        /// an engineer-held, non-disposable cylinder with no job, no movement action and no
        /// permissions gives Sell (when the EngineerData key check passes), Site Transfer and Edit
        /// cylinder number. With no options it returns Cancel without showing a sheet.
        /// </summary>
        private async Task<string> GiveOptions(CylinderGroup stockItem, JobCore job)
        {
            List<string> stockOptions = new List<string> { };

            if (stockItem.IsEngineer) //CFM
            {
                if (job == null)
                {
                    // Editing the weight is offered only when the cylinder's current location
                    // record names this engineer.
                    if (Permissions.CFMOnly)
                    {
                        string editWeightText = $"{AppResources.App_ToolbarItem_Edit} {AppResources.Pages_ProductInfo_ProductInfoWeightLabel}";
                        if (stockItem.CoreCylinders[0].GetCurrentLocation().VesselStockLocation.EngineerKey == EngineerData.ServerID)
                        {
                            stockOptions.Add(editWeightText);
                        }
                    }

                    if (Permissions.UseGlobalStockLocation)
                    {
                        stockOptions.Add($"{AppResources.App_ActionSheet_Return} - {AppResources.Pages_Stock_StockTitle}");
                    }

                    if (Permissions.ShowTrackCylinder)
                    {
                        stockOptions.Add($"{AppResources.App_ActionSheet_Return} - {AppResources.Pages_Stock_StockWholesalerLabel}");
                    }

                }

                // With a movement action only that action is offered; any other movement action
                // adds nothing here.
                if (string.IsNullOrWhiteSpace(_JobMovementAction))
                {
                    if (EngineerData.GaldeVioCustomerKey != 27)
                    {
                        stockOptions.Add(AppResources.App_ActionSheet_Sell);
                    }

                    if (stockItem.IsDisposable == false)
                    {
                        stockOptions.Add(AppResources.App_ActionSheet_SiteTransfer);
                    }
                }
                //only have what's allowed for job movement
                else if (_JobMovementAction == AppResources.App_ActionSheet_Sell)
                {
                    stockOptions.Add(AppResources.App_ActionSheet_Sell);
                }
                else if (_JobMovementAction == AppResources.App_ActionSheet_SiteTransfer)
                {
                    stockOptions.Add(AppResources.App_ActionSheet_SiteTransfer);
                }
            }
            else if (GTO.IsForRapidRecovery(EngineerData.GaldeVioCustomerKey))//RR only
            {
                if (!stockItem.IsCylinderReadyForPickup())
                {
                    stockOptions.Add(AppResources.App_ActionSheet_Pickup);

                    if (!stockItem.IsDisposable && stockItem.CurrentVesselStockLocationTypeKey != (int)CylinderLocation.VesselStockLocationTypeKey.SiteTransfer)
                    {
                        stockOptions.Add(AppResources.App_ActionSheet_Ready_For_Pickup);
                    }
                }
            }
            else //wholesaler
            {
                // Any other non-engineer cylinder can only be picked up.
                stockOptions.Add(AppResources.App_ActionSheet_Pickup);
            }

            // Editing the cylinder number is added in every branch unless the cylinder is ready
            // for pickup.
            if (!stockItem.IsCylinderReadyForPickup())
            {
                stockOptions.Add(string.Format("{0} {1}", AppResources.App_ToolbarItem_Edit, AppResources.Pages_FGas_GasUsageCylinderNumberLabel));
            }


            if (stockOptions.Count > 0)
            {
                // The sheet is titled with the cylinder number; the chosen text is returned as
                // displayed, which is what ItemClicked compares against.
                string resultAction = await Application.Current.MainPage.DisplayActionSheet(stockItem.CylinderNumber, AppResources.App_ActionSheet_Cancel, null, stockOptions.ToArray());
                return resultAction;
            }

            return AppResources.App_ActionSheet_Cancel;
        }

        /// <summary>
        /// Queries the database again instead of using CylinderGroupList, applies the active
        /// search, then Filter and Group, and lets Utility toggle the tapped header against the
        /// current StockList.
        /// </summary>
        public ICommand GroupHeaderTapped => _groupHeaderTapped ?? (_groupHeaderTapped = new Command<Grouping<string, CylinderGroup>>(async (Grouping<string, CylinderGroup> comandObj) =>
        {
            IsBusy = true;
            var data = GTO.Database.GetList<CylinderGroup>(VesselStockCore.ListOfCFMGroups_InStock_Query);
            if (!string.IsNullOrWhiteSpace(currentSearchTerm))
            {
                // Matches case-insensitively on cylinder number, product or location; the plain |
                // evaluates all three tests for every row.
                var dataFiltered = data.Where(n =>
                                            n.CylinderNumber.Contains(currentSearchTerm, StringComparison.OrdinalIgnoreCase) |
                                            n.Product.Contains(currentSearchTerm, StringComparison.OrdinalIgnoreCase) |
                                            n.Location.Contains(currentSearchTerm, StringComparison.OrdinalIgnoreCase)).ToList();
                StockList = await Utility.CollapseUnCollapseHeader(new List<Grouping<string, CylinderGroup>>(Group(Filter(dataFiltered))).ToList(), ListGroupCollapseMode, comandObj, StockList);
            }
            else
                StockList = await Utility.CollapseUnCollapseHeader(new List<Grouping<string, CylinderGroup>>(Group(Filter(data))).ToList(), ListGroupCollapseMode, comandObj, StockList);
            IsBusy = false;
        }));

        /// <summary>
        /// Wraps Search with the busy flag so the view can show progress.
        /// </summary>
        public ICommand SearchCommand => _searchCommand ?? (_searchCommand = new Command<string>(async (string text) =>
        {
            IsBusy = true;
            await Search(text);
            IsBusy = false;
        }));

        /// <summary>
        /// Searches only the already-filtered CylinderGroupList. Example: "ab" matches a cylinder
        /// number "AB12". Whitespace-only text counts as clearing the search.
        /// </summary>
        private async Task Search(string text)
        {
            if (!string.IsNullOrWhiteSpace(text))
            {
                // Set before ResetStockList because that method reads it to skip collapse handling
                // during a search.
                currentSearchTerm = text;

                var filterData = CylinderGroupList.Where(n =>
                                            n.CylinderNumber.Contains(text, StringComparison.OrdinalIgnoreCase) |
                                            n.Product.Contains(text, StringComparison.OrdinalIgnoreCase) |
                                            n.Location.Contains(text, StringComparison.OrdinalIgnoreCase));

                // Kept in _filtstockList; the unsearched grouping is left untouched so clearing
                // the search can restore it.
                _filtstockList = Group(filterData);
                ResetStockList(_filtstockList);
            }
            else
            {
                currentSearchTerm = string.Empty;
                ResetStockList(_unfiltstockList);
            }
        }

        /// <summary>
        /// Query, Filter, store, Group, show; the list passed on is the unsearched grouping even
        /// when a search term is set.
        /// </summary>
        private void RebindStock()
        {
            CylinderGroupList = Filter(GTO.Database.GetList<CylinderGroup>(VesselStockCore.ListOfCFMGroups_InStock_Query));
            _unfiltstockList = Group(CylinderGroupList);
            ResetStockList(_unfiltstockList);
        }

        /// <summary>
        /// Needs either track-cylinder or global-stock permission. The action is Collect unless
        /// there is a job and any non-empty movement action, which makes it Pickup; the job is
        /// passed to MultiReturnView only for Pickup.
        /// </summary>
        public ICommand AddItem => _addItem ?? (_addItem = new Command(async () =>
        {
            if (Permissions.ShowTrackCylinder || Permissions.UseGlobalStockLocation)
            {
                var actionType = AppResources.App_ActionSheet_Collect;
                if (JobCore != null)
                {
                    string action = string.IsNullOrEmpty(_JobMovementAction) ? string.Empty : AppResources.App_ActionSheet_Pickup;
                    if (action == AppResources.App_ActionSheet_Pickup)
                    {
                        actionType = AppResources.App_ActionSheet_Pickup;
                    }
                }

                MultiReturnView multiReturn = new MultiReturnView(actionType, GTO, _equipmentCore, actionType == AppResources.App_ActionSheet_Pickup ? JobCore : null);

                await Navigation.PushAsync(multiReturn);
            }
            else
            {
                await Application.Current.MainPage.DisplayAlert(AppResources.Pages_FGas_JobIsValidWarning, AppResources.Pages_FGas_JobListPermissionText, AppResources.App_Alert_OK);
            }

        }));

        /// <summary>
        /// Opens the multi-return page under the same permission rule as AddItem, always with the
        /// Return action and no job.
        /// </summary>
        public ICommand RemoveItem => _removeItem ?? (_removeItem = new Command(async () =>
        {
            if (Permissions.ShowTrackCylinder || Permissions.UseGlobalStockLocation)
            {
                MultiReturnView multiReturn = new MultiReturnView(AppResources.App_ActionSheet_Return, GTO, _equipmentCore);

                await Navigation.PushAsync(multiReturn);
            }
            else
            {
                await Application.Current.MainPage.DisplayAlert(AppResources.Pages_FGas_JobIsValidWarning, AppResources.Pages_FGas_JobListPermissionText, AppResources.App_Alert_OK);
            }
        }));

        /// <summary>
        /// Opens the CFM help page in the in-app web view.
        /// </summary>
        public ICommand HelpTapped => _helpTapped ?? (_helpTapped = new Command(async () =>
        {
            IsBusy = true;

            await Navigation.PushAsync(new Web(WebUrl.CFM, GTO));

            IsBusy = false;
        }));

        /// <summary>
        /// Does the same main-thread rebuild as the Subscribe handler.
        /// </summary>
        private void OnRefresh(object item)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                IsBusy = true;

                RebindStock();

                IsBusy = false;
            });
        }

        #endregion Model
    }
}
