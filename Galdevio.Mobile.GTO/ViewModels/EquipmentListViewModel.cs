/*
 * Backs a screen that lists the equipment at one location, optionally while a job is open.
 * InitModels must run first. It initialises external comms, loads permissions and the location,
 * then reads equipment from the database, orders it and groups it by first letter. It also
 * subscribes to a refresh message named after the top page's type. Search filters the cached list
 * by name or description and publishes the result through ResetEquipmentsList. Tapping an item
 * either links it to the job and goes back, or opens job creation. The add and edit commands are
 * gated by the engineer's permissions.
 */
using Galdevio.Mobile.GTO.Data.Models;
using Galdevio.Mobile.GTO.Data.Models.OtherTables;
using Galdevio.Mobile.GTO.Helpers;
using Galdevio.Mobile.GTO.Interfaces;
using Galdevio.Mobile.GTO.Interfaces.ICore;
using Galdevio.Mobile.GTO.Models.Core;
using Galdevio.Mobile.GTO.Pages.Web;
using Galdevio.Mobile.GTO.ViewModels;
using Galdevio.Mobile.GTO.Views.Customer;
using Galdevio.Mobile.GTO.Views.FGas;
using Galdevio.Mobile.Locale;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using Xamarin.Forms;

namespace Galdevio.Mobile.GTO.ViewModels
{
    public class EquipmentListViewModel : BaseViewModel, Interfaces.ViewModels.IBaseViewModel
    {
        #region Fileds
        /// <summary>
        /// _job_guid is Guid.Empty when no job was given. ItemClicked uses that to choose between
        /// linking the equipment and creating a job.
        /// </summary>
        private Guid _job_guid, _location_guid;
        private string _editIcon = "\uf304";
        private string RefreshMessage;
        private IGTO GTO;
        private IExternalCommsAccess _externalCommsAccess;
        private IEquipmentCore _equipmentCore;
        public bool isEdititing, isAddEditVisible;
        private string currentSearchTerm = string.Empty;
        private Equipment selectedItem;
        private List<Equipment> equipmentsList = new List<Equipment>();
        private ObservableCollection<Grouping<string, Equipment>> equipments = new ObservableCollection<Grouping<string, Equipment>>();
        private List<Grouping<string, Equipment>> unfilteredequipmnets = new List<Grouping<string, Equipment>>();
        private List<Grouping<string, Equipment>> filteredequipments = new List<Grouping<string, Equipment>>();
        private ICommand _groupHeaderTapped, _itemClicked, _editSelected, _addItem, _searchCommand, _helpTapped;
        private IExternalCommsAccess externalComms;
        private EngineerPermission settings;
        private Location location;
        #endregion
        #region Contructor
        /// <summary>
        /// The job parameter defaults to new Guid(), which is Guid.Empty, meaning the list is not
        /// tied to a job.
        /// </summary>
        public EquipmentListViewModel(Guid location, IGTO gTO, IExternalCommsAccess externalCommsAccess, IEquipmentCore equipmentCore, Guid job = new Guid())
        {
            GTO = gTO;
            _externalCommsAccess = externalCommsAccess;
            _location_guid = location;
            _job_guid = job;
            _equipmentCore = equipmentCore;
        }
        #endregion
        #region Loaders
        /// <summary>
        /// The order of steps matters: ExternalComms must be set before RebindList, because Order
        /// calls ExternalComms.ThereAreExternalModels and would fail on a null value.
        /// </summary>
        public async System.Threading.Tasks.Task InitModels()
        {
            IsBusy = true;
            ExternalComms = await _externalCommsAccess.InitAsync(GTO);
            Permissions = GTO.Database.Get<EngineerPermission>(x => !x.Deleted);
            Location = GTO.Database.Get<Location>(x => x.LocalGuid.Equals(_location_guid));
            // Add and edit are hidden only for SimPro OAuth auth. A null anywhere in the chain
            // compares unequal to true, so the controls stay visible.
            if(ExternalComms?.Auth?.Base?.IsOAuthTypeSimPro() == true)
            {
                IsAddEditVisible = false;
            }
            else
            {
                IsAddEditVisible = true;
            }
            RebindList();
            Subscribe();
            IsBusy = false;
        }
        private void Subscribe()
        {
            // The name is "Refresh" plus the type name of the last page on the navigation stack; a
            // top page of type Foo gives "RefreshFoo", and an empty stack gives plain "Refresh".
            // It is stored so Unsubscribe removes the same name.
            RefreshMessage = "Refresh" + Navigation.NavigationStack.LastOrDefault()?.GetType()?.Name;
            MessagingCenter.Subscribe<object>(this, RefreshMessage, sender =>
            {
                // The reload updates bound collections, so it runs on the main thread. It then
                // reapplies currentSearchTerm so an active filter survives the refresh.
                Device.BeginInvokeOnMainThread(async () =>
                {
                    IsBusy = true;
                    RebindList();
                    IsBusy = false;
                    await Search(currentSearchTerm);
                });
            });
        }
        /// <summary>
        /// Removes the subscription made in Subscribe; until it is called, MessagingCenter keeps
        /// calling this instance's handler.
        /// </summary>
        public void Unsubscribe()
        {
            MessagingCenter.Unsubscribe<object>(this, RefreshMessage);
        }
        /// <summary>
        /// Reloads from the database and caches the ordered, grouped result in
        /// unfilteredequipmnets, so clearing the search can restore it without another query.
        /// </summary>
        private void RebindList()
        {
            equipmentsList = GTO.Database.GetList<Equipment>(EquipmentCore.ListOfEquipmentQuery(_location_guid, _job_guid));
            unfilteredequipmnets = Group(Order(equipmentsList));
            ResetEquipmentsList(unfilteredequipmnets);
        }
        #endregion
        #region Relational Properties
        public bool IsEditing
        {
            get => isEdititing;
            set => SetProperty(ref isEdititing, value);
        }

