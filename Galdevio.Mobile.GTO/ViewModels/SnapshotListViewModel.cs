/*
 * Loads vessel snapshot records from the local database and shows them as date-headed groups in a
 * two-segment list. Segment 0 lists ready-for-pickup snapshots grouped by snapshot date. Any other
 * segment lists history rows inside a date range, grouped by stock location creation date.
 * InitModels runs first: it loads engineer data and the group collapse mode, fills the list, then
 * subscribes to a refresh message. PopulateListView is the shared reload path for segment changes,
 * the filter popup and refresh messages. Removing a ready-for-pickup item soft-deletes two rows,
 * sends the refresh message and asks for a background sync.
 */
using Galdevio.Mobile.GTO.Helpers;
using Galdevio.Mobile.GTO.Interfaces;
using Galdevio.Mobile.GTO.Interfaces.ViewModels;
using Galdevio.Mobile.GTO.Models.Groups;
using Galdevio.Mobile.GTO.Models.Core;
using Galdevio.Mobile.GTO.Views.Shared;
using Galdevio.Mobile.GTO.Views.Stock;
using Galdevio.Mobile.Locale;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Galdevio.Mobile.GTO.Interfaces.ICore;
using Galdevio.Mobile.GTO.Views.PopUps;
using Xamarin.Forms;

namespace Galdevio.Mobile.GTO.ViewModels
{
    public class SnapshotListViewModel : BaseViewModel, IBaseViewModel
    {
        #region Local Variables

        /// <summary>
        /// Bound list; each reload assigns a new collection instead of changing this one.
        /// </summary>
        ObservableCollection<Grouping<string, SnapshotGroup>> _rfpStockList = new ObservableCollection<Grouping<string, SnapshotGroup>>();
        /// <summary>
        /// The default filter window covers the seven days before this view model was created, up
        /// to the moment of creation. Only the calendar-day part is compared later.
        /// </summary>
        private DateTime? _defaultFromDate = DateTime.Now.AddDays(-7);
        private DateTime? _defaultToDate = DateTime.Now;
        /// <summary>
        /// Set by Subscribe and reused by Unsubscribe and by the remove action; it stays null until
        /// InitModels reaches Subscribe.
        /// </summary>
        private string RefreshMessage;

        /// <summary>
        /// 0 means ready for pickup; any other value selects history.
        /// </summary>
        int _segmentDirection;
        bool _isFilterOptionVisible;

        IGTO GTO;
        IExternalCommsAccess _externalCommsAccess;
        IEquipmentCore _equipmentCore;
        #endregion

        #region Properties
        public ObservableCollection<Grouping<string, SnapshotGroup>> RfpStockList
        {
            get
            {
                return _rfpStockList;
            }
            set
            {
                SetProperty(ref _rfpStockList, value);
            }
        }
        private Data.Models.OtherTables.EngineerData edat;
        
        public Data.Models.OtherTables.EngineerData EngineerData
        {
            get
            {
                return edat;
            }
            set
            {
                SetProperty(ref edat, value);
            }
        }

        public int SegmentDirection
        {
            get
            {
                return _segmentDirection;
            }
            set
            {
                SetProperty(ref _segmentDirection, value);
            }
        }
        public bool IsFilterOptionVisible
        {
            get
            {
                return _isFilterOptionVisible;
            }
            set
            {
                SetProperty(ref _isFilterOptionVisible, value);
            }
        }
        public string FromDate
        {
            get
            {
                // Uses the same format string as the group header keys, so the shown range matches
                // the header text.
                return _defaultFromDate.Value.ToString("MMM, dd yyyy");
            }
        }
        public string ToDate
        {
            get
            {
                return _defaultToDate.Value.ToString("MMM, dd yyyy");
            }
        }
        #endregion

        #region constructors
        public SnapshotListViewModel(IGTO gto, IExternalCommsAccess externalCommsAccess, IEquipmentCore equipmentCore)
        {
            GTO = gto;
            _externalCommsAccess = externalCommsAccess;
            _equipmentCore = equipmentCore;
        }
        #endregion
        #region Private methods

        public async Task InitModels()
        {
            // The steps run in order: engineer data, collapse mode, list population, then
            // subscription.
            this.IsBusy = true;

            // Engineer details
            EngineerData = GTO.Database.Get<Data.Models.OtherTables.EngineerData>(x => x.Deleted == false);

            // Get collapse  mode
            var logonData = await GTO.LogonDatabase.GetActiveItemAsync();
            // With no active logon, ListGroupCollapseMode keeps whatever value it already had.
            if (logonData != null)
                this.ListGroupCollapseMode = logonData.ListGroupMode;

            // PopulateListView is async void and is not awaited here, so IsBusy can be cleared
            // before the new list is assigned.
            PopulateListView(SegmentDirection);

            // Subscribing after population builds the message name from the page at the top of the
            // stack at this point.
            this.Subscribe();
            this.IsBusy = false;
        }

