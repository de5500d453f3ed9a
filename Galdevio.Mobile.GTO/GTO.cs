using Galdevio.Mobile.GTO.Data.Models;
using Galdevio.Mobile.GTO.Interfaces;
using Xamarin.Forms;
using TInterface = Galdevio.Mobile.GTO.Interfaces;
using System;
using Galdevio.Mobile.GTO.SyncEngine;
using System.Threading.Tasks;

namespace Galdevio.Mobile.GTO
{
    /// <summary>
    /// Registered as a single instance in Startup, so only one sync timer is started for the app's
    /// lifetime. Each extra instance would start another repeating timer.
    /// </summary>
    public class GTO : TInterface.IGTO
    {
        #region Constant / Default Timeouts

        // 6 minutes
        public const int LogTimeout = (60 * 6);

        // 15 seconds
        public const int DefaultPingTimeout = 15;

        // 6 minutes
        public const int DefaultSaveTimeout = (60 * 6);

        // 6 minutes
        public const int DefaultLoadTimeout = (60 * 6);

        // 15 minutes
        public const int DefaultSyncFrequency = (60 * 15);
        
        #endregion

        #region Private Fields

        private IRepo _repo;
        #endregion

        #region Public Properties

        /// <summary>
        /// Our repository classes, stored in a central class.
        /// </summary>
        public TInterface.IRepo Database { get; set; }

        /// <summary>
        /// Our central sync handler.
        /// </summary>
        public TInterface.ISyncService Sync { get; set; }

        /// <summary>
        /// Database configuration settings, and access to obtain these settings.
        /// </summary>
        public TInterface.ILogonDataDatabase LogonDatabase { get; set; }

        /// <summary>
        /// Our call to start our sync event in the background using Xamarin.Forms
        /// </summary>
        public System.Action SyncOnFrequency { get; set; }

        #endregion
        
        /// <summary>
        /// Instance fields, unlike the static URI templates below, so callers need the IGTO
        /// instance to read them.
        /// </summary>
        public string PrivacyPolicyUri = @"https://www.product.example/privacy-cookies-policy/";
        public string GastrackOnlineUri = @"https://www.product.example/";
        /// <summary>
        /// The placeholders are filled in order: event id, ALT, locale, then a raw query fragment
        /// appended after the last '&amp;'.
        /// </summary>
        public static string WebRegistrationUri = @"https://ws.product.example/Generic/Index?eventName=&eventid={0}&ALT={1}&Locale={2}&{3}";
        /// <summary>
        /// Five placeholders: a path segment before the file name, topic, the platform suffix after
        /// "GTO_", locale, then a raw query fragment.
        /// </summary>
        public static string WebViewUri = @"http://help.product.example/gtohelp/{0}/default.html?Topic={1}&Platform=GTO_{2}&Locale={3}&{4}";
        public static string DrararioMobileManualGuideUri = "http://help.product.example/gtohelp/en/DrararioGTOUserGuideMobile.pdf";

        /// <summary>
        /// Our default platform in use.
        /// </summary>
        public Platform Platform { get; set; }
        
        /// <summary>
        /// Contains a JSON string holding Company ID info returned from our company list response.
        /// </summary>
        public string CompanyListResponse { get; set; }
        
        /// <summary>
        /// After a valid company ID has been input, access to the MainTabbedPage is not permitted,
        /// until true.
        /// </summary>
        public bool AppResetRequired { get; set; }        

        #region Constructor

        public GTO(IRepo repo, 
                   ILogonDataDatabase logonDataDatabase)
        {
            _repo = repo;

            LogonDatabase = logonDataDatabase;

            // Sets the timer interval for syncing with our server.
            Device.StartTimer(TimeSpan.FromSeconds(DefaultSyncFrequency), () =>
            {
                // Ticks that fire before SyncOnFrequency is assigned do nothing.
                SyncOnFrequency?.Invoke();
                // Returning true keeps the timer repeating. Returning false would stop it after
                // this tick.
                return true;
            });
        }

        public async Task CreateDataBaseConnections(string user, string targetEndpointName)
        {
            // Database stays null until this call completes, so nothing may read it before it is
            // awaited.
            Database = await _repo.InitAsync(user, targetEndpointName);
        }
        #endregion

        #region Constant / Default Timeouts Fetch

        public int GetLogTimeout() => LogTimeout;

        public int GetDefaultPingTimeout() => DefaultPingTimeout;
        
        public int GetDefaultSaveTimeout() => DefaultSaveTimeout;

        public int GetDefaultLoadTimeout() => DefaultLoadTimeout;

        public int GetDefaultSyncFrequency() => DefaultSyncFrequency;

        public string GetPrivacyPolicyUrl() => PrivacyPolicyUri;
        #endregion

        #region App Secrets

        internal static string AppCenterSecrets = @"android=<APP_CENTER_ANDROID_SECRET>;ios=<APP_CENTER_IOS_SECRET>";
        public static string GetAppCenterSecrets() => AppCenterSecrets;
        #endregion

        #region App Version

        public string Version => typeof(App).Assembly.GetName().Version.ToString();
        #endregion

        #region IsConnected

        internal static bool IsConnected()
        {
            // Only full internet access counts. Constrained, local-only or unknown access all
            // return false.
            if (Xamarin.Essentials.Connectivity.NetworkAccess == Xamarin.Essentials.NetworkAccess.Internet)
            {
                return true;
            }

            return false;
        }
        #endregion

        #region Logon & Sync Access Methods

        public bool IsForRapidRecovery(int galdevioCustomerKey)
        {
            // Only the exact key 27 returns true.
            return galdevioCustomerKey == 27;
        }

        #endregion
    }
}
