/*
 * Drives logon. It holds the typed credentials, the remember-password flag, the endpoint list and
 * selection, and the stored logon data. It offers async steps for terms, ping, offline and online
 * checks, theming and external credentials, most of which return a bool.
 */
using Galdevio.Mobile.GTO.Models.Core;
using System.Collections.ObjectModel;
using System.Threading.Tasks;

namespace Galdevio.Mobile.GTO.Interfaces
{
    public interface ILogonCore
    {
        ILogonData MyLogonData { get; set; }
        ObservableCollection<ITargetEndpoint> TargetEndpoints { get; set; }
        ITargetEndpoint SelectedEndpoint { get; set; }
        string Username { get; set; }
        string Password { get; set; }
        bool RememberPassword { get; set; }
        /// <summary>
        /// Read-only, so readiness is produced by the implementation rather than assigned.
        /// </summary>
        bool ReadyToProceed { get; }
        /// <summary>
        /// Returns itself, so construction and awaited initialisation combine in one expression.
        /// </summary>
        Task<ILogonCore> InitAsync();
        Task<bool> FullLogonTasks();
        /// <summary>
        /// Takes no argument, unlike SetTargetVisibility, which receives the wanted value.
        /// </summary>
        void AlternateTargetVisibility();
        void SetTargetVisibility(bool show);
        Task<bool> AgreeToTermsAndConditions();
        Task<bool> PingRoutine();
        Task<bool> RunOfflineChecks();
        Task UpdateMyLogonData();
        Task<bool> RunOnlineChecks();
        Task ThemeTheApp(int previousCount);
        Task ShowThemePopup();
        Task<bool> EnsureExternalCredentials();
    }
}