        ICommand _groupHeaderTapped;
        public ICommand GroupHeaderTapped
        {
            get
            {
                return _groupHeaderTapped ??
                    (_groupHeaderTapped = new Command<Grouping<string, SnapshotGroup>>(
                                    async (comandObj) =>
                                    {
                                        this.IsBusy = true;
                                        // Re-queries the active segment instead of reusing
                                        // RfpStockList, so the helper gets the full grouped data
                                        // together with the tapped header and the current list.
                                        RfpStockList = await Utility.CollapseUnCollapseHeader(
                                                    (SegmentDirection == 0) ?
                                                                GroupRFP(GTO.Database.GetList<SnapshotGroup>(VesselStockCore.ListOf_Snapshot_ReadyForPickup_Query)).ToList() :
                                                                GetFilteredList(GTO.Database.GetList<SnapshotGroup>(VesselStockCore.ListOf_Snapshot_History_Query)).ToList(),
                                                    ListGroupCollapseMode, comandObj, RfpStockList);

                                        this.IsBusy = false;
                                    }));
            }
        }

        public async void PopulateListView(int selectedSegment)
        {

            List<Grouping<string, SnapshotGroup>> data = null;

            // Segment 0 groups by snapshot date without a range; other segments apply the date
            // filter first.
            if (selectedSegment == 0)
            {
                data = GroupRFP(GTO.Database.GetList<SnapshotGroup>(VesselStockCore.ListOf_Snapshot_ReadyForPickup_Query)).ToList();
            }
            else
            {
                data = GetFilteredList(GTO.Database.GetList<SnapshotGroup>(VesselStockCore.ListOf_Snapshot_History_Query)).ToList();
            }

            RfpStockList = await Utility.CollapseUnCollapseHeader(data, ListGroupCollapseMode);
            // The date filter is offered only for history.
            IsFilterOptionVisible = (selectedSegment == 0) ? false : true;
            // Assigned after the list, so a caller that passes a new segment sees the list change
            // before SegmentDirection does.
            SegmentDirection = selectedSegment;
        }

        /// <summary>
        /// Sorts newest first before grouping. LINQ GroupBy keeps first-occurrence order, so the
        /// newest day comes first and items inside each day stay newest first. Two snapshots on the
        /// same day but at different times share one header.
        /// </summary>
        IEnumerable<Grouping<string, SnapshotGroup>> GroupRFP(IEnumerable<SnapshotGroup> data)
        {
            return data.OrderByDescending(x => x.VesselSnapshotDate)
                        .GroupBy(x => x.VesselSnapshotDate.ToString("MMM, dd yyyy"))
                        .Select(x => new Grouping<string, SnapshotGroup>(key: x.Key, items: x, itemCount: x.Count(), groupIdentifier: ""));
        }
        /// <summary>
        /// Same shape as GroupRFP but keyed on the stock location creation date, which also orders
        /// the history groups.
        /// </summary>
        IEnumerable<Grouping<string, SnapshotGroup>> GroupHistory(IEnumerable<SnapshotGroup> data)
        {
            return data.OrderByDescending(x => x.VesselStockLocationCreatedDate)
                        .GroupBy(x => x.VesselStockLocationCreatedDate.ToString("MMM, dd yyyy"))
                        .Select(x => new Grouping<string, SnapshotGroup>(key: x.Key, items: x, itemCount: x.Count(), groupIdentifier: ""));
        }

        ICommand _addItem;
        public ICommand AddItem
        {
            get
            {
                return _addItem ??
                    (_addItem = new Command(
                                        async () =>
                                        {
                                            // Pushes SnapshotView with a null first argument and
                                            // the shared services.
                                            await Navigation.PushAsync(new SnapshotView(null, GTO, _externalCommsAccess, _equipmentCore));
                                        }));
            }
        }

        ICommand _filterSnapshotHistory;
        public ICommand FilterSnapshotHistory
        {
            get
            {
                return _filterSnapshotHistory ??
                    (_filterSnapshotHistory = new Command(
                                        async () =>
                                        {
                                            // The popup opens with the current range.
                                            var refPagePopup = new DateFilterPoup("Filter History", _defaultFromDate, _defaultToDate);

                                            // The handler copies the popup's dates back every time
                                            // it disappears, whatever Show returns. The list is
                                            // reloaded only when Show returns true.
                                            refPagePopup.Disappearing += (object o, EventArgs i) =>
                                            {
                                                var modelView = (DateFilterPoupViewModel)refPagePopup.BindingContext;
                                                _defaultFromDate = modelView.FromDate;
                                                _defaultToDate = modelView.ToDate;

                                                OnPropertyChanged("FromDate");
                                                OnPropertyChanged("ToDate");
                                            };

                                            var update = await refPagePopup.Show();
                                            if (update)
                                            {
                                                // Filtering always switches to the history segment
                                                // before reloading.
                                                SegmentDirection = 1;
                                                PopulateListView(SegmentDirection);
                                            }
                                        }));
            }
        }

