/*
 * Backs a settings screen with bindable properties that raise change notifications through
 * SetProperty. The constructor only stores the theming, app and comms services, so InitAsync must
 * be awaited before any other member is used. InitAsync loads the active logon record, a
 * non-deleted engineer record, a comms instance and the distributors that serve as themes, then
 * copies the logon preferences into the properties. The save and update methods write changes back
 * through the stored app service. GetPermissions refreshes permissions and re-authenticates
 * external comms, and ResetFactoryDefaults wipes account data and local tables.
 */
using Galdevio.Mobile.GTO.Data.Models;
using Galdevio.Mobile.GTO.Data.Models.OtherTables;
using Galdevio.Mobile.GTO.Interfaces;
using Galdevio.Mobile.GTO.UserControls;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using StaticTables = Galdevio.Mobile.GTO.Data.Models.StaticTables;

namespace Galdevio.Mobile.GTO.Models.Core
{
    public class SettingsCore : BaseModel, ICoreProcess, ISettingsCore
    {
        ILogonData myLogonData;
        EngineerData myengineerData;
        IExternalCommsAccess externalComms;
        private ObservableCollection<LinkedDistributor> _availableThemes;
        private LinkedDistributor _selectedTheme;
        ITheming _theming;
        IGTO _gto;
        private IExternalCommsAccess _externalCommsAccess;

        public ILogonData MyLogonData
        {
            get { return myLogonData; }
            set { SetProperty(ref myLogonData, value); }
        }

        public List<GroupCollapseMode> ListViewGroupModes
        {
            get
            {
                // Builds a new list on each read, so a picker always gets the three modes in this
                // order.
                return new List<GroupCollapseMode>() { GroupCollapseMode.FirstExpanded, GroupCollapseMode.AllExpanded, GroupCollapseMode.AllCollapsed };
            }
        }

        public EngineerData MyEngineerData
        {
            get { return myengineerData; }
            set { SetProperty(ref myengineerData, value); }
        }

        public IExternalCommsAccess ExternalComms
        {
            get { return externalComms; }
            set { SetProperty(ref externalComms, value); }
        }

        public ObservableCollection<LinkedDistributor> AvailableThemes
        {
            get { return _availableThemes; }
            set { SetProperty(ref _availableThemes, value); }
        }

        public LinkedDistributor SelectedTheme
        {
            get { return _selectedTheme; }
            set { SetProperty(ref _selectedTheme, value); }
        }

        /// <summary>
        /// Works from the services passed here rather than the ones the constructor stored, and
        /// returns this so the caller can await loading straight after construction.
        /// </summary>
        public async Task<SettingsCore> InitAsync(ITheming theming, IGTO gTO, IExternalCommsAccess externalCommsAccess)
        {
            MyLogonData = await gTO.LogonDatabase.GetActiveItemAsync();
            MyEngineerData = gTO.Database.Get<EngineerData>(x => !x.Deleted);
            ExternalComms = await externalCommsAccess.InitAsync(gTO);
            // Distributors are sorted by name, so the theme picker lists them alphabetically.
            AvailableThemes = new ObservableCollection<LinkedDistributor>(gTO.Database.GetList<LinkedDistributor>(x => !x.Deleted)
                .OrderBy(x => x.LinkedDistributorName)
                .ToList());
            // Needs an active logon record. If no distributor matches ThemeKey, SelectedTheme
            // stays null, and UpdateThemeSelection then picks a fallback.
            SelectedTheme = AvailableThemes?.Where(x => x.IsMatch(MyLogonData.ThemeKey)).FirstOrDefault();
            AutoSync = MyLogonData.AutoSync;
            AutoOpenSearch = MyLogonData.AutoOpenSearchOnListViews;
            ListGroupMode = MyLogonData.ListGroupMode;
            Version = gTO.Version;
            return this;
        }

        /// <summary>
        /// Defaults hold only until InitAsync copies the stored preferences.
        /// </summary>
        GroupCollapseMode listGroupMode = GroupCollapseMode.FirstExpanded;
        string version = string.Empty;

        /// <summary>
        /// Stores the services only; nothing is read from a database until InitAsync runs.
        /// </summary>
        public SettingsCore(ITheming theming, IGTO gTO, IExternalCommsAccess externalCommsAccess)
        {
            _theming = theming;
            _gto = gTO;
            _externalCommsAccess = externalCommsAccess;
        }

        public void Unsubscribe()
        {

        }

        bool autosync = false;
        public bool AutoSync
        {
            get { return autosync; }
            set { SetProperty(ref autosync, value); }
        }

        public GroupCollapseMode ListGroupMode
        {
            get { return listGroupMode; }
            set { SetProperty(ref listGroupMode, value); }
        }

