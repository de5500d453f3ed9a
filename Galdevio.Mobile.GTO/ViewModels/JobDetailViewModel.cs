/*
 * Edits one refrigerant job and, when it is completed, queues a payload for an external system.
 * InitModels must run after construction: it loads the job, its location and customer, the newest
 * non-deleted payload, the job type and the first non-deleted permission record, all keyed by the
 * GUIDs passed in. Completed writes through to Job.Completed and shows the signature pad only when
 * permissions allow it. SaveJob validates the job, shrinks the signature, fixes the on-site and
 * completion dates, then calls SaveOrReturnErrorMessage, which saves the job and adds a payload
 * record when comms are configured. Any validation message is shown in an alert and the page stays
 * open.
 */
using Galdevio.Mobile.GTO.Data.Models;
using Galdevio.Mobile.GTO.Data.Models.OtherTables;
using Galdevio.Mobile.GTO.Data.Models.StaticTables;
using Galdevio.Mobile.GTO.Interfaces;
using Galdevio.Mobile.GTO.Interfaces.ICore;
using Galdevio.Mobile.GTO.Interfaces.ViewModels;
using Galdevio.Mobile.GTO.Models.Core;
using Galdevio.Mobile.GTO.Models.ExternalComms;
using Galdevio.Mobile.GTO.Views.PopUps;
using Galdevio.Mobile.Locale;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace Galdevio.Mobile.GTO.ViewModels
{
    public class JobDetailViewModel : BaseViewModel, IBaseViewModel
    {
        #region Properties
        ClientRefrigerantJob job;
        Location location;
        EndCustomer customer;
        JobType jobtype;
        PayloadData payload;
        bool showsignature;
        EngineerPermission settings;
        bool _completed;

        Guid _jobGuid;
        Guid _locationGuid;

        IGTO GTO;
        IExternalCommsAccess _externalCommsAccess;
        IEquipmentCore _equipmentCore;

        public ClientRefrigerantJob Job { set { SetProperty(ref job, value); } get { return job; } }
        public Location Location { set { SetProperty(ref location, value); } get { return location; } }
        public EndCustomer Customer { set { SetProperty(ref customer, value); } get { return customer; } }
        public JobType JobType { set { SetProperty(ref jobtype, value); } get { return jobtype; } }

        /// <summary>
        /// PayloadResultMessage is derived from Payload, so its change is raised here as well.
        /// </summary>
        public PayloadData Payload { set { SetProperty(ref payload, value); OnPropertyChanged(nameof(PayloadResultMessage)); } get { return payload; } }
        /// <summary>
        /// The view must assign both delegates before SaveJob runs, because SaveJob calls them
        /// without checking for null.
        /// </summary>
        public Func<Task<string>> SignatureFromStream { get; set; }
        public Func<Task<bool>> SignatureHasStrokes { get; set; }

        public string PayloadResultMessage { get { return Payload?.ResultMessage ?? string.Empty; } }

        public bool ShowSignature { get { return showsignature; } set { SetProperty(ref showsignature, value); } }
        public EngineerPermission Permissions { get { return settings; } set { SetProperty(ref settings, value); } }

        public bool Completed
        {
            get { return _completed; }
            set
            {
                // This reads Job and Permissions, so both must be loaded before Completed is first
                // set. InitModels sets Permissions just before it assigns Completed.
                SetProperty(ref _completed, value);
                Job.Completed = value;

                ShowSignature = (value && Permissions.AllowSignature);
            }
        }
        #endregion

        #region Constructor

        public JobDetailViewModel(Guid jobGuid, Guid locationGuid, IGTO gTO, IExternalCommsAccess externalCommsAccess, IEquipmentCore equipmentCore) : base()
        {
            GTO = gTO;
            _externalCommsAccess = externalCommsAccess;
            _jobGuid = jobGuid;
            _locationGuid = locationGuid;
            _equipmentCore = equipmentCore;
        }

        public async Task InitModels()
        {
            IsBusy = true;
            Job = GTO.Database.Get<ClientRefrigerantJob>(x => x.LocalGuid.Equals(_jobGuid));
            Location = GTO.Database.Get<Location>(x => x.LocalGuid.Equals(_locationGuid));
            Customer = GTO.Database.Get<EndCustomer>(x => x.LocalGuid.Equals(Location.EndCustomer_Guid));
            // Ordering on LocalID.Equals(0) puts rows with a nonzero LocalID first, and the newest
            // of those comes first. For example, LocalIDs 0, 3 and 7 give 7, while a row with
            // LocalID 0 is chosen only if it is the sole match.
            Payload = GTO.Database
                .GetList<PayloadData>(x => x.ClientRefrigerantJob_Guid.Equals(_jobGuid) && !x.Deleted)
                .OrderBy(x => x.LocalID.Equals(0))
                .ThenByDescending(x => x.LocalID)
                .FirstOrDefault();

            JobType = GTO.Database.Get<JobType>(x => x.ServerID.Equals(Job.JobTypeKey));
            Permissions = GTO.Database.Get<EngineerPermission>(x => !x.Deleted);
            Completed = Job.Completed;

            // A job that was already completed when loaded keeps the signature pad hidden, even
            // though the Completed setter may have turned it on.
            if (Completed)
            {
                ShowSignature = false;
            }

            Subscribe();
            IsBusy = false;
        }
        public void Subscribe()
        { }
        public void Unsubscribe()
        { }
        #endregion

        #region Commands
        ICommand _saveJob;
        ICommand _openAddress;
        ICommand _helpTapped;

        public ICommand SaveJob => _saveJob ?? (_saveJob = new Command(async () =>
        {
            IsBusy = true;

            var validate = await Job.IsValid();
            if (string.IsNullOrEmpty(validate))
            {
                // With no strokes, the signature becomes an empty string, which replaces any
                // signature stored earlier.
                Job.SignatureBase64 = ((await SignatureHasStrokes()) == true)
                    ? await ResizeImageReturnBase64(await SignatureFromStream())
                    : string.Empty;

                //If not already set, set on site date and completed date to now
                var minDate = new DateTime(1900, 1, 1);
                // Both DateTime.MinValue and 1900-01-01 count as an unset date.
                if (Job.DateOnSiteUTC == DateTime.MinValue || Job.DateOnSiteUTC == minDate)
                {
                    Job.DateOnSiteUTC = DateTime.UtcNow;
                }
                if (Job.Completed && (Job.DateCompletedUTC == DateTime.MinValue || Job.DateCompletedUTC == minDate))
                {
                    Job.DateCompletedUTC = DateTime.UtcNow;
                }
                // Reopening a job clears its completion date back to DateTime.MinValue.
                if (!Job.Completed)
                {
                    Job.DateCompletedUTC = DateTime.MinValue;
                }
                // The on-site time is kept one minute before completion. For example, on-site
                // 10:05 and completed 10:00 become on-site 09:59.
                if(Job.Completed && Job.DateOnSiteUTC > Job.DateCompletedUTC)
                {
                    Job.DateOnSiteUTC = Job.DateCompletedUTC - new TimeSpan(0, 1, 0);
                };

                // Validation runs again here, after the dates and signature have changed, and an
                // empty result means the job was saved.
                validate = await SaveOrReturnErrorMessage();
                if (string.IsNullOrEmpty(validate))
                {
                    await Navigation.PopAsync();
                }
                else
                {
                    await Application.Current.MainPage.DisplayAlert(AppResources.Pages_FGas_JobIsValidWarning, validate, AppResources.App_Alert_OK);
                }
            }
            else
            {
                await Application.Current.MainPage.DisplayAlert(AppResources.Pages_FGas_JobIsValidWarning, validate, AppResources.App_Alert_OK);
            }
            IsBusy = false;
        }));

        public ICommand OpenAddress => _openAddress ?? (_openAddress = new Command(async () =>
        {
            var addressPopUp = new EnterReferenceView(
                AppResources.Pages_Customer_LocationContectAddressSection
                , Location.GetMapAddress()
                , 0
                , false
                );
            await addressPopUp.Show();
        }));

        /// <summary>
        /// Resizes the image to a width of 250 and then repeatedly cuts the width by 20% until the
        /// Base64 text is 12000 characters or fewer, for example 250, 200, 160, 128. Each pass
        /// resizes the previous output rather than the original image. Blank input is returned
        /// unchanged.
        /// </summary>
        private async Task<string> ResizeImageReturnBase64(string signatureBase64)
        {
            if (string.IsNullOrWhiteSpace(signatureBase64))
            {
                return signatureBase64;
            }

            var maxImageWidth = 250f;
            string transformedimage = signatureBase64;
            var PlatformImageResize = DependencyService.Get<IResize>();

            byte[] fromImage = Convert.FromBase64String(transformedimage);
            transformedimage = Convert.ToBase64String(await PlatformImageResize.Resize(fromImage, maxImageWidth));

            while (transformedimage?.Length > 12000)
            {
                maxImageWidth *= 0.8f;
                fromImage = Convert.FromBase64String(transformedimage);
                transformedimage = Convert.ToBase64String(await PlatformImageResize.Resize(fromImage, maxImageWidth));
            }

            return transformedimage;
        }

        /// <summary>
        /// Returns the validation message, where empty or whitespace means the job was written to
        /// the database. For completed jobs, a payload is built and saved only when the comms
        /// object has Auth and enough data for the Custom JobToExternal action.
        /// </summary>
        public async Task<string> SaveOrReturnErrorMessage()
        {
            string isValidMessage = await Job.IsValid();

            if (string.IsNullOrWhiteSpace(isValidMessage))
            {
                GTO.Database.Save(Job, false);

                if (Job.Completed)
                {
                    var externalComms = await _externalCommsAccess.InitAsync(GTO);
                    if (externalComms.Auth != null && externalComms.IsCommsDataSufficient(ExternalCommsAccess.ModelTypeNames.Custom, ExternalCommsAccess.CustomActionTypes.JobToExternal))
                    {
                        // The first model matching the Custom type and the JobToExternal action
                        // supplies the payload builder and the ServerID stored on the new record.
                        var model = externalComms.Models
                            .Where(m => m.ModelTypeKey == (int)ExternalCommsAccess.ModelTypeNames.Custom && m.ActionType == (int)ExternalCommsAccess.CustomActionTypes.JobToExternal)
                            .FirstOrDefault();
                        var payloadManager = model.Payload;

                        // A separate JobCore is built from the same GUIDs after the job has been
                        // saved, and it feeds the payload builder.
                        var jobCore = await Models.Core.JobCore.InitAsync(_jobGuid, _locationGuid, GTO, _externalCommsAccess, _equipmentCore, false);
                        var payloadString = await payloadManager.JobPayload(jobCore, externalComms.Auth, _equipmentCore, GTO, externalComms);

                        // Each completed save adds a new PayloadData row with a fresh GUID.
                        // InitModels later picks the newest of these rows to show its result
                        // message.
                        var payloadModel = new PayloadData
                        {
                            LocalGuid = Guid.NewGuid(),
                            ClientRefrigerantJob_Guid = Job.LocalGuid,
                            ExternalCommsModelKey = model.ServerID,
                            Payload = payloadString
                        };

                        GTO.Database.Save(payloadModel, false);
                    }
                }
            }

            return isValidMessage;
        }

        public ICommand HelpTapped => _helpTapped ?? (_helpTapped = new Command(async () =>
        {
            IsBusy = true;
            // Opens the web help page for FGas jobs, keeping IsBusy set while the push runs.
            await Navigation.PushAsync(new Pages.Web.Web(Pages.Web.WebUrl.FGas_Job, GTO));
            IsBusy = false;
        }));

        #endregion
    }
}
