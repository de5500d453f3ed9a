/*
 * Loads the equipment linked to one job from the local database, sorts it and groups it by
 * equipment type, and exposes it as a collapsible grouped list that a search term can filter.
 * InitModels must run first: it loads engineer data and external comms, reads the job's completed
 * flag, builds the list and subscribes to the refresh message, which Unsubscribe later removes.
 * Tapping an item shows an action sheet, and the chosen button text selects one of these: view
 * usage, edit equipment, add a cylinder, toggle leak detected or remove. Database changes are
 * followed by the refresh message, which rebuilds the list and reapplies the current search, and
 * by a background sync request. A completed job blocks editing, adding, leak toggling and removal
 * with an alert.
 */
using Galdevio.Mobile.GTO.Helpers;
using Galdevio.Mobile.GTO.Interfaces;
using Galdevio.Mobile.GTO.Interfaces.ICore;
using Galdevio.Mobile.GTO.Interfaces.ViewModels;
using Galdevio.Mobile.GTO.Models.Core;
using Galdevio.Mobile.GTO.Models.Groups;
using Rg.Plugins.Popup.Services;
using SegmentedControl.FormsPlugin.Abstractions;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Galdevio.Mobile.GTO.ViewModels
{
    /// <summary>
    /// Holds the job and location keys given at construction; InitModels fills the remaining state.
    /// </summary>
    public class JobEquipmentViewModel : BaseViewModel, IBaseViewModel
    {
        private Guid job_guid;
        private Guid location_guid;
        /// <summary>
        /// Stays false unless InitModels finds the ClientRefrigerantJob for this job and location;
        /// the refresh handler does not re-read it.
        /// </summary>
        private bool job_completed;

        /// <summary>
        /// Only assigned in Subscribe, so InitModels must run before Unsubscribe or before any
        /// action that sends this message.
        /// </summary>
        private string RefreshMessage;
        private IGTO GTO;
        private IExternalCommsAccess _externalCommsAccess;
        private IEquipmentCore _equipmentCore;

        /// <summary>
        /// The collection bound to the list; every rebuild or search replaces it as a whole rather
        /// than editing it.
        /// </summary>
        internal ObservableCollection<Grouping<string, JobEquipmentGroup>> jobEquipments = new ObservableCollection<Grouping<string, JobEquipmentGroup>>();
        /// <summary>
        /// Full grouped result of the last RebindList, kept so that clearing the search restores it
        /// without a new query.
        /// </summary>
        internal List<Grouping<string, JobEquipmentGroup>> unfilteredJobEquipments = new List<Grouping<string, JobEquipmentGroup>>();
        internal List<Grouping<string, JobEquipmentGroup>> filteredJobEquipments = new List<Grouping<string, JobEquipmentGroup>>();
        /// <summary>
        /// Flat query result that Search filters and that the header tap re-reads.
        /// </summary>
        private List<JobEquipmentGroup> _jobEquipmentList = new List<JobEquipmentGroup>();

        ICommand _groupHeaderTapped;
        ICommand _itemClicked;
        ICommand _addItem;
        ICommand _searchCommand;

        /// <summary>
        /// Remembered so the refresh handler can reapply the same filter after rebinding.
        /// </summary>
        string currentSearchTerm = string.Empty;

        Data.Models.OtherTables.EngineerData settings;

        public JobEquipmentViewModel(Guid jobGuid, Guid locationGuid, IGTO gTO, IExternalCommsAccess externalCommsAccess, IEquipmentCore equipmentCore)
        {
            GTO = gTO;
            _externalCommsAccess = externalCommsAccess;
            _equipmentCore = equipmentCore;

            job_guid = jobGuid;
            location_guid = locationGuid;
        }

        public async Task InitModels()
        {
            IsBusy = true;

            // Takes the non-deleted EngineerData row; AddItem later reads GaldeVioCustomerKey from
            // it.
            EngineerData = GTO.Database.Get<Data.Models.OtherTables.EngineerData>(x => !x.Deleted);
            ExternalComms = await _externalCommsAccess.InitAsync(GTO);

            // Matches on both job and location guid; when no row matches, the job is treated as
            // not completed.
            var jobRefCheck = GTO.Database.Get<Data.Models.ClientRefrigerantJob>(x => !x.Deleted && x.LocalGuid.Equals(job_guid) && x.Location_Guid.Equals(location_guid));
            if (jobRefCheck != null)
            {
                job_completed = jobRefCheck.Completed;
            }

            // The list is built before the refresh subscription, so the first refresh always has
            // data to rebind.
            RebindList();
            Subscribe();

            IsBusy = false;
        }

        void Subscribe()
        {
            RefreshMessage = "RefreshJobViewTabbed";

            // The sender may raise the message off the UI thread, so the handler marshals to the
            // main thread. RebindList resets the display to the unfiltered list, and Search then
            // reapplies any remembered term.
            MessagingCenter.Subscribe<object>(this, RefreshMessage, (sender) =>
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    IsBusy = true;
                    RebindList();
                    IsBusy = false;
                    await Search(currentSearchTerm);
                });
            });
        }

        public void Unsubscribe()
        {
            MessagingCenter.Unsubscribe<object>(this, RefreshMessage);
        }

        /// <summary>
        /// Re-queries the job's equipment, orders and groups it, stores that as the unfiltered list
        /// and shows it.
        /// </summary>
        void RebindList()
        {
            _jobEquipmentList = GTO.Database.GetList<JobEquipmentGroup>(JobCore.ListOfJobEquipmentsQuery(job_guid));
            unfilteredJobEquipments = Group(Order(_jobEquipmentList));
            ResetJobEquipmentList(unfilteredJobEquipments);
        }

        /// <summary>
        /// Being async void, callers do not wait for it; JobEquipments is replaced when
        /// CollapseUnCollapseHeader completes, using the base ListGroupCollapseMode.
        /// </summary>
        async void ResetJobEquipmentList(List<Grouping<string, JobEquipmentGroup>> list)
        {
            JobEquipments = await Utility.CollapseUnCollapseHeader(list, ListGroupCollapseMode);
        }

        /// <summary>
        /// Sorts the JobEquipmentGroup list by EquipmentTypeName, EquipmentName, SerialNumber
        /// </summary>
        List<JobEquipmentGroup> Order(IEnumerable<JobEquipmentGroup> data)
        {
            // Each name passes through PadNumbers, with the length of the longest EquipmentName in
            // data as the width. Max is evaluated inside the key lambda, so it re-enumerates data
            // for each element. With no rows the key selector never runs, so Max is never called
            // on an empty sequence.
            return data.OrderBy(x => x.EquipmentTypeName).ThenBy(x => x.EquipmentName.PadNumbers(data.Max(m => m.EquipmentName.Length))).ThenBy(x => x.SerialNumber).ToList();
        }

        /// <summary>
        /// Groups the JobEquipmentGroup object by EquipmentTypeName
        /// </summary>
        List<Grouping<string, JobEquipmentGroup>> Group(List<JobEquipmentGroup> data)
        {
            // GroupBy keeps groups in order of first appearance, so after Order the groups follow
            // EquipmentTypeName and items keep their sorted order within each group; each Grouping
            // also gets its item count.
            return data.GroupBy(x => x.EquipmentTypeName).Select(x => new Grouping<string, JobEquipmentGroup>(x.Key, x, x.Count(), string.Empty)).ToList();
        }

        public ObservableCollection<Grouping<string, JobEquipmentGroup>> JobEquipments
        {
            get { return jobEquipments; }
            set { SetProperty(ref jobEquipments, value); }
        }

        public ICommand GroupHeaderTapped
        {
            get
            {
                // Rebuilds the groups from a fresh query of the full list, not from the search
                // result. It passes the tapped group and the current collection so
                // CollapseUnCollapseHeader can toggle that header.
                return _groupHeaderTapped ?? (_groupHeaderTapped = new Command<Grouping<string, JobEquipmentGroup>>(async (comandObj) =>
                {
                    IsBusy = true;
                    _jobEquipmentList = GTO.Database.GetList<JobEquipmentGroup>(JobCore.ListOfJobEquipmentsQuery(job_guid));
                    JobEquipments = await Utility.CollapseUnCollapseHeader(Group(Order(_jobEquipmentList)), ListGroupCollapseMode, comandObj, JobEquipments);
                    IsBusy = false;
                }));
            }
        }

        public ICommand ItemClicked
        {
            get
            {
                return _itemClicked ?? (_itemClicked = new Command<JobEquipmentGroup>(async (item) =>
                {
                    // Taps are ignored while the base class blocks list selection.
                    if (ListSelectionBlocked)
                        return;
                    else
                    {
                        IsBusy = true;

                        // Each branch below compares the returned text against these same
                        // expressions, so any change here must be mirrored there. The fourth label
                        // depends on LeakDetectedVisible, e.g. SetNegative plus the leak text when
                        // a leak is currently shown.
                        var values = new[]
                        {
                            Locale.AppResources.App_ActionSheet_View,
                            $"{Locale.AppResources.App_ToolbarItem_Edit} {Locale.AppResources.Pages_Customer_EquipmentListTitle}",
                            Locale.AppResources.Pages_FGas_JobAddCylinderText,
                            (item.LeakDetectedVisible ? Locale.AppResources.Pages_FGas_LeakDetected_SetNegative : Locale.AppResources.Pages_FGas_LeakDetected_SetPositive) + Locale.AppResources.Pages_FGas_LeakDetected
                        };

                        string deleteOption = Locale.AppResources.App_Remove;

                        // When IsOAuthTypeSimPro returns true the destructive button is hidden, so
                        // the removal branch cannot be reached.
                        if (ExternalComms?.Auth?.Base?.IsOAuthTypeSimPro() == true)
                        {
                            deleteOption = null;
                        }

                        // Returns the text of the tapped button; cancel or dismissal matches no
                        // branch and falls through to the selection reset.
                        var action = await App.Current.MainPage.DisplayActionSheet($"{Locale.AppResources.Pages_Customer_EquipmentListTitle} : {item.EquipmentName}", Locale.AppResources.App_Alert_Cancel, deleteOption, values);

                        // Looked up before branching because both the leak toggle and the removal
                        // use it.
                        var leakDetectedRecord = GTO.Database.Get<Data.Models.EquipmentLeakDetected>(x => !x.Deleted && x.ClientRefrigerantJob_Guid.Equals(job_guid) && x.Equipment_Guid.Equals(item.Equipment_Guid));

                        // Viewing usage is allowed even on a completed job.
                        if (action == Locale.AppResources.App_ActionSheet_View)
                        {
                            Views.FGas.GasUsageListView page = new Views.FGas.GasUsageListView(job_guid, item.Equipment_Guid, item.JobEquipmentLink_Guid, GTO, _externalCommsAccess, _equipmentCore);
                            await Navigation.PushAsync(page);
                        }

                        else if (action == Locale.AppResources.Pages_FGas_JobAddCylinderText)
                        {
                            if (!job_completed)
                            {
                                Views.FGas.GasUsageView page = new Views.FGas.GasUsageView(Guid.NewGuid(), job_guid, item.Equipment_Guid, GTO, _externalCommsAccess, _equipmentCore, false);
                                await Navigation.PushAsync(page);
                            }
                            else
                            {
                                await App.Current.MainPage.DisplayAlert(Locale.AppResources.Pages_FGas_JobJobComplete, Locale.AppResources.Pages_FGas_JobCantEditJobComplete, Locale.AppResources.App_Alert_OK);
                            }
                        }
                        else if (action == (item.LeakDetectedVisible ? Locale.AppResources.Pages_FGas_LeakDetected_SetNegative : Locale.AppResources.Pages_FGas_LeakDetected_SetPositive) + Locale.AppResources.Pages_FGas_LeakDetected)
                        {
                            // Toggles by record presence: with no active record a new one is
                            // created, marking a leak; an existing record is soft-deleted,
                            // clearing it.
                            if (!job_completed)
                            {
                                if (leakDetectedRecord == null)
                                {
                                    leakDetectedRecord = new Data.Models.EquipmentLeakDetected()
                                    {
                                        LocalGuid = Guid.NewGuid(),
                                        ClientRefrigerantJob_Guid = job_guid,
                                        Equipment_Guid = item.Equipment_Guid
                                    };
                                }
                                else
                                {
                                    leakDetectedRecord.Deleted = true;
                                }

                                // Save, then refresh the list so LeakDetectedVisible updates, then
                                // request a background sync.
                                GTO.Database.Save(leakDetectedRecord);
                                MessagingCenter.Send<object>(new object(), RefreshMessage);
                                GTO.Sync.Background.InvokeSyncIfAutoSyncEnabled();
                            }
                            else
                            {
                                await App.Current.MainPage.DisplayAlert(Locale.AppResources.Pages_FGas_JobJobComplete, Locale.AppResources.Pages_FGas_JobCantEditJobComplete, Locale.AppResources.App_Alert_OK);
                            }
                        }
                        else if (action == Locale.AppResources.App_Remove)
                        {
                            if (!job_completed)
                            {
                                // Removal is refused while any vessel usage is recorded against
                                // this equipment on the job.
                                if (item.VesselUsageCount > 0)
                                {
                                    await App.Current.MainPage.DisplayAlert(Locale.AppResources.Pages_FGas_JobIsValidWarning, Locale.AppResources.Pages_FGas_CreateJob_GasUsageAssigned, Locale.AppResources.App_Alert_Cancel);
                                }
                                else
                                {
                                    // The leak flag is soft-deleted together with the link so no
                                    // leak record is left for equipment no longer on the job.
                                    if (leakDetectedRecord != null)
                                    {
                                        leakDetectedRecord.Deleted = true;
                                        GTO.Database.Save(leakDetectedRecord);
                                    }

                                    // The link is found by job and equipment guid rather than by
                                    // item.JobEquipmentLink_Guid; each match is soft-deleted, not
                                    // removed.
                                    var jobEquipmentRecord = GTO.Database.Get<Data.Models.JobEquipmentLink>(x => !x.Deleted
                                    && x.ClientRefrigerantJob_Guid.Equals(job_guid) && x.Equipment_Guid.Equals(item.Equipment_Guid));

                                    if (jobEquipmentRecord != null)
                                    {
                                        jobEquipmentRecord.Deleted = true;
                                        GTO.Database.Save(jobEquipmentRecord);
                                    }

                                    MessagingCenter.Send<object>(new object(), RefreshMessage);
                                    GTO.Sync.Background.InvokeSyncIfAutoSyncEnabled();
                                }
                            }
                            else
                            {
                                await App.Current.MainPage.DisplayAlert(Locale.AppResources.Pages_FGas_JobJobComplete, Locale.AppResources.Pages_FGas_JobCantEditJobComplete, Locale.AppResources.App_Alert_OK);
                            }
                        }
                        else if (action == $"{Locale.AppResources.App_ToolbarItem_Edit} {Locale.AppResources.Pages_Customer_EquipmentListTitle}")
                        {
                            if (!job_completed)
                            {
                                Views.Customer.EquipmentView page = new Views.Customer.EquipmentView(item.Equipment_Guid, location_guid, GTO, _equipmentCore, _externalCommsAccess, job_guid, item.JobEquipmentLink_Guid);
                                await Navigation.PushAsync(page);
                            }
                            else
                            {
                                await App.Current.MainPage.DisplayAlert(Locale.AppResources.Pages_FGas_JobJobComplete, Locale.AppResources.Pages_FGas_JobCantEditJobComplete, Locale.AppResources.App_Alert_OK);
                            }
                        }
                        // Runs after every outcome, including cancel, so the list can be selected
                        // again.
                        ResetListSelectionMode();
                        IsBusy = false;
                    }

                }));
            }
        }

        public ICommand AddItem
        {
            get
            {
                return _addItem ?? (_addItem = new Command(async () =>
                {
                    if (!job_completed)
                    {
                        var values = new[]
                        {
                            $"{Locale.AppResources.Pages_Customer_EquipmentListAddEquipmentTitle} {Locale.AppResources.App_To} {Locale.AppResources.Pages_FGas_JobTitle}",
                            $"{Locale.AppResources.App_ActionSheet_Add} {Locale.AppResources.Pages_FGas_GasUsageGasUsageSection} ({Locale.AppResources.App_Grouped})"
                        };

                        var action = string.Empty;

                        // The choice sheet appears only when GaldeVioCustomerKey equals 27;
                        // otherwise action is preset to the first option, which leads straight to
                        // the equipment list.
                        if(EngineerData.GaldeVioCustomerKey == 27)
                        {
                            action = await App.Current.MainPage.DisplayActionSheet(Locale.AppResources.App_Action, Locale.AppResources.App_Alert_Cancel, null, values);
                        }
                        else
                        {
                            action = $"{Locale.AppResources.Pages_Customer_EquipmentListAddEquipmentTitle} {Locale.AppResources.App_To} {Locale.AppResources.Pages_FGas_JobTitle}";
                        }

                        if (action == $"{Locale.AppResources.Pages_Customer_EquipmentListAddEquipmentTitle} {Locale.AppResources.App_To} {Locale.AppResources.Pages_FGas_JobTitle}")
                        {
                            // Passing job_guid lets the equipment list work in the context of this
                            // job.
                            Views.Customer.EquipmentListView page = new Views.Customer.EquipmentListView(location_guid, GTO, _externalCommsAccess, _equipmentCore, job_guid);
                            await Navigation.PushAsync(page);
                        }
                        else if (action == $"{Locale.AppResources.App_ActionSheet_Add} {Locale.AppResources.Pages_FGas_GasUsageGasUsageSection} ({Locale.AppResources.App_Grouped})")
                        {
                            // Unlike the per-item cylinder option, this passes Guid.Empty as the
                            // equipment and true as the last argument.
                            Views.FGas.GasUsageView page = new Views.FGas.GasUsageView(Guid.NewGuid(), job_guid, Guid.Empty, GTO, _externalCommsAccess, _equipmentCore, true);
                            await Navigation.PushAsync(page);
                        }
                    }
                    else
                    {
                        await App.Current.MainPage.DisplayAlert(Locale.AppResources.Pages_FGas_JobJobComplete, Locale.AppResources.Pages_FGas_JobCantEditJobComplete, Locale.AppResources.App_Alert_OK);
                    }
                }));
            }
        }

        public ICommand SearchCommand
        {
            get
            {
                // The search text arrives as the command parameter.
                return _searchCommand ?? (_searchCommand = new Command<string>(async (text) =>
                {
                    IsBusy = true;
                    await Search(text);
                    IsBusy = false;
                }));
            }
        }

        async Task Search(string text)
        {
            // Null, empty or whitespace-only text clears the filter.
            if (!string.IsNullOrWhiteSpace(text))
            {
                currentSearchTerm = text;
                // Case-insensitive substring match on name or serial number, e.g. "pump" matches
                // an EquipmentName of "Pump 2".
                var query = _jobEquipmentList.Where(n => n.EquipmentName.ToUpperInvariant().Contains(text.ToUpperInvariant())
                      | n.SerialNumber.ToUpperInvariant().Contains(text.ToUpperInvariant()));
                // Filters the last queried flat list, then orders and groups it the same way as
                // the full list.
                filteredJobEquipments = Group(Order(query));
                ResetJobEquipmentList(filteredJobEquipments);
            }
            else
            {
                currentSearchTerm = string.Empty;
                // Shows the stored unfiltered groups without querying again.
                ResetJobEquipmentList(unfilteredJobEquipments);
            }
        }

        public Data.Models.OtherTables.EngineerData EngineerData
        {
            get { return settings; }
            set { SetProperty(ref settings, value); }
        }

        /// <summary>
        /// Set by InitModels and read by ItemClicked to decide whether the remove button is shown.
        /// </summary>
        public IExternalCommsAccess ExternalComms
        {
            get; set;
        }
    }
}
