/*
 * Loads or starts a work order for a site, lets the person pick its job type, customer and site,
 * and saves it through JobCore, linking any equipment the caller passed in. InitModels does its
 * work once per view model. It reads the job types and looks up the job by its guid, builds a new
 * job when none is stored, and resolves the site and the customer behind it. It then subscribes to
 * the picker messages. The customer and site handlers, together with SetLocation, keep Customer,
 * Location and Job.Location_Guid in step. SaveJob validates the job, asks before creating it,
 * saves it, adds the equipment link if it is missing, starts background sync and closes the page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Galdevio.Mobile.GTO.Data.Models;
using Galdevio.Mobile.GTO.Data.Models.OtherTables;
using Galdevio.Mobile.GTO.Data.Models.StaticTables;
using Galdevio.Mobile.GTO.Interfaces;
using Galdevio.Mobile.GTO.Interfaces.ICore;
using Galdevio.Mobile.GTO.Interfaces.ViewModels;
using Galdevio.Mobile.GTO.Models.Core;
using Galdevio.Mobile.GTO.Pages.Web;
using Galdevio.Mobile.GTO.Views.Customer;
using Galdevio.Mobile.Locale;
using Xamarin.Forms;

namespace Galdevio.Mobile.GTO.ViewModels
{
    /// <summary>
    /// Creates or edits a job (CreatJobView): work-order reference, job type, description and the site, picked through
    /// CustomerListView and LocationListView in "for job" mode; an equipment handed in by the caller is linked to the job.
    /// Saved through JobCore.
    /// </summary>
    public class CreateJobViewModel : BaseViewModel, IBaseViewModel
    {
        /// <summary>
        /// These are the message names under which picked customers and sites arrive; Subscribe and
        /// Unsubscribe must use the same names, or the handlers stay registered or never fire.
        /// </summary>
        private const string CustomerSelectedMessage = "CreateJobCustomerSelected";
        private const string LocationSelectedMessage = "CreateJobLocationSelected";

        /// <summary>
        /// Never empty after construction: an empty job guid means a new job and gets a fresh guid,
        /// so the load, the save and the link queries all key on one value.
        /// </summary>
        private readonly Guid _jobGuid;
        private readonly Guid _locationGuid;
        private readonly Guid _equipmentGuid;
        private readonly IGTO GTO;
        private readonly IExternalCommsAccess _externalCommsAccess;
        private readonly IEquipmentCore _equipmentCore;

        private ClientRefrigerantJob job;
        private EndCustomer customer;
        private Location location;
        private List<JobType> jobTypeList;
        private JobType selectedJobType;
        /// <summary>
        /// Set only when the caller passed a non-empty equipment guid; its presence locks the site.
        /// </summary>
        private IEquipmentCore equipment;
        private bool isNewJob;
        private bool canChangeSite = true;
        private ICommand _jobTypeSelected;
        private ICommand _selectCustomer;
        private ICommand _selectSite;
        private ICommand _saveJob;
        private ICommand _helpTapped;

        public CreateJobViewModel(Guid jobGuid, Guid locationGuid, Guid equipmentGuid, IGTO gTO, IExternalCommsAccess externalCommsAccess, IEquipmentCore equipmentCore)
        {
            GTO = gTO;
            _externalCommsAccess = externalCommsAccess;
            _equipmentCore = equipmentCore;
            _jobGuid = Guid.Empty.Equals(jobGuid) ? Guid.NewGuid() : jobGuid;
            _locationGuid = locationGuid;
            _equipmentGuid = equipmentGuid;
        }

        public ClientRefrigerantJob Job { get => job; set => SetProperty(ref job, value); }

        public EndCustomer Customer { get => customer; set => SetProperty(ref customer, value); }

        public Location Location { get => location; set => SetProperty(ref location, value); }

        public List<JobType> JobTypeList { get => jobTypeList; set => SetProperty(ref jobTypeList, value); }

        public JobType SelectedJobType { get => selectedJobType; set => SetProperty(ref selectedJobType, value); }

        /// <summary>The equipment the job is created for, if the caller named one.</summary>
        public IEquipmentCore Equipment
        {
            get => equipment;
            // HasEquipment is computed from Equipment, so its change is raised here for the
            // binding to refresh.
            set { SetProperty(ref equipment, value); OnPropertyChanged(nameof(HasEquipment)); }
        }

        public bool HasEquipment => Equipment != null;

        public bool IsNewJob
        {
            get => isNewJob;
            // SaveButtonText is computed from IsNewJob, so its change is raised here as well.
            set { SetProperty(ref isNewJob, value); OnPropertyChanged(nameof(SaveButtonText)); }
        }

        /// <summary>The site stays fixed once equipment of that site is (or is to be) linked to the job.</summary>
        public bool CanChangeSite { get => canChangeSite; set => SetProperty(ref canChangeSite, value); }

        public string SaveButtonText => IsNewJob ? AppResources.Pages_FGas_CreateJobCreateButtonText : AppResources.Pages_FGas_CreateJobButtonUpdateText;

        public async Task InitModels()
        {
            // The page shows again after the customer and site pickers: keep what was typed.
            if (Job != null)
            {
                return;
            }

            IsBusy = true;

            JobTypeList = GTO.Database.GetList<JobType>().OrderBy(x => x.JobTypeName).ToList();

            // A soft-deleted job counts as missing, so its guid is reused for a new record.
            var existing = GTO.Database.Get<ClientRefrigerantJob>(x => x.LocalGuid.Equals(_jobGuid) && !x.Deleted);
            IsNewJob = existing == null;
            // A new job starts on the site the caller gave; an empty location guid leaves it
            // without a site.
            Job = existing ?? new ClientRefrigerantJob { LocalGuid = _jobGuid, Location_Guid = _locationGuid };
            Title = IsNewJob ? AppResources.Pages_FGas_CreateJobCreateTitle : AppResources.Pages_FGas_CreateJobEditTitle;

            // When no job type carries the job's key, SelectedJobType stays null.
            SelectedJobType = JobTypeList.FirstOrDefault(x => x.ServerID == Job.JobTypeKey);
            // Passing the site through SetLocation also fills Customer from the site's
            // EndCustomer_Guid.
            SetLocation(GTO.Database.Get<Location>(x => x.LocalGuid.Equals(Job.Location_Guid)));

            if (!Guid.Empty.Equals(_equipmentGuid))
            {
                // Uses the job's own site guid rather than the caller's location guid, and the two
                // can differ for an existing job.
                Equipment = await _equipmentCore.InitAsync(_equipmentGuid, Job.Location_Guid, GTO);
            }

            // The site is locked when equipment is being linked now or the job already has a live
            // equipment link. For example, one non-deleted link gives a count of 1, so
            // CanChangeSite is false.
            CanChangeSite = !HasEquipment
                && GTO.Database.GetCount<JobEquipmentLink>(x => !x.Deleted && x.ClientRefrigerantJob_Guid.Equals(_jobGuid)) == 0;

            // Subscribing after Job exists means SetLocation inside the handlers always has a job
            // to write to; the early return above keeps this to a single subscription.
            Subscribe();
            IsBusy = false;
        }

        private void Subscribe()
        {
            // The handlers change bound properties, so they run on the main thread.
            MessagingCenter.Subscribe<EndCustomer>(this, CustomerSelectedMessage, item => Device.BeginInvokeOnMainThread(() =>
            {
                // Picking the customer already shown keeps the site; a different customer clears
                // it, because the old site belongs to someone else.
                if (Customer?.LocalGuid != item.LocalGuid)
                {
                    Customer = item;
                    SetLocation(null);
                }
            }));
            MessagingCenter.Subscribe<Location>(this, LocationSelectedMessage, item => Device.BeginInvokeOnMainThread(() => SetLocation(item)));
        }

        public void Unsubscribe()
        {
            MessagingCenter.Unsubscribe<EndCustomer>(this, CustomerSelectedMessage);
            MessagingCenter.Unsubscribe<Location>(this, LocationSelectedMessage);
        }

        private void SetLocation(Location item)
        {
            Location = item;
            // Clearing the site also empties the job's site guid, so the job never keeps a site
            // that is no longer shown.
            Job.Location_Guid = item?.LocalGuid ?? Guid.Empty;
            // A site that belongs to another customer pulls in that customer, so the pair stays
            // consistent; a null site leaves Customer alone.
            if (item != null && Customer?.LocalGuid != item.EndCustomer_Guid)
            {
                Customer = GTO.Database.Get<EndCustomer>(x => x.LocalGuid.Equals(item.EndCustomer_Guid));
            }
        }

        public ICommand JobTypeSelected => _jobTypeSelected ?? (_jobTypeSelected = new Command<JobType>(item =>
        {
            SelectedJobType = item;
            // A cleared choice stores 0 as the key.
            Job.JobTypeKey = item?.ServerID ?? 0;
        }));

        public ICommand SelectCustomer => _selectCustomer ?? (_selectCustomer = new Command(async () =>
        {
            // Picking is refused while the site is locked or a load or save is running.
            if (!CanChangeSite || IsBusy)
            {
                return;
            }

            await Navigation.PushAsync(new CustomerListView(AppResources.Pages_Customer_Customer_CustomerListTitle, GTO, _externalCommsAccess, _equipmentCore, true, null, false));
        }));

        public ICommand SelectSite => _selectSite ?? (_selectSite = new Command(async () =>
        {
            if (!CanChangeSite || IsBusy)
            {
                return;
            }

            // Sites are listed per customer, so a customer must be chosen first.
            if (Customer == null)
            {
                await Application.Current.MainPage.DisplayAlert(AppResources.Pages_FGas_CreateJobIsValidTitle, AppResources.Pages_FGas_CreateJobNoCustomerOrSiteText, AppResources.App_Alert_OK);
                return;
            }

            await Navigation.PushAsync(new LocationListView(Customer.LocalGuid, GTO, _externalCommsAccess, _equipmentCore, true));
        }));

        public ICommand SaveJob => _saveJob ?? (_saveJob = new Command(async () =>
        {
            IsBusy = true;

            // Copies the shown job type into the job before validation, however SelectedJobType
            // was set; no selection gives 0.
            Job.JobTypeKey = SelectedJobType?.ServerID ?? 0;
            var message = await Job.IsValid();

            // Only a valid new job asks for confirmation; cancelling leaves nothing saved and the
            // page open.
            if (string.IsNullOrWhiteSpace(message) && IsNewJob
                && !await Application.Current.MainPage.DisplayAlert(AppResources.Pages_FGas_CreateJobPromptTitle, AppResources.Pages_FGas_CreateJobPromptText, AppResources.Pages_FGas_CreateJobCreateButtonText, AppResources.App_Alert_Cancel))
            {
                IsBusy = false;
                return;
            }

            if (string.IsNullOrWhiteSpace(message))
            {
                // Saves through a JobCore built for the job's guid and site, with the edited
                // record set on it so the page's values are the ones written.
                var core = await JobCore.InitAsync(Job.LocalGuid, Job.Location_Guid, GTO, _externalCommsAccess, _equipmentCore);
                core.SetJob(Job);
                message = await core.SaveOrReturnErrorMessage();
            }

            // A single alert shows either the validation message or the save error, and in both
            // cases the page stays open.
            if (!string.IsNullOrWhiteSpace(message))
            {
                await Application.Current.MainPage.DisplayAlert(AppResources.Pages_FGas_CreateJobIsValidTitle, message, AppResources.App_Alert_OK);
                IsBusy = false;
                return;
            }

            // The link is added only when no live link already joins this job to this equipment,
            // so saving twice creates no duplicate.
            if (HasEquipment && GTO.Database.GetCount<JobEquipmentLink>(x => !x.Deleted
                    && x.ClientRefrigerantJob_Guid.Equals(Job.LocalGuid) && x.Equipment_Guid.Equals(_equipmentGuid)) == 0)
            {
                GTO.Database.Save(new JobEquipmentLink { LocalGuid = Guid.NewGuid(), ClientRefrigerantJob_Guid = Job.LocalGuid, Equipment_Guid = _equipmentGuid });
            }

            // Once saved, the job is no longer new, so a later save does not prompt again.
            IsNewJob = false;
            GTO.Sync.Background.InvokeSyncIfAutoSyncEnabled();
            await Navigation.PopAsync();
            IsBusy = false;
        }));

        /// <summary>
        /// Hides the base HelpTapped and opens the job-creation help page.
        /// </summary>
        public new ICommand HelpTapped => _helpTapped ?? (_helpTapped = new Command(async () =>
        {
            IsBusy = true;
            await Navigation.PushAsync(new Web(WebUrl.FGas_CreateJob, GTO));
            IsBusy = false;
        }));
    }
}
