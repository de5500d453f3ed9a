/*
 * Shows a job's cylinder movements and exchanges and starts, removes or edits them. InitModels
 * loads the engineer and the job's completed flag, calls RebindLists, then subscribes to a refresh
 * message so other pages can ask for a reload. RebindLists queries both lists, puts their counts
 * in the tab titles and reapplies the kept search term through Search. Search filters and groups
 * each list and hands it to Present. The add, remove and edit commands check JobIsOpen, then
 * navigate or rebind.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Galdevio.Mobile.GTO.Data.Models;
using Galdevio.Mobile.GTO.Data.Models.OtherTables;
using Galdevio.Mobile.GTO.Helpers;
using Galdevio.Mobile.GTO.Interfaces;
using Galdevio.Mobile.GTO.Interfaces.ICore;
using Galdevio.Mobile.GTO.Interfaces.ViewModels;
using Galdevio.Mobile.GTO.Models.Core;
using Galdevio.Mobile.GTO.Models.Stock;
using Galdevio.Mobile.GTO.Views.Stock;
using Galdevio.Mobile.Locale;
using Xamarin.Forms;

namespace Galdevio.Mobile.GTO.ViewModels
{
    /// <summary>
    /// A job's stock tab: the cylinders sold, transferred to or picked up from the job's site, and (Rapid Recovery) the
    /// cylinders exchanged there, given and collected side by side. AddItem starts a movement; a movement can be removed
    /// while the job is open, an exchange's collected cylinder edited.
    /// </summary>
    public partial class SellTransferListViewModel : IBaseViewModel
    {
        /// <summary>
        /// Message other pages send to ask this tab to reload; Subscribe listens for it and
        /// Unsubscribe stops.
        /// </summary>
        private const string RefreshMessage = "RefreshJobViewTabbed";
        /// <summary>
        /// Read once in InitModels; a completed job blocks adding, removing and editing through
        /// JobIsOpen.
        /// </summary>
        private bool job_completed;
        /// <summary>
        /// Kept between rebinds, so a refresh reapplies the same filter.
        /// </summary>
        private string currentSearchTerm = string.Empty;
        /// <summary>
        /// Unfiltered results of the last query. Search only filters these, so the tab counts
        /// include rows the search hides.
        /// </summary>
        private List<CylinderGroup> _sellTransfers = new List<CylinderGroup>();
        private List<CylinderExchangeMatchup> _exchanges = new List<CylinderExchangeMatchup>();

        #region Model

        public EngineerData EngineerData { get; private set; }

        /// <summary>
        /// Exchanges are Rapid Recovery's (customer 27): only their engineers see the segment and the counts.
        /// </summary>
        public bool IsRapidRecoveryAmericas => EngineerData != null && GTO.IsForRapidRecovery(EngineerData.GaldeVioCustomerKey);

        private ObservableCollection<Grouping<string, CylinderGroup>> _sellTransferList = new ObservableCollection<Grouping<string, CylinderGroup>>();
        public ObservableCollection<Grouping<string, CylinderGroup>> SellTransferList
        {
            get => _sellTransferList;
            set => SetProperty(ref _sellTransferList, value);
        }

        private ObservableCollection<Grouping<string, CylinderExchangeMatchup>> _exchangeTransferList = new ObservableCollection<Grouping<string, CylinderExchangeMatchup>>();
        public ObservableCollection<Grouping<string, CylinderExchangeMatchup>> ExchangeTransferList
        {
            get => _exchangeTransferList;
            set => SetProperty(ref _exchangeTransferList, value);
        }

        private string _stockMovement = string.Empty;
        public string StockMovement
        {
            get => _stockMovement;
            set => SetProperty(ref _stockMovement, value);
        }

        private string _stockExchange = string.Empty;
        public string StockExchange
        {
            get => _stockExchange;
            set => SetProperty(ref _stockExchange, value);
        }

        private CylinderGroup _selectedItem;
        public CylinderGroup SelectedItem
        {
            get => _selectedItem;
            set => SetProperty(ref _selectedItem, value);
        }

        private CylinderExchangeMatchup _exchangeSelectedItem;
        public CylinderExchangeMatchup ExchangeSelectedItem
        {
            get => _exchangeSelectedItem;
            set => SetProperty(ref _exchangeSelectedItem, value);
        }

        #endregion

        public async Task InitModels()
        {
            IsBusy = true;

            EngineerData = GTO.Database.Get<EngineerData>(x => !x.Deleted);
            // Raised by hand because the flag is computed from EngineerData and has no setter of
            // its own.
            OnPropertyChanged(nameof(IsRapidRecoveryAmericas));
            // A job that isn't found counts as open.
            job_completed = GTO.Database.Get<ClientRefrigerantJob>(x => !x.Deleted && x.LocalGuid.Equals(job_guid))?.Completed ?? false;

            await RebindLists();
            Subscribe();

            IsBusy = false;
        }

        private void Subscribe()
        {
            // Unsubscribing first keeps repeated InitModels calls from stacking handlers that
            // would each reload.
            MessagingCenter.Unsubscribe<object>(this, RefreshMessage);
            MessagingCenter.Subscribe<object>(this, RefreshMessage, sender =>
            {
                // The reload is posted to the main thread because it rebinds the shown lists.
                Device.BeginInvokeOnMainThread(async () =>
                {
                    IsBusy = true;
                    await RebindLists();
                    IsBusy = false;
                });
            });
        }

        public void Unsubscribe()
        {
            MessagingCenter.Unsubscribe<object>(this, RefreshMessage);
        }

        /// <summary>
        /// The exchange rows of this page: a cylinder given (14) or collected (12) on the job.
        /// </summary>
        protected virtual string ExchangeQuery => VesselStockCore.ListOfExchangeTransferQuery(job_guid);

        /// <summary>
        /// How the groups are shown: all open (this page's lists have no group header to open them).
        /// </summary>
        protected virtual Task<ObservableCollection<Grouping<string, T>>> Present<T>(List<Grouping<string, T>> groups, Grouping<string, T> tapped = null, ObservableCollection<Grouping<string, T>> shown = null)
            => Task.FromResult(new ObservableCollection<Grouping<string, T>>(groups));

        private async Task RebindLists()
        {
            _sellTransfers = GTO.Database.GetList<CylinderGroup>(VesselStockCore.ListOfCFMGroups_SellTransfer_Query(job_guid));
            // The exchange rows go through MatchExchangeCylinders, and the count below is of what
            // it returns.
            _exchanges = MatchExchangeCylinders(GTO.Database.GetList<CylinderExchangeMatchup>(ExchangeQuery));

            // e.g. 5 movements gives the movement label followed by ' ( 5 )'.
            StockMovement = $"{AppResources.Pages_Job_StockMovement} ( {_sellTransfers.Count} )";
            StockExchange = $"{AppResources.App_Exchange} ( {_exchanges.Count} )";

            await Search(currentSearchTerm);
        }

        private async Task Search(string text)
        {
            currentSearchTerm = text?.Trim() ?? string.Empty;
            SellTransferList = await Present(FilteredSellTransfers());
            ExchangeTransferList = await Present(FilteredExchanges());
        }

        /// <summary>
        /// An empty term matches everything, because IndexOf of an empty string is 0; a null value
        /// counts as empty.
        /// </summary>
        private bool Matches(string value) => (value ?? string.Empty).IndexOf(currentSearchTerm, StringComparison.OrdinalIgnoreCase) >= 0;

        /// <summary>
        /// The job's movements that match the search, grouped by what was done: sold, transferred to the site or picked up from it.
        /// </summary>
        protected List<Grouping<string, CylinderGroup>> FilteredSellTransfers()
        {
            // A movement matches on number, product or location. Groups are named by MovementName,
            // cylinders inside a group are sorted by number, and the groups keep the order in
            // which they first appear.
            return _sellTransfers
                .Where(x => Matches(x.CylinderNumber) || Matches(x.Product) || Matches(x.Location))
                .GroupBy(x => MovementName(x.CurrentVesselStockLocationTypeKey, x.Location))
                .Select(x => new Grouping<string, CylinderGroup>(x.Key, x.OrderBy(c => c.CylinderNumber), x.Count()))
                .ToList();
        }

        /// <summary>
        /// The job's exchanges that match the search, in one group.
        /// </summary>
        protected List<Grouping<string, CylinderExchangeMatchup>> FilteredExchanges()
        {
            // An exchange matches on either side's number, and a missing side counts as empty, so
            // an empty search keeps every row.
            var rows = _exchanges.Where(x => Matches(x.GiveCylinder?.CylinderNumber) || Matches(x.CollectCylinder?.CylinderNumber)).ToList();
            // No match gives no group at all, not an empty header.
            return rows.Any()
                ? new List<Grouping<string, CylinderExchangeMatchup>> { new Grouping<string, CylinderExchangeMatchup>(AppResources.App_Exchange, rows, rows.Count) }
                : new List<Grouping<string, CylinderExchangeMatchup>>();
        }

        private static string MovementName(int vesselStockLocationTypeKey, string location)
        {
            // Engineer transfers and on-site pickups share the Pickup heading; any other type is
            // grouped under its location text.
            switch ((CylinderLocation.VesselStockLocationTypeKey)vesselStockLocationTypeKey)
            {
                case CylinderLocation.VesselStockLocationTypeKey.SellToCustomer:
                    return AppResources.App_ActionSheet_Sell;
                case CylinderLocation.VesselStockLocationTypeKey.SiteTransfer:
                    return AppResources.App_ActionSheet_SiteTransfer;
                case CylinderLocation.VesselStockLocationTypeKey.EngineerTransfer:
                case CylinderLocation.VesselStockLocationTypeKey.PickupOnsite:
                    return AppResources.App_ActionSheet_Pickup;
                default:
                    return location;
            }
        }

        /// <summary>
        /// The job as it stands now (its cylinder links change with every movement).
        /// </summary>
        private Task<JobCore> Job() => JobCore.InitAsync(job_guid, location_guid, GTO, _externalCommsAccess, _equipmentCore);

        /// <summary>
        /// For a completed job it shows the alert and returns false.
        /// </summary>
        private async Task<bool> JobIsOpen()
        {
            if (!job_completed)
            {
                return true;
            }

            await Application.Current.MainPage.DisplayAlert(AppResources.Pages_FGas_JobJobComplete, AppResources.Pages_FGas_JobCantEditJobComplete, AppResources.App_Alert_OK);
            return false;
        }

        #region Commands

        private ICommand _addItem;
        private ICommand _itemClicked;
        private ICommand _exchangeItemClicked;
        private ICommand _searchCommand;

        /// <summary>
        /// Starts a movement on the job: sell, site transfer or pickup through the cylinder list in job mode; Rapid Recovery
        /// also exchanges a cylinder or drops off and collects several (they don't sell).
        /// </summary>
        public ICommand AddItem => _addItem ?? (_addItem = new Command(async () =>
        {
            if (!await JobIsOpen())
            {
                return;
            }

            // The offered actions depend on the customer. The drop-off entry is a fixed text, and
            // the branch below compares against the same constant.
            var options = IsRapidRecoveryAmericas
                ? new[] { AppResources.App_ActionSheet_SiteTransfer, AppResources.App_ActionSheet_Pickup, AppResources.App_Exchange, QuickDropOff }
                : new[] { AppResources.App_ActionSheet_Sell, AppResources.App_ActionSheet_SiteTransfer, AppResources.App_ActionSheet_Pickup };

            var action = await Application.Current.MainPage.DisplayActionSheet(AppResources.Pages_Job_StockMovement, AppResources.App_ActionSheet_Cancel, null, options);
            // Cancel, a dismissed sheet or any text outside the offered options does nothing.
            if (action == null || !options.Contains(action))
            {
                return;
            }

            IsBusy = true;
            // The job is reloaded so the next page sees its current links.
            var job = await Job();

            if (action == AppResources.App_Exchange)
            {
                await Navigation.PushAsync(new ExchangeStock(job, GTO, _externalCommsAccess, _equipmentCore));
            }
            else if (action == QuickDropOff)
            {
                await Navigation.PushAsync(new QuickDropOffListView(GTO, _equipmentCore, job));
            }
            else
            {
                // Sell, site transfer and pickup all open the cylinder list, passing the chosen
                // action as the movement to record.
                await Navigation.PushAsync(new CFMView2(AppResources.Pages_Stock_CFMTitle, GTO, _externalCommsAccess, _equipmentCore, job, jobMovementAction: action));
            }

            IsBusy = false;
        }));

        private const string QuickDropOff = "Quick Drop off";

        /// <summary>
        /// A movement of the job: removing it (while the job is open) takes the cylinders' moves and their links to the job back.
        /// </summary>
        public ICommand ItemClicked => _itemClicked ?? (_itemClicked = new Command<CylinderGroup>(async item =>
        {
            // A null item is ignored, as is any tap while ListSelectionBlocked is set.
            if (ListSelectionBlocked || item == null)
            {
                return;
            }

            var action = await Application.Current.MainPage.DisplayActionSheet(item.CylinderNumber, AppResources.App_ActionSheet_Cancel, AppResources.App_Remove);
            // Removal needs the Remove choice, then an open job, then the confirmation. The job
            // check comes first, so a completed job shows only its alert.
            if (action == AppResources.App_Remove && await JobIsOpen()
                && await Application.Current.MainPage.DisplayAlert(AppResources.Pages_Stock_StockRemoveCylinderTitle, AppResources.Pages_Stock_StockRemoveCylinderText, AppResources.App_Alert_OK, AppResources.App_Alert_Cancel))
            {
                IsBusy = true;
                RemoveMovement(item);
                await RebindLists();
                // The rebind runs before the sync request, so the list reflects the removal right
                // away.
                GTO.Sync.Background.InvokeSyncIfAutoSyncEnabled();
                IsBusy = false;
            }

            // Selection mode is reset on every path past the guard, cancel included.
            ResetListSelectionMode();
        }));

        private void RemoveMovement(CylinderGroup item)
        {
            // Only each cylinder's latest location rows are touched, together with this job's
            // links to them.
            var locationGuids = item.LatestVesselStockLocation_GuidList;
            // Links are limited to this job; locations are matched by guid among all non-deleted
            // rows.
            var links = GTO.Database.GetList<JobLinkVessel>(x => !x.Deleted && x.ClientRefrigerantJob_Guid == job_guid)
                .Where(x => locationGuids.Contains(x.VesselStockLocation_Guid)).ToList();
            var locations = GTO.Database.GetList<VesselStockLocation>(x => !x.Deleted)
                .Where(x => locationGuids.Contains(x.LocalGuid)).ToList();

            // Links and locations are marked deleted, not erased, within one transaction that is
            // committed once.
            GTO.Database.BeginTransaction();
            foreach (var link in links)
            {
                link.Deleted = true;
                GTO.Database.Save(link);
            }
            foreach (var location in locations)
            {
                location.Deleted = true;
                GTO.Database.Save(location);
            }
            GTO.Database.Commit();
        }

        /// <summary>
        /// An exchange: its collected cylinder's contents can be corrected (while the job is open).
        /// </summary>
        public ICommand ExchangeItemClicked => _exchangeItemClicked ?? (_exchangeItemClicked = new Command<CylinderExchangeMatchup>(async item =>
        {
            if (ListSelectionBlocked || item == null)
            {
                return;
            }

            // Only an exchange with a collected cylinder opens the editor, and only while the job
            // is open.
            if (item.CollectCylinder != null && await JobIsOpen())
            {
                await Navigation.PushAsync(new EditExchangeView(GTO, item.CollectCylinder.VesselStock_Guid));
            }

            ResetListSelectionMode();
        }));

        public ICommand SearchCommand => _searchCommand ?? (_searchCommand = new Command<string>(async text =>
        {
            IsBusy = true;
            // Goes through the same Search used by a refresh, so both lists update together.
            await Search(text);
            IsBusy = false;
        }));

        #endregion
    }
}
