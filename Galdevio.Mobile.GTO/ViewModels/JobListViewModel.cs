/*
 * Backs a job list page. InitModels loads the active logon, the external comms access and the
 * engineer permissions, then RebindList reads jobs from the local database and sorts them into
 * status groups for the bound Jobs collection. Search filters the cached jobs and regroups them,
 * and ResetJobsList publishes either the filtered or the unfiltered groups. A MessagingCenter
 * subscription reruns the rebind and the current search, and DeleteJob sends that same message
 * after saving. InitModels must run before the commands, which read MyLogonData, Permissions and
 * RefreshMessage.
 */
using Galdevio.Mobile.GTO.Data.Models.OtherTables;
using Galdevio.Mobile.GTO.Helpers;
using Galdevio.Mobile.GTO.Interfaces;
using Galdevio.Mobile.GTO.Interfaces.ViewModels;
using Galdevio.Mobile.GTO.Models.Core;
using static Galdevio.Mobile.GTO.Models.Core.ExternalCommsAccess;
using Galdevio.Mobile.GTO.Models.Groups;
using Galdevio.Mobile.GTO.Pages.Web;
using Galdevio.Mobile.GTO.Views.FGas;
using Galdevio.Mobile.Locale;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace Galdevio.Mobile.GTO.ViewModels
{
    public class JobListViewModel : BaseViewModel, IBaseViewModel
    {
        public JobListViewModel(IGTO gTO, IExternalCommsAccess externalCommsAccess, Interfaces.ICore.IEquipmentCore equipmentCore)
        {
            GTO = gTO;
            _externalCommsAccess = externalCommsAccess;
            _equimentCore = equipmentCore;
        }

        #region System
        private string RefreshMessage;
        private IGTO GTO;
        private IExternalCommsAccess _externalCommsAccess;
        private Interfaces.ICore.IEquipmentCore _equimentCore;

        public async Task InitModels()
        {
            IsBusy = true;
            MyLogonData = await GTO.LogonDatabase.GetActiveItemAsync();
            ExternalComms = await _externalCommsAccess.InitAsync(GTO);
            Permissions = GTO.Database.Get<EngineerPermission>(x => x.Deleted == false);

            // Add and edit are allowed only when IsCommsDataSufficient returns false for the
            // ListToCreateJob custom action.
            AllowAddAndEdit = !ExternalComms.IsCommsDataSufficient(ModelTypeNames.Custom, CustomActionTypes.ListToCreateJob);

            // Rebinding has to wait until MyLogonData is loaded, because the job query is keyed on
            // its ExternalCompanyKey.
            RebindList();

            Subscribe();
            IsBusy = false;
        }

        private void Subscribe()
        {
            // The message name is "Refresh" followed by the type name of the page on top of the
            // navigation stack. If Navigation or the stack is null it is just "Refresh".
            // Unsubscribe and DeleteJob reuse this stored value, so they depend on Subscribe
            // having run.
            RefreshMessage = $"Refresh{Navigation?.NavigationStack?.LastOrDefault()?.GetType()?.Name}";
            // The handler runs on the main thread. It reapplies currentSearchTerm after rebinding
            // so an active filter survives a refresh; an empty term shows the unfiltered groups.
            MessagingCenter.Subscribe<object>(this, RefreshMessage, sender => Device.BeginInvokeOnMainThread(async () =>
            {
                IsBusy = true;
                RebindList();
                IsBusy = false;
                await Search(currentSearchTerm);

            }));
        }

        public void Unsubscribe()
        {
            MessagingCenter.Unsubscribe<object>(this, RefreshMessage);
        }

        private void RebindList()
        {
            // Completed jobs stay listed only while the later of their completion and modification
            // times is within seven days. Example: completed ten days ago and modified three days
            // ago gives a later-date-plus-seven four days ahead, so the job is kept. Jobs that are
            // not completed are always kept.
            _jobsList = GTO.Database.GetList<JobGroup>(JobCore.ListOfJobsQuery(MyLogonData.ExternalCompanyKey));
            _jobsList = _jobsList
                .Where(x => x.Completed ? MaxDateUTC(x.DateCompletedUTC.AddDays(7), x.ModifiedAt.AddDays(7)).CompareTo(DateTime.UtcNow) >= 0 : true).ToList();

            // The unfiltered grouping is cached so that clearing the search can restore it without
            // another database read.
            _unfilteredjobList = Group(Order(_jobsList));
            ResetJobsList(_unfilteredjobList);
        }

        public bool NotRunningExternal { get; set; }

        /// <summary>
        /// This is async void, so callers cannot await it and Jobs may be replaced after they
        /// return. Without a search term the saved collapse mode is applied; with one, all groups
        /// are shown expanded as given.
        /// </summary>
        private async void ResetJobsList(List<Grouping<string, JobGroup>> list)
        {
            if (string.IsNullOrWhiteSpace(currentSearchTerm))
            {
                Jobs = await Utility.CollapseUnCollapseHeader<string, JobGroup>(list, ListGroupCollapseMode);
            }
            else
            {
                Jobs = new System.Collections.ObjectModel.ObservableCollection<Grouping<string, JobGroup>>(list);
            }
        }

        /// <summary>
        /// Sorts ascending by work order number, so the jobs inside each group come out in that
        /// order.
        /// </summary>
        private IEnumerable<JobGroup> Order(IEnumerable<JobGroup> jobs) => jobs.OrderBy(x => x.ClientWorkOrderNumber).ToList();

        /// <summary>
        /// A completed job that has not been modified locally goes under the complete label, a
        /// completed job that has been modified locally goes under pending, and everything else
        /// goes under active. Groups are ordered active first, then pending, then complete.
        /// </summary>
        private List<Grouping<string, JobGroup>> Group(IEnumerable<JobGroup> jobs) => jobs.GroupBy(x => $"{(x.Completed && (!x.ModifiedLocally) ? AppResources.Pages_FGas_JobListStatusComplete : x.Completed ? AppResources.App_Pending : AppResources.Pages_FGas_JobListStatusActive)}")
            .OrderByDescending(x => x.Key == AppResources.Pages_FGas_JobListStatusActive)
            .ThenByDescending(x => x.Key == AppResources.App_Pending)
            .Select(x => new Grouping<string, JobGroup>(x.Key, x, x.Count(), "")).ToList();

        public System.Collections.ObjectModel.ObservableCollection<Grouping<string, JobGroup>> Jobs
        {
            get => _jobs;
            set => SetProperty(ref _jobs, value);
        }

        public IExternalCommsAccess ExternalComms
        {
            get => externalComms;
            set => SetProperty(ref externalComms, value);
        }
        #endregion

        #region Data
        public EngineerPermission Permissions
        {
            get => settings;
            set => SetProperty(ref settings, value);
        }

        public ILogonData MyLogonData
        {
            get => myLogonData;
            set => SetProperty(ref myLogonData, value);
        }

        private System.Collections.ObjectModel.ObservableCollection<Grouping<string, JobGroup>> _jobs = new System.Collections.ObjectModel.ObservableCollection<Grouping<string, JobGroup>>();
        private List<Grouping<string, JobGroup>> _unfilteredjobList = new List<Grouping<string, JobGroup>>();
        /// <summary>
        /// Holds the last search result grouping, which GroupHeaderTapped uses while a search term
        /// is set.
        /// </summary>
        private List<Grouping<string, JobGroup>> _filteredjobList = new List<Grouping<string, JobGroup>>();
        private List<JobGroup> _jobsList = new List<JobGroup>();
        /// <summary>
        /// An empty value means no filter is active.
        /// </summary>
        private string currentSearchTerm = string.Empty;
        private bool allowaddandedit = true;
        private IExternalCommsAccess externalComms;
        private EngineerPermission settings;
        private ILogonData myLogonData;
        #endregion

        #region Commands

        System.Windows.Input.ICommand _groupHeaderTapped;
        /// <summary>
        /// Reloads and date-filters the jobs the same way RebindList does. It then asks Utility to
        /// toggle the tapped header, using either a fresh grouping or the filtered groups together
        /// with the current Jobs. _unfilteredjobList is not refreshed here.
        /// </summary>
        public System.Windows.Input.ICommand GroupHeaderTapped => _groupHeaderTapped ?? (_groupHeaderTapped = new Command<Grouping<string, JobGroup>>(async comandObj =>
        {
            IsBusy = true;
            _jobsList = GTO.Database.GetList<JobGroup>(JobCore.ListOfJobsQuery(MyLogonData.ExternalCompanyKey));
            _jobsList = _jobsList
                .Where(x => x.Completed ? MaxDateUTC(x.DateCompletedUTC.AddDays(7), x.ModifiedAt.AddDays(7)).CompareTo(DateTime.UtcNow) >= 0 : true).ToList();

            Jobs = await Utility.CollapseUnCollapseHeader<string, JobGroup>(string.IsNullOrWhiteSpace(currentSearchTerm) ? Group(Order(_jobsList)) : _filteredjobList, ListGroupCollapseMode, comandObj, Jobs);
            IsBusy = false;
        }));

        System.Windows.Input.ICommand _itemClicked;
        public System.Windows.Input.ICommand ItemClicked => _itemClicked ?? (_itemClicked = new Command<JobGroup>(async group =>
        {
            // Taps are ignored while list selection is blocked. Navigation failures are broadcast
            // as an "OnError" message instead of being thrown, and the selection mode is reset
            // either way.
            if (ListSelectionBlocked) { return; }
            IsBusy = true;
            try
            {
                await Navigation.PushAsync(new JobViewTabbed($"{AppResources.Pages_FGas_JobTitle} : {group.ClientWorkOrderNumber}", group.Job_Guid, group.Location_Guid, GTO, _externalCommsAccess, _equimentCore));
            }
            catch (Exception ex)
            {
                MessagingCenter.Send<object, Exception>(this, "OnError", ex);
            }

            ResetListSelectionMode();
            IsBusy = false;
        }));

        System.Windows.Input.ICommand _addItem;
        public System.Windows.Input.ICommand AddItem => _addItem ?? (_addItem = new Command(async () =>
        {
            // A new job gets a fresh Guid and Guid.Empty for its location. When Permissions is
            // null or creation is not allowed, an alert is shown instead.
            if (Permissions?.AllowCreateJob == true)
                await Navigation.PushAsync(new CreatJobView(Guid.NewGuid(), Guid.Empty, GTO, _externalCommsAccess, _equimentCore));
            else
                await Application.Current.MainPage.DisplayAlert(AppResources.Pages_FGas_JobListPermissionTitle, AppResources.Pages_FGas_JobListPermissionText, AppResources.App_Alert_OK);
        }));

        System.Windows.Input.ICommand _editSelected;
        public System.Windows.Input.ICommand EditSelected => _editSelected ?? (_editSelected = new Command<JobGroup>(async group =>
        {
            IsBusy = true;
            // Editing requires create permission and an uncompleted job. Both refusals show the
            // same permission alert.
            if (Permissions?.AllowCreateJob == true)
                if (!group.Completed)
                    await Navigation.PushAsync(new CreatJobView(group.Job_Guid, group.Location_Guid, GTO, _externalCommsAccess, _equimentCore));
                else
                    await Application.Current.MainPage.DisplayAlert(AppResources.Pages_FGas_JobListPermissionTitle, AppResources.Pages_FGas_JobListPermissionText, AppResources.App_Alert_OK);
            else
                await Application.Current.MainPage.DisplayAlert(AppResources.Pages_FGas_JobListPermissionTitle, AppResources.Pages_FGas_JobListPermissionText, AppResources.App_Alert_OK);
            IsBusy = false;
        }));

        System.Windows.Input.ICommand _deleteJob;
        public System.Windows.Input.ICommand DeleteJob => _deleteJob ?? (_deleteJob = new Command<JobGroup>(async group =>
        {
            IsBusy = true;
            // The job is loaded through JobCore, so its equipment links and vessel links can be
            // checked before deleting.
            var core = await JobCore.InitAsync(group.Job_Guid, group.Location_Guid, GTO, _externalCommsAccess, _equimentCore, false);
            // Deletion is refused for completed jobs and for jobs with any linked equipment or
            // vessels. The alert text explains which of the two cases applies.
            if (core.Job.Completed || core.JobEquipmentLinks.Count > 0 || core.JobLinkVessels.Count > 0)
            {
                await Application.Current.MainPage.DisplayAlert(AppResources.Pages_FGas_CreateJobIsValidTitle, core.Job.Completed ? AppResources.Pages_FGas_JobCantEditJobComplete : string.Format(AppResources.Pages_SomethingIsInUse, AppResources.Pages_FGas_JobTitle), AppResources.App_Alert_Cancel);
            }
            else
            {
                // This is a soft delete: the row is flagged and saved rather than removed.
                core.Job.Deleted = true;
                GTO.Database.Save(core.Job);
                // Sends the refresh message this view model subscribed to, so the list rebinds
                // without the deleted job.
                MessagingCenter.Send<object>(new object(), RefreshMessage);
                GTO.Sync.Background.InvokeSyncIfAutoSyncEnabled();
            }
            IsBusy = false;
        }));

        /// <summary>
        /// Returns the later of the two dates. The HashSet merges them when they are equal, and Max
        /// picks the larger value otherwise.
        /// </summary>
        private DateTime MaxDateUTC(DateTime one, DateTime two)
        {
            HashSet<DateTime> dates = new System.Collections.Generic.HashSet<DateTime>
            {
                one,
                two
            };

            return dates.Max();
        }

        System.Windows.Input.ICommand _searchCommand;
        public System.Windows.Input.ICommand SearchCommand => _searchCommand ?? (_searchCommand = new Xamarin.Forms.Command<string>(async text =>
        {
            IsBusy = true;
            await Search(text);
            IsBusy = false;
        }));

        private async Task Search(string text)
        {
            // A null, empty or whitespace-only term clears the filter instead of matching
            // everything.
            if (!string.IsNullOrWhiteSpace(text))
            {
                currentSearchTerm = text;
                IEnumerable<JobGroup> res = null;
                // Case-insensitive substring match on work order number, customer name, store code
                // and location name. The non-short-circuit | evaluates all four. Only the
                // date-filtered _jobsList is searched.
                res = _jobsList.Where(n => n.ClientWorkOrderNumber.ToUpperInvariant().Contains(text.ToUpperInvariant()) |
                                              n.CustomerName.ToUpperInvariant().Contains(text.ToUpperInvariant()) |
                                              n.StoreCode.ToUpperInvariant().Contains(text.ToUpperInvariant()) |
                                              n.LocationName.ToUpperInvariant().Contains(text.ToUpperInvariant()));
                _filteredjobList = Group(Order(res));
                ResetJobsList(_filteredjobList);
            }
            else
            {
                currentSearchTerm = string.Empty;
                ResetJobsList(_unfilteredjobList);
            }
        }

        ICommand _helpTapped;
        public ICommand HelpTapped => _helpTapped ?? (_helpTapped = new Command(async () =>
        {
            IsBusy = true;
            // Opens the help web page for the job list.
            await Navigation.PushAsync(new Web(WebUrl.FGas_JobList, GTO));
            IsBusy = false;
        }));
        #endregion

        /// <summary>
        /// Starts as true until InitModels sets it from the comms check.
        /// </summary>
        public bool AllowAddAndEdit
        {
            get => allowaddandedit;
            set => SetProperty(ref allowaddandedit, value);
        }
    }
}
