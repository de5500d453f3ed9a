/*
 * Backs the settings page. Construction starts an unawaited load of SettingsCore, passing the
 * theme, GTO and comms services. If the stored logon data holds an external company, it also
 * enables a switch-company entry. Commands hand saving, theme and list-group selection,
 * permissions and factory reset to SettingsProcess, and a full data reload to the GTO sync, with
 * most of them raising IsBusy while they run. Save, reset, help and switch company use
 * NavigationService, which the page must set.
 */
using Galdevio.Mobile.GTO.Data.Models;
using Galdevio.Mobile.GTO.Data.Models.OtherTables;
using Galdevio.Mobile.GTO.Helpers;
using Galdevio.Mobile.GTO.Interfaces;
using Galdevio.Mobile.GTO.Interfaces.ICore;
using Galdevio.Mobile.GTO.Interfaces.ViewModels;
using Galdevio.Mobile.GTO.Models.Core;
using Galdevio.Mobile.GTO.Pages.Web;
using Galdevio.Mobile.GTO.UserControls;
using Galdevio.Mobile.GTO.Views.Custom;
using Galdevio.Mobile.GTO.Views.Logon;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace Galdevio.Mobile.GTO.ViewModels
{
    public class SettingsViewModel : BaseViewModel, ISettingsViewModel
    {
        /// <summary>
        /// Holds the concrete SettingsCore from InitAsync. It is null until InitModels finishes,
        /// and Unsubscribe and the commands call into it without a null check.
        /// </summary>
        private SettingsCore settingsprocess;
        private ITheming         _theming;
        private IGTO             _gto;
        private ISettingsCore    _settingsCore;
        private IExternalCommsAccess       _externalCommsAccess;
        private IEquipmentCore   _equipmentCore;
        private string lblSwitchCompany;

        private bool canSwitchCompany;

        /// <summary>
        /// Caption in the form "&lt;title&gt; &lt;off&gt;/&lt;on&gt;" from three localized strings,
        /// rebuilt on each read.
        /// </summary>
        public String ToggleSync =>                   $"{Locale.AppResources.UserControls_ConnectionStatus_ToggelAutoSyncButtonTitle} {Locale.AppResources.UserControls_ConnectionStatus_ToggelAutoSyncButtonTextOff}/{Locale.AppResources.UserControls_ConnectionStatus_ToggelAutoSyncButtonTextOn}";


        #region Models

        public SettingsCore SettingsProcess
        {
            get { return this.settingsprocess; }
            set { SetProperty(ref this.settingsprocess, value); }
        }
        public string LblSwitchCompany
        {
            get { return this.lblSwitchCompany; }
            set { SetProperty(ref this.lblSwitchCompany, value); }
        }
        public bool CanSwitchCompany
        {
            get { return this.canSwitchCompany; }
            set { SetProperty(ref this.canSwitchCompany, value); }
        }


        #endregion

        #region Constructor

        public SettingsViewModel(ITheming theming, IGTO gTO, ISettingsCore settingsCore, IExternalCommsAccess externalCommsAccess, IEquipmentCore equipmentCore) 
        {
            _theming              = theming;
            _gto                  = gTO;
            _settingsCore         = settingsCore;
            _externalCommsAccess  = externalCommsAccess;
            _equipmentCore        = equipmentCore;
            // Not awaited; SettingsProcess is null until InitAsync returns.
            InitModels().SafeFireAndForget(false);
        }

        public async Task InitModels()
        {
            SettingsProcess = await _settingsCore.InitAsync(_theming, _gto, _externalCommsAccess);
            // A positive key enables switching and sets the label; company "North" gives "North -
            // Switch Company". A key of 0 or less leaves both properties as they were, and nothing
            // here sets CanSwitchCompany back to false.
            if(SettingsProcess.MyLogonData.ExternalCompanyKey > 0)
            {
                CanSwitchCompany = true;
                LblSwitchCompany = SettingsProcess.MyLogonData.ExternalCompanyName + " - Switch Company";
            }
        }

        #endregion

        public void Unsubscribe()
        {
            // Throws if called before InitModels has set SettingsProcess.
            SettingsProcess.Unsubscribe();
        }

        #region Commands
         
        private ICommand _save;        // as property is public
        public ICommand Save => _save
            ?? (_save = new Command(async () =>
            {
                IsBusy = true;
                
                await SettingsProcess.SaveSettings();
                 
                IsBusy = false;
                // The page is popped only after SaveSettings completes.
                await NavigationService.PopAsync();

              
            }));

        private ICommand _themeselectionchanged;        // as property is public
        public ICommand ThemeSelectionChanged => _themeselectionchanged
            ?? (_themeselectionchanged = new Command<LinkedDistributor>(async (LinkedDistributor selectedTheme) => 
            {
                 
                SettingsProcess.SelectedTheme = selectedTheme;
                await SettingsProcess.UpdateThemeSelection();

            }));

        private ICommand _listViewModeselectionchanged;        // as property is public
        public ICommand ListViewModeselectionchanged => _listViewModeselectionchanged 
            ?? (_listViewModeselectionchanged = new Command<GroupCollapseMode>(async (GroupCollapseMode selectedViewMode) =>
            {
                // The chosen mode goes to the app-wide App.CurrentListGroupCollapseMode and to
                // SettingsProcess before it is passed to UpdateListViewGroupModeSelection.
                App.CurrentListGroupCollapseMode = SettingsProcess.ListGroupMode  = selectedViewMode;
                await SettingsProcess.UpdateListViewGroupModeSelection(selectedViewMode);
            }));

        private ICommand _reset;        // as property is public
        public ICommand Reset => _reset
            ?? (_reset = new Command(async () =>
            {
                IsBusy = true;

                // ask the user 
                if (await Application.Current.MainPage.DisplayAlert(Locale.AppResources.Pages_Settings_SettingsResetAlertTitle, 
                                                                    Locale.AppResources.Pages_Settings_SettingsResetAlertText, 
                                                                    Locale.AppResources.App_Alert_OK, Locale.AppResources.App_Alert_Cancel))
                {
                    // let users log back in
                    await SettingsProcess.ResetFactoryDefaults();
                    // Background sync is stopped after the reset and before the navigation
                    // changes.
                    _gto.Sync.Background.Stop(true);
                    // logout
                    NavigationService.InsertPageBefore(new Logon(),
                        NavigationService.NavigationStack.FirstOrDefault(p => p is LandingView) ?? NavigationService.NavigationStack.Last());
                    // The anchor is the landing page if one is on the stack, otherwise the top
                    // page. For a stack of [LandingView, Settings], Logon goes in front, giving
                    // [Logon, LandingView, Settings]. Removing LandingView leaves [Logon,
                    // Settings], and popping to root leaves only Logon.
                    NavigationService.RemovePage(NavigationService.NavigationStack.FirstOrDefault(p => p is LandingView) ?? NavigationService.NavigationStack.Last());
                    await NavigationService.PopToRootAsync();
                }
                
                IsBusy = false;
            }));

        private ICommand _refreshAllData;        // as property is public
        public ICommand RefreshAllData => _refreshAllData
            ?? (_refreshAllData = new Command(async () =>
            {
                IsBusy = true;

                await _gto.Sync.FullLoad(false);

                // The theme selection is refreshed after the full load completes.
                await SettingsProcess.UpdateThemeSelection();

                IsBusy = false;
            }));

        private ICommand _refreshPermissions;        // as property is public
        public ICommand RefreshPermissions => _refreshPermissions
            ?? (_refreshPermissions = new Command(async () =>
            {
                IsBusy = true;

                // A false result is reported with the offline message, and the theme selection is
                // refreshed in either case.
                var online = await SettingsProcess.GetPermissions();
                await SettingsProcess.UpdateThemeSelection();
                if (!online)
                {
                    await Application.Current.MainPage.DisplayAlert(Locale.AppResources.App_Error, Locale.AppResources.App_Offline, Locale.AppResources.App_Alert_OK);
                }
                 
                IsBusy = false;
            }));

        private ICommand _helpTapped;        // as property is public
        public ICommand HelpTapped => _helpTapped
            ?? (_helpTapped = new Command(async () =>
            {
                IsBusy = true;

                await NavigationService.PushAsync(new Web(WebUrl.Settings, _gto));

                IsBusy = false;
            }));

        private ICommand _sendLogs;        // as property is public
        public ICommand SendLogs => _sendLogs
            ?? (_sendLogs = new Command(async () =>
            {
                 // Sends a newly created exception on the SendDBOnError channel, and the success
                 // alert follows without waiting for any handler result.
                 MessagingCenter.Send<object, Exception>(this, "SendDBOnError", new Exception("Send DB to App Center"));
                await Application.Current.MainPage.DisplayAlert(Locale.AppResources.App_Success, Locale.AppResources.App_SendLogs, Locale.AppResources.App_Alert_OK);
                 

            }));

        #region Navigation

        public INavigation NavigationService { get; set; }

        #endregion

        #endregion
        private ICommand _switchCompany;        // as property is public
        /// <summary>
        /// Opens the same company list the logon flow uses, with true as the last argument where
        /// logon passes false. It then re-runs InitModels, which reloads SettingsProcess and the
        /// company label.
        /// </summary>
        public ICommand SwitchCompany => _switchCompany
            ?? (_switchCompany = new Command(async () =>
            {
                await NavigationService.PushAsync(new ExternalCompanyListView(_gto, _externalCommsAccess, _equipmentCore, true));
                await InitModels();
            }));

    }
}