        bool autoopensearch = false;
        public bool AutoOpenSearch
        {
            get { return autoopensearch; }
            set { SetProperty(ref autoopensearch, value); }
        }

        public string Version
        {
            // Prefixes the stored value, so "2.3" reads as "v2.3", and the empty default reads as
            // "v".
            get { return $"v{version}"; }
            set { SetProperty(ref version, value); }
        }

        /// <summary>
        /// Copies the search and sync flags into the logon record and saves both records before
        /// broadcasting "AutoSyncChanged", so subscribers see saved values. ListGroupMode is saved
        /// separately by UpdateListViewGroupModeSelection.
        /// </summary>
        public async Task SaveSettings()
        {
            MyLogonData.AutoOpenSearchOnListViews = AutoOpenSearch;
            MyLogonData.AutoSync = AutoSync;
            await _gto.LogonDatabase.SaveItemAsync(myLogonData);
            _gto.Database.Save(myengineerData, false);
            MessagingCenter.Send(this, "AutoSyncChanged");
        }

        public async Task UpdateThemeSelection()
        {
            if(SelectedTheme == null)
            {
                // Fallback order: the distributor whose ServerID equals ThemeKey, else the first
                // in the list. First throws if AvailableThemes is empty.
                SelectedTheme = AvailableThemes.Where(x => x.ServerID == MyLogonData.ThemeKey).FirstOrDefault() ?? AvailableThemes.First();
            }

            // Applies the theme before storing its key, so the stored key records the theme that
            // was just set.
            _theming.SetTheme(SelectedTheme.ServerID);

            MyLogonData.ThemeKey = SelectedTheme.ServerID;
            await _gto.LogonDatabase.SaveItemAsync(MyLogonData);
        }

        internal async Task UpdateListViewGroupModeSelection(GroupCollapseMode selectedViewMode)
        {
            // Skips the database write when there is no logon record or the mode is unchanged.
            if (MyLogonData != null && MyLogonData.ListGroupMode != selectedViewMode)
            {
                MyLogonData.ListGroupMode = selectedViewMode;
                await _gto.LogonDatabase.SaveItemAsync(MyLogonData);
            }
        }

        public async Task<bool> GetPermissions()
        {
            // The returned value is the result of this permission fetch only. The comms reset that
            // follows does not change it.
            var online = await _gto.Sync.GetUserPermissionData();
            var comms = await _externalCommsAccess.InitAsync(_gto);
            // Stored account data is cleared before authenticating, so AuthenticateIfNeeded starts
            // from an empty account state.
            await comms.RemoveAllAccountData();
            await comms.AuthenticateIfNeeded();
            return online;
        }

        public async Task ResetFactoryDefaults()
        {
            // Account data on the comms side is removed first. The tables below live in the main
            // database. The logon database is not touched, so the active logon record and its
            // preferences survive the reset.
            var comms = await _externalCommsAccess.InitAsync(_gto);
            await comms.RemoveAllAccountData();

            var db = _gto.Database;
            db.DeleteAll<VesselStock>();
            db.DeleteAll<VesselStockExtra>();
            db.DeleteAll<VesselUsage>();
            db.DeleteAll<EndCustomer>();
            db.DeleteAll<Location>();
            db.DeleteAll<Equipment>();
            db.DeleteAll<ClientRefrigerantJob>();
            db.DeleteAll<JobEquipmentLink>();
            db.DeleteAll<EquipmentLeakDetected>();
            db.DeleteAll<VesselStockLocation>();
            db.DeleteAll<JobLinkVessel>();
            db.DeleteAll<Voucher>();
            db.DeleteAll<PayloadData>();
            db.DeleteAll<VesselSnapshot>();
            db.DeleteAll<ProjectImageData>();
            db.DeleteAll<ReturnOrderForm>();
            db.DeleteAll<StaticTables.Product>();
            db.DeleteAll<StaticTables.EquipmentType>();
            db.DeleteAll<StaticTables.InOut>();
            db.DeleteAll<StaticTables.Supplier>();
            db.DeleteAll<StaticTables.Wholesaler>();
            db.DeleteAll<StaticTables.VesselType>();
            db.DeleteAll<StaticTables.VesselStockLocationType>();
            db.DeleteAll<StaticTables.VesselUsageType>();
            db.DeleteAll<StaticTables.JobType>();
            // Distributors double as the theme list, so AvailableThemes in memory keeps the old
            // items until InitAsync runs again.
            db.DeleteAll<LinkedDistributor>();
            db.DeleteAll<EngineerData>();
            db.DeleteAll<EngineerPermission>();
            db.DeleteAll<ExternalCommsAuth>();
            db.DeleteAll<ExternalCommsModel>();

        }
    }
}