        IEnumerable<Grouping<string, SnapshotGroup>> GetFilteredList(List<SnapshotGroup> unfilteredList)
        {
            // Both bounds are inclusive by calendar day. For example, a range from day 3 to day 10
            // keeps a row created late on day 10 and drops one from day 2.
            var filteredHisory = unfilteredList.Where(x => x.VesselStockLocationCreatedDate.Date >= _defaultFromDate.Value.Date && x.VesselStockLocationCreatedDate.Date <= _defaultToDate.Value.Date);
            return GroupHistory(filteredHisory);
        }

        // Subscribe to listen to messages
        void Subscribe()
        {
            // The name is "Refresh" plus the type name of the top page. For a top page of type X
            // this gives "RefreshX". If Navigation or the stack top is null, it is just "Refresh".
            RefreshMessage = "Refresh" + Navigation?.NavigationStack.LastOrDefault()?.GetType()?.Name;
            MessagingCenter.Subscribe<object>(this, RefreshMessage, (item) =>
            {
                // The reload is marshalled to the main thread because the sender may run on any
                // thread.
                Device.BeginInvokeOnMainThread(() =>
                {
                    this.IsBusy = true;
                    PopulateListView(SegmentDirection);
                    this.IsBusy = false;
                });
            });
        }
        // Unsubscribe to messages
        public void Unsubscribe()
        {
            // This must match the name built in Subscribe, so it depends on Subscribe having run.
            MessagingCenter.Unsubscribe<object>(this, RefreshMessage);
        }

        private ICommand _itemClicked;
        public ICommand ItemClicked
        {
            get
            {
                return _itemClicked ??
                       (_itemClicked = new Command<SnapshotGroup>(async (item) =>
                       {
                           // Taps are ignored while selection is blocked, and selection mode is
                           // not reset on this path.
                           if (ListSelectionBlocked)
                               return;
                           // Only ready-for-pickup items offer an action; history taps fall
                           // through to the selection reset.
                           if (SegmentDirection == 0)
                           {
                               var action = await Application.Current.MainPage.DisplayActionSheet(AppResources.App_Action, AppResources.App_ActionSheet_Cancel, null, "Remove");
                               // Compared with the literal button text passed to the action sheet
                               // above.
                               if (action == "Remove")
                               {
                                   var conf = await Application.Current.MainPage.DisplayAlert(AppResources.Pages_Stock_Snaphot_Warning, AppResources.Pages_Stock_SnapshotList_RemoveMsg,
                                                                                                    AppResources.App_Alert_OK, AppResources.App_Alert_Cancel);
                                   if (conf)
                                   {
                                       // Looks up the undeleted snapshot that belongs to the
                                       // tapped item's stock guid.
                                       var modelToDelete = GTO.Database.Get<Data.Models.VesselSnapshot>(" SELECT * FROM VesselSnapshot WHERE VesselStock_Guid = ? AND Deleted = False ", new List<object> { item.VesselStock_Guid });
                                       if (modelToDelete != null)
                                       {
                                           // The latest stock location row must also exist; if
                                           // either lookup returns null, nothing is changed.
                                           var latest_modelToDelete = GTO.Database.Get<Data.Models.VesselStockLocation>(" SELECT * FROM VesselStockLocation WHERE LocalGuid = ? ", new List<object> { item.LatestVesselStockLocation_Guid });
                                           if (latest_modelToDelete != null)
                                           {
                                               // Both rows are soft-deleted by setting Deleted and
                                               // saving, the location row first and then the
                                               // snapshot.
                                               latest_modelToDelete.Deleted = true;
                                               GTO.Database.Save(latest_modelToDelete);

                                               modelToDelete.Deleted = true;
                                               GTO.Database.Save(modelToDelete);

                                               // Sends this view model's own refresh message, so
                                               // the handler set up in Subscribe reloads the list.
                                               MessagingCenter.Send<object>(new object(), RefreshMessage);

                                               GTO.Sync.Background.InvokeSyncIfAutoSyncEnabled();
                                           }
                                       }
                                   }
                               }
                           }
                           // Runs after every path that passes the guard, including a cancelled
                           // action sheet or a declined confirmation.
                           ResetListSelectionMode();
                       }));
            }
        }
        #endregion

    }
}
