/*
 * Drives the logon screen. InitAsync loads the active stored logon row and the endpoint list,
 * preselects the endpoint whose key matches the stored one, and restores username, remember flag
 * and, if remembered, the decrypted password. FullLogonTasks then runs the logon in order: terms
 * acceptance, a server ping, then either an offline credential check or an update of the stored
 * logon row. Both paths open the database connections, then run the online checks, theme the app
 * by counting linked distributors and authenticate with the external provider. The first step that
 * fails ends the chain with false, and outcomes are reported to the user through alerts.
 */
using Galdevio.Mobile.GTO.Data.Models;
using Galdevio.Mobile.GTO.Interfaces;
using Galdevio.Mobile.Locale;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Galdevio.Mobile.GTO.Models.Core
{
    public class LogonCore : BaseModel, ILogonCore
    {
        #region Fields

        public ILogonData MyLogonData
        {
            get { return myLogonData; }
            set { SetProperty(ref myLogonData, value); }
        }

        public ObservableCollection<ITargetEndpoint> TargetEndpoints
        {
            get { return targetendpoints; }
            set { SetProperty(ref targetendpoints, value); }
        }

        public ITargetEndpoint SelectedEndpoint
        {
            get { return selectedEndpoint; }
            set { SetProperty(ref selectedEndpoint, value); }
        }

        public IExternalCommsAccess ExternalCommsAccess
        {
            get { return externalCommsAccess; }
            set { SetProperty(ref externalCommsAccess, value); }
        }


        /// <summary>
        /// Created up front so InitAsync can clear and refill this same ObservableCollection
        /// instead of replacing it.
        /// </summary>
        private ObservableCollection<ITargetEndpoint> targetendpoints = new ObservableCollection<ITargetEndpoint>(); 
        #endregion Fields

        #region Interface
        public LogonCore(ITheming theming
            , IGTO gTO
            , ICryptography cryptography
            , IExternalCommsAccess externalCommsAccess
            , IDisplayAlertMessage displayAlertMessage
            , IPopup popup)
        {
            _theming = theming;
            _gto = gTO;
            _cryptography = cryptography;
            _externalCommsAccess = externalCommsAccess;
            _displayAlertMessage = displayAlertMessage;
            _popup = popup;
            
        }

        public async Task<ILogonCore> InitAsync()
        {
            // Falls back to a new LogonData when no active row exists. Later steps read
            // MyLogonData without null checks.
            this.MyLogonData = await _gto.LogonDatabase.GetActiveItemAsync() ?? new LogonData();
            var list = await _gto.LogonDatabase.GetTargetsAsync();
            this.TargetEndpoints.Clear();
            list.ForEach(x => this.TargetEndpoints.Add(x));
            // Uses a new TargetEndpoint when no listed endpoint has the stored key, so
            // SelectedEndpoint is not null after InitAsync.
            this.SelectedEndpoint = list.Where(x => x.TargetEndpointKey == MyLogonData.TargetEndpoint).FirstOrDefault() ?? new TargetEndpoint();
            Username = MyLogonData.UserName;
            RememberPassword = MyLogonData.RememberPassword;
            Password = RememberPassword
                ? MyLogonData.DecryptedPassword
                : string.Empty;
            return this;
        } 
        #endregion Interface

        #region Helper Class


        #region Properties
        public string Username
        {
            get { return username; }
            set { SetProperty(ref username, value); }
        }

        public string Password
        {
            get { return password; }
            set { SetProperty(ref password, value); }
        }

        public bool RememberPassword
        {
            get { return rememberPassword; }
            set { SetProperty(ref rememberPassword, value); }
        }

        /// <summary>
        /// Changes only the in-memory row; the flag is written when MyLogonData is next saved, for
        /// example by ThemeTheApp.
        /// </summary>
        public void SetTargetVisibility(bool show)
        {
            MyLogonData.ShowTargetEndpoint = show;
        }

        public void AlternateTargetVisibility()
        {
            SetTargetVisibility(!MyLogonData.ShowTargetEndpoint);
        }

        public bool ReadyToProceed
        {
            get
            {
                // Reads the backing fields; whitespace-only input counts as missing.
                return !string.IsNullOrWhiteSpace(username)
                    && !string.IsNullOrWhiteSpace(password);
            }
        }


        #endregion Properties

        #region Methods

        /// <summary>
        /// Returns false at the first failing step. The online checks run after both a successful
        /// ping and a successful offline check.
        /// </summary>
        public async Task<bool> FullLogonTasks()
        {
            if (!await AgreeToTermsAndConditions())
            {
                return false;
            }

            // Worked out once before the ping so both paths pass the same endpoint name to
            // CreateDataBaseConnections.
            string targetEndpointName = GetTargetEndpointForSQLiteFileName();

            bool ok;
            if (!await PingRoutine())
            {
                // Offline path: only credentials matching the stored row are accepted. Afterwards
                // the sync status gets the count of locally modified items.
                ok = await RunOfflineChecks();
                if (ok)
                {
                    await _gto.CreateDataBaseConnections(MyLogonData.UserName, targetEndpointName);
                    _gto.Sync.Status.SetItemCount(_gto.Sync.FetchLocallyModifiedItemCount());
                }
            }
            else
            {
                ok = true;

                // Online path: the stored logon row is saved and reloaded first, so
                // MyLogonData.UserName on the next line comes from the reloaded active row.
                await UpdateMyLogonData();

                #region 5.6.3
                await _gto.CreateDataBaseConnections(MyLogonData.UserName, targetEndpointName);
                #endregion
            }
            if (ok)
            {
                // Counts non-deleted linked distributors before the sync in RunOnlineChecks, so
                // ThemeTheApp can compare the count before and after.
                int originalThemeItems = _gto.Database.GetList<Galdevio.Mobile.GTO.Data.Models.OtherTables.LinkedDistributor>(x => x.Deleted == false).Count;
                ok = await RunOnlineChecks();
                if (ok)
                {
                    await ThemeTheApp(originalThemeItems);
                    ok = await EnsureExternalCredentials();
                }
            }

            return ok;
        }

        private string GetTargetEndpointForSQLiteFileName()
        {
            // A "Production" endpoint, in any letter case, yields an empty string. Any other
            // endpoint, or none selected, yields "Debug".
            if (SelectedEndpoint != null
                && SelectedEndpoint.FriendlyName.Equals("Production", StringComparison.OrdinalIgnoreCase))
            {
                return "";
            }
            return "Debug";
        }

        public async Task<bool> EnsureExternalCredentials()
        {
            try
            {
                // InitAsync is called on the injected instance, and its result replaces the
                // bindable ExternalCommsAccess property.
                this.ExternalCommsAccess = await _externalCommsAccess.InitAsync(_gto);
                var accessManager = this.ExternalCommsAccess;
                await accessManager.AuthenticateIfNeeded();
                return true;
            }
            catch (Exception ex)
            {
                #region set error
                // Any failure is wrapped and sent as an "OnError" message rather than rethrown,
                // and the caller gets false.
                MessagingCenter.Send<object, Exception>(this, "OnError", new Exception("Exception Attemtping to Authenticate with External Provider", ex));
                #endregion set error
                return false;
            }
        }

        public async Task ShowThemePopup()
        {
            _popup.Title = "Theme";
            await _popup.Show();
            //The popup saves the chosen key on the active row: keep it, as this row is saved over it.
            MyLogonData.ThemeKey = (await _gto.LogonDatabase.GetActiveItemAsync()).ThemeKey;

        }

        /// <summary>
        /// Should only be called by the FullLogonTasks method
        /// </summary>
        /// <returns></returns>
        public async Task ThemeTheApp(int previousCount)
        {
            var currentData = _gto.Database.GetList<Galdevio.Mobile.GTO.Data.Models.OtherTables.LinkedDistributor>(x => x.Deleted == false);
            int newCount = currentData.Count;

            // Picks the theme by the current distributor count. One distributor means key 1. Two
            // distributors, with the count grown, means the first ServerID other than 1, falling
            // back to 1 when that is not positive. Example: a previous count of 1 and ServerIDs 1
            // and 7 give key 7. Three or more with the count grown show the popup. With two or
            // more and the count unchanged, the stored key is reused. When the count shrank, the
            // stored key is kept if a distributor still has it; otherwise the popup is shown. A
            // count of zero falls into the default branch.
            switch (newCount)
            {
                case 1:
                    MyLogonData.ThemeKey = 1;
                    _theming.SetTheme(MyLogonData.ThemeKey);
                    break;
                case 2:
                    if (previousCount < newCount)
                    {
                        MyLogonData.ThemeKey = currentData.Where(x => x.ServerID != 1).Select(x => x.ServerID).FirstOrDefault();
                        MyLogonData.ThemeKey = MyLogonData.ThemeKey > 0
                            ? MyLogonData.ThemeKey
                            : 1;
                        _theming.SetTheme(MyLogonData.ThemeKey);
                    }
                    else if (previousCount == newCount)
                    {
                        _theming.SetTheme(MyLogonData.ThemeKey);
                    }
                    else if (previousCount > newCount)
                    {
                        if (currentData.Where(x => x.ServerID == MyLogonData.ThemeKey).FirstOrDefault() != null)
                        {
                            _theming.SetTheme(MyLogonData.ThemeKey);
                        }
                        else
                        {
                            await ShowThemePopup();
                        }
                    }
                    break;
                default:
                    if (previousCount < newCount)
                    {
                        await ShowThemePopup();
                    }
                    else if (previousCount == newCount)
                    {
                        _theming.SetTheme(MyLogonData.ThemeKey);
                    }
                    else if (previousCount > newCount)
                    {
                        if (currentData.Where(x => x.ServerID == MyLogonData.ThemeKey).FirstOrDefault() != null)
                        {
                            _theming.SetTheme(MyLogonData.ThemeKey);
                        }
                        else
                        {
                            await ShowThemePopup();
                        }
                    }
                    break;
            }
            // Saves MyLogonData after every branch so the chosen key persists; after a popup it
            // already holds the key copied from the active row.
            await _gto.LogonDatabase.SaveItemAsync(MyLogonData);
        }

        /// <summary>
        /// Should only be called by the FullLogonTasks method
        /// </summary>
        /// <returns></returns>
        public async Task UpdateMyLogonData()
        {
            #region 5.6.3
            // For a different user, the row stored under the typed name is updated and saved, or a
            // new one is made. That row's terms are marked accepted, and MyLogonData itself is not
            // changed here.
            if (!Username.Equals(MyLogonData.UserName))
            {
                var logonData = await _gto.LogonDatabase.GetItemByUsernameAsync(username) ?? new LogonData();
                logonData.UserName = Username;
                logonData.PassWord = _cryptography.Encrypt(Password);
                logonData.RememberPassword = RememberPassword;
                logonData.TargetEndpoint = SelectedEndpoint.TargetEndpointKey;
                logonData.AcceptedTerms = true;
                await _gto.LogonDatabase.SaveItemAsync(logonData);
            }
            else
            {
                MyLogonData.PassWord = _cryptography.Encrypt(Password);
                MyLogonData.RememberPassword = RememberPassword;
                MyLogonData.TargetEndpoint = SelectedEndpoint.TargetEndpointKey;
                await _gto.LogonDatabase.SaveItemAsync(MyLogonData);
            }
            #endregion 5.6.3
            // MyLogonData becomes whatever row the database reports as active after the save, and
            // later steps use that row.
            MyLogonData = await _gto.LogonDatabase.GetActiveItemAsync();
        }

        public async Task<bool> RunOnlineChecks()
        {
            // A pending reset restores factory defaults, runs InitializeExtra and clears the flag
            // before the sync, so the sync loads into the reset data.
            if (_gto.AppResetRequired)
            {
                var Core = new SettingsCore(_theming, _gto, _externalCommsAccess);
                await Core.ResetFactoryDefaults();
                _gto.Database.InitializeExtra();
                _gto.AppResetRequired = false;
            }

            // A successful full load also starts background sync; only this case skips the
            // local-data fallback below.
            if (await _gto.Sync.FullLoad(true))
            {
                await _gto.Sync.Background.InitAsync();
                return true;
            }
            else
            {// there are no communications back to server, therefore, can the local devices support the login is missing information - don't allow the user to log on
                var engineerData = _gto.Database.Get<Galdevio.Mobile.GTO.Data.Models.OtherTables.EngineerData>(x => x.Deleted == false);
                var engineerPermission = _gto.Database.Get<Galdevio.Mobile.GTO.Data.Models.OtherTables.EngineerPermission>(x => x.Deleted == false);
                // Logon without the server needs at least one non-deleted EngineerData row and one
                // non-deleted EngineerPermission row on the device.
                bool canProceed = engineerData != null && engineerPermission != null;

                if (canProceed)
                {
                    await _displayAlertMessage.ShowAlert("Data Connection", "Using local device data.", AppResources.App_Alert_OK);
                }
                else
                {
                    await _displayAlertMessage.ShowAlert(AppResources.Pages_Logon_Logon_PingMessageTitle, string.Format(AppResources.Pages_Logon_Logon_PingMessageFailText, string.Empty), AppResources.App_Alert_OK);
                }
                return canProceed;
            }
        }

        public async Task<bool> RunOfflineChecks()
        {
            // Compares the typed username and password with the stored logon row. An alert is
            // shown whether or not they match.
            if (MyLogonData.IsMatch(username, password))
            {
                // the user is offline and the information supplied is from a previous successful login, therefore, lets allow them to use the supplied information
                await _displayAlertMessage.ShowAlert(AppResources.Pages_Logon_Logon_PingMessageTitle, string.Format(AppResources.Pages_Logon_Logon_PingMessageLoggedOnWithSavedCredentials, string.Empty), AppResources.App_Alert_OK);
                return true;
            }
            else
            {
                await _displayAlertMessage.ShowAlert(AppResources.Pages_Logon_Logon_PingMessageTitle, string.Format(AppResources.Pages_Logon_Logon_PingMessageFailText, string.Empty), AppResources.App_Alert_OK);
                return false;
            }
        }

        public async Task<bool> AgreeToTermsAndConditions()
        {
            // Terms are looked up on the row stored for the typed username, which can differ from
            // MyLogonData. The method always returns MyLogonData.AcceptedTerms, and the alert's
            // answer is written there only when that looked-up row has not accepted.
            var logonData = await _gto.LogonDatabase.GetItemByUsernameAsync(Username) ?? new LogonData();
            if (!logonData.AcceptedTerms)
            {
                MyLogonData.AcceptedTerms = await _displayAlertMessage.ShowAlert(AppResources.Pages_Logon_Logon_TCMessageTitle
                    , $"{AppResources.Pages_Logon_Logon_TCMessageText}, ({_gto.GetPrivacyPolicyUrl()})"
                    , AppResources.App_Alert_OK
                    , AppResources.App_Alert_Cancel
                    );
            }
            return MyLogonData.AcceptedTerms;
        }

        public async Task<bool> PingRoutine()
        {
            var pingResponse = await _gto.Sync.Ping(username, password, SelectedEndpoint.TargetEndpointKey);

            // Any non-empty server message is shown, on success as well as on failure; only
            // Success decides the result.
            if (!string.IsNullOrWhiteSpace(pingResponse.Message))
            {
                await _displayAlertMessage.ShowAlert(
                    AppResources.Pages_Logon_Logon_PingMessageTitle,
                    pingResponse.Message,
                    AppResources.App_Alert_OK);
            }
            return pingResponse.Success;
        }

        #endregion Methods

        #region fields
        private ILogonData myLogonData;

        private ITargetEndpoint selectedEndpoint;
        #endregion fields

        #region private fields
        private readonly ITheming _theming;
        private readonly IGTO _gto;
        private readonly ICryptography _cryptography;
        private readonly IExternalCommsAccess _externalCommsAccess;
        private readonly IDisplayAlertMessage _displayAlertMessage;
        private readonly IPopup _popup;
        /// <summary>
        /// Backing field for the ExternalCommsAccess property. It is distinct from the readonly
        /// injected _externalCommsAccess, which is the one InitAsync is called on.
        /// </summary>
        private IExternalCommsAccess externalCommsAccess;
        /// <summary>
        /// Starting empty keeps ReadyToProceed false until both values are entered.
        /// </summary>
        private string username = string.Empty;
        private string password = string.Empty;
        private bool rememberPassword;
        #endregion private fields

        #endregion Helper Class
    }
}