        public bool IsAddEditVisible
        {
            get => isAddEditVisible;
            set => SetProperty(ref isAddEditVisible, value);
        }
        public string EditIcon
        {
            get => _editIcon;
            set => SetProperty(ref _editIcon, value);
        }
        public Equipment SelectedItem
        {
            get => selectedItem;
            set => SetProperty(ref selectedItem, value);
        }
        #endregion
        #region Collection
        /// <summary>
        /// Reloads and regroups from the database rather than using the cache, then lets
        /// Utility.CollapseUnCollapseHeader toggle the tapped group against the current Equipments.
        /// </summary>
        public ICommand GroupHeaderTapped => _groupHeaderTapped ?? (_groupHeaderTapped = new Xamarin.Forms.Command<Grouping<string, Equipment>>(async (comandObj) =>
        {
            IsBusy = true;
            equipmentsList = GTO.Database.GetList<Equipment>(EquipmentCore.ListOfEquipmentQuery(_location_guid, _job_guid));
            Equipments = await Utility.CollapseUnCollapseHeader(Group(Order(equipmentsList)), ListGroupCollapseMode, comandObj, Equipments);
            IsBusy = false;
        }));
        public ICommand ItemClicked => _itemClicked ?? (_itemClicked = new Xamarin.Forms.Command<Equipment>(async item =>
        {
            // Taps are ignored while selection is blocked, and IsBusy is left unchanged.
            if (ListSelectionBlocked)
                return;
            IsBusy = true;
            // With a job, saving a JobEquipmentLink attaches the tapped equipment to that job, and
            // the page then returns to the previous one.
            if (!Guid.Empty.Equals(_job_guid))
            {
                var link = new JobEquipmentLink { Equipment_Guid = item.LocalGuid, ClientRefrigerantJob_Guid = _job_guid };
                GTO.Database.Save(link, false);
                await Navigation.PopAsync();
            }
            else if (!ExternalComms.IsCommsDataSufficient(ExternalCommsAccess.ModelTypeNames.Custom, ExternalCommsAccess.CustomActionTypes.ListToCreateJob))
            {
                // Without a job, job creation opens only when the comms data is not sufficient for
                // ListToCreateJob and the user is not CFM-only. A null Permissions counts as not
                // CFM-only.
                if (Permissions?.CFMOnly != true)
                {
                    await Navigation.PushAsync(new CreatJobView(_job_guid, _location_guid, GTO, _externalCommsAccess, _equipmentCore, item.LocalGuid));
                }
            }
            // The selection mode is reset on every path that gets past the blocked check.
            ResetListSelectionMode();
            IsBusy = false;
        }));
        public ICommand EditSelected => _editSelected ?? (_editSelected = new Xamarin.Forms.Command<Equipment>(async (item) =>
        {
            IsBusy = true;
            // A null Permissions counts as no edit right and shows the permission alert.
            if (Permissions?.AllowEquipmentEdit == true)
            {
                await Navigation.PushAsync(new EquipmentView(item.LocalGuid, _location_guid, GTO, _equipmentCore, ExternalComms));
            }
            else
            {
                await Application.Current.MainPage.DisplayAlert(AppResources.Pages_Customer_EquipmentListPermissionTitle, AppResources.Pages_Customer_EquipmentListPermissionText, AppResources.App_Alert_OK);
            }
            IsBusy = false;
        }));
        public ICommand AddItem => _addItem ?? (_addItem = new Command(async () =>
        {
            if (CanAddEquipment())
            {
                // The bulk option is the same title with the bulk label in parentheses. The
                // response is compared with these exact strings, so cancelling or dismissing
                // matches neither and does nothing.
                var buttons = new[] { AppResources.Pages_Customer_EquipmentListAddEquipmentTitle, $"{AppResources.Pages_Customer_EquipmentListAddEquipmentTitle} ({AppResources.App_Bulk})" };
                var response = await Application.Current.MainPage.DisplayActionSheet(AppResources.App_ActionSheet_Add, AppResources.App_ActionSheet_Cancel, null, buttons);
                if (response == AppResources.Pages_Customer_EquipmentListAddEquipmentTitle)
                {
                    // A fresh Guid becomes the identity of the new equipment record. Here the
                    // uninitialised _externalCommsAccess is passed, not ExternalComms.
                    await Navigation.PushAsync(new EquipmentView(Guid.NewGuid(), _location_guid, GTO, _equipmentCore, _externalCommsAccess, _job_guid));
                }
                else if (response == $"{AppResources.Pages_Customer_EquipmentListAddEquipmentTitle} ({AppResources.App_Bulk})")
                {
                    await Navigation.PushAsync(new SequentialEquipmentView(_location_guid, GTO, _equipmentCore, _job_guid));
                }

            }
            else
            {
                await Application.Current.MainPage.DisplayAlert(AppResources.Pages_Customer_EquipmentListPermissionTitle, AppResources.Pages_Customer_EquipmentListPermissionText, AppResources.App_Alert_OK);
            }
        }));
        public ICommand SearchCommand => _searchCommand ?? (_searchCommand = new Xamarin.Forms.Command<string>(async (text) =>
        {
            IsBusy = true;
            await Search(text);
            IsBusy = false;
        }));
        public ICommand HelpTapped => _helpTapped ?? (_helpTapped = new Command(async () =>
        {
            IsBusy = true;
            await Navigation.PushAsync(new Web(WebUrl.Customer_EquipmentList, GTO));
            IsBusy = false;
        }));
        #endregion
        #region Action Response
        /// <summary>
        /// Non-blank text becomes the current term and filters case-insensitively on name or
        /// description; "pump" matches "Heat Pump 2". Blank text clears the term and shows the
        /// cached unfiltered groups. Nothing inside is awaited, so the method completes
        /// synchronously.
        /// </summary>
        public async System.Threading.Tasks.Task Search(string text)
        {
            if (!string.IsNullOrWhiteSpace(text))
            {
                currentSearchTerm = text;
                System.Collections.Generic.IEnumerable<Equipment> filtered = null;
                // The filter runs over equipmentsList, which holds the last database load.
                filtered = equipmentsList.Where(n => n.EquipmentName.ToUpperInvariant().Contains(text.ToUpperInvariant())
                || n.EquipmentDescription.ToUpperInvariant().Contains(text.ToUpperInvariant())
                );
                filteredequipments = Group(Order(filtered));
                ResetEquipmentsList(filteredequipments);
            }
            else
            {
                currentSearchTerm = string.Empty;
                ResetEquipmentsList(unfilteredequipmnets);
            }
        }
        #endregion
        #region Data In/Out/Check
        public bool CanAddEquipment()
        {
            // A null Permissions yields false, so adding is refused until permissions load.
            return Permissions?.AllowEquipmentAdd ?? false;
        }
        public bool CanEditEquipment()
        {
            return Permissions?.AllowEquipmentEdit ?? false;
        }
        #endregion
        #region Helper Methods
        /// <summary>
        /// This is async void, so callers do not wait: Equipments is replaced only after
        /// CollapseUnCollapseHeader finishes. While a search term is set, groups are shown as given
        /// with no collapsing.
        /// </summary>
        private async void ResetEquipmentsList(List<Grouping<string, Equipment>> list)
        {
            if (string.IsNullOrWhiteSpace(currentSearchTerm))
            {
                Equipments = await Utility.CollapseUnCollapseHeader(list, ListGroupCollapseMode);
            }
            else
            {
                Equipments = new ObservableCollection<Grouping<string, Equipment>>(list);
            }
        }
        private IEnumerable<Equipment> Order(IEnumerable<Equipment> equipments)
        {
            // Without external models, names are sorted by the default string comparer. With them,
            // each name goes through PadNumbers with the longest name's length before comparing.
            // On an empty list the key selector never runs, so Max is never evaluated.
            if (!ExternalComms.ThereAreExternalModels())
            {
                return equipments.OrderBy(x => x.EquipmentName).ToList();
            }
            return equipments.OrderBy(x => x.EquipmentName.PadNumbers(equipments.Max(m => m.EquipmentName.Length))).ToList();
        }
        private List<Grouping<string, Equipment>> Group(IEnumerable<Equipment> equipments)
        {
            // The key is the first character of the uppercased name, so "boiler" and "Burner" both
            // fall in "B". Empty names share a group with an empty key, and each group carries its
            // item count.
            return equipments.GroupBy(x => x.EquipmentName.ToUpperInvariant().Length > 0 ? x.EquipmentName.ToUpperInvariant().Substring(0, 1) : string.Empty).Select(x => new Grouping<string, Equipment>(x.Key, x, x.Count())).ToList();
        }
        #endregion
        #region Action Response
        /// <summary>
        /// SetProperty raises change notification, so assigning a new collection refreshes the
        /// bound list.
        /// </summary>
        public ObservableCollection<Grouping<string, Equipment>> Equipments
        {
            get => equipments;
            set => SetProperty(ref equipments, value);
        }

        /// <summary>
        /// Set by InitModels from InitAsync. Order and ItemClicked dereference it without a null
        /// check.
        /// </summary>
        public IExternalCommsAccess ExternalComms
        {
            get => externalComms;
            set => SetProperty(ref externalComms, value);
        }

        public EngineerPermission Permissions
        {
            get => settings;
            set => SetProperty(ref settings, value);
        }

        /// <summary>
        /// Loaded in InitModels by matching LocalGuid to the location passed to the constructor.
        /// </summary>
        public Location Location
        {
            get => location;
            set => SetProperty(ref location, value);
        }
        #endregion
    }
}
