/*
 * Stores one user's logon settings. These cover credentials, accepted terms, UI preferences, theme
 * and endpoint keys, an active flag and external company details.
 */
using Galdevio.Mobile.GTO.UserControls;

namespace Galdevio.Mobile.GTO.Interfaces
{
    public interface ILogonData
    {
        string UserName { get; set; }
        string PassWord { get; set; }
        bool AcceptedTerms { get; set; }
        bool HideFeatureDialog { get; set; }
        bool RememberPassword { get; set; }
        bool ShowTargetEndpoint { get; set; }
        bool AutoOpenSearchOnListViews { get; set; }
        bool AutoSync { get; set; }
        int ThemeKey { get; set; }
        /// <summary>
        /// Read-only, separate from the settable PassWord.
        /// </summary>
        string DecryptedPassword { get; }
        GroupCollapseMode ListGroupMode { get; set; }
        /// <summary>
        /// An integer key, whereas ILogonCore holds the selected endpoint as an ITargetEndpoint
        /// object.
        /// </summary>
        int TargetEndpoint { get; set; }
        bool Active { get; set; }
        int ID { get; set; }
        int ExternalCompanyKey { get; set; }
        string ExternalCompanyName { get; set; }
        /// <summary>
        /// Typed as string, not bool like the other flags here.
        /// </summary>
        string IsMultiCompanyBuild { get; set; }
        bool IsMatch(string usr, string pwd);
    }
}
