/*
 * Bundles the local repository, sync service, logon database and platform behind one object. It
 * adds a settable sync callback and getters for timeouts, sync frequency and the privacy policy
 * URL.
 */
using Galdevio.Mobile.GTO.SyncEngine;
using Galdevio.Mobile.GTO.UserControls;
using System;
using System.Threading.Tasks;

namespace Galdevio.Mobile.GTO.Interfaces
{
    public interface IGTO
    {
        bool AppResetRequired { get; set; }
        IRepo Database { get; set; }
        ISyncService Sync { get; set; }
        ILogonDataDatabase LogonDatabase { get; set; }
        /// <summary>
        /// A settable Action, so the callback can be replaced or cleared at runtime.
        /// </summary>
        Action SyncOnFrequency { get; set; }
        Platform Platform { get; set; }
        string CompanyListResponse { get; set; }
        /// <summary>
        /// Read-only, unlike the other properties here.
        /// </summary>
        string Version { get; }
        /// <summary>
        /// Takes a user name and endpoint name, the same pair that IRepo.InitAsync receives.
        /// </summary>
        Task CreateDataBaseConnections(string user, string targetEndpointName);
        /// <summary>
        /// These getters return plain ints; this contract does not fix their unit.
        /// </summary>
        int GetLogTimeout();
        int GetDefaultPingTimeout();
        int GetDefaultSaveTimeout();
        int GetDefaultLoadTimeout();
        int GetDefaultSyncFrequency();
        string GetPrivacyPolicyUrl();
        bool IsForRapidRecovery(int galdeVioCustomerKey);
    }
}
