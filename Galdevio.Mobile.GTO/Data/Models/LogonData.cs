namespace Galdevio.Mobile.GTO.Data.Models
{
    using Galdevio.Mobile.GTO.Interfaces;
    using Galdevio.Mobile.GTO.UserControls;
    using SQLite;

    /// <summary>
    /// Persisted logon and per-device settings row. ID is assigned by SQLite on insert, and every
    /// other stored value is set through SetProperty.
    /// </summary>
    public class LogonData : BaseModel, ILogonData
    {
        private string username = string.Empty;

        /// <summary>
        /// Holds the password in the form it is stored; DecryptedPassword reads it back through
        /// ICryptography on each access and is not a column.
        /// </summary>
        private string password = string.Empty;

        private bool acceptedterms;

        private bool hidefeaturedialog;

        /// <summary>
        /// A new row starts with key 1 for both the endpoint and the theme rather than zero.
        /// </summary>
        private int targetendpoint = 1;

        private int themekey = 1;

        private bool active;

        private bool rememberPassword;

        private bool showtargetendpoint;

        private bool autoopensearchonlistviews;

        /// <summary>
        /// AutoSync starts on, so a fresh row syncs at startup until the user turns it off.
        /// </summary>
        private bool autoSync = true;

        private int externalCompanyKey;

        private string externalCompanyName = string.Empty;

        /// <summary>
        /// This flag is kept as a string, not a bool, and starts empty.
        /// </summary>
        private string isMultiCompanyBuild = string.Empty;

        /// <summary>
        /// List groups start with only the first group expanded.
        /// </summary>
        private GroupCollapseMode listGroupMode = GroupCollapseMode.FirstExpanded;

        /// <summary>
        /// Gets or sets the Local DB Key.
        /// </summary>
        [PrimaryKey]
        [AutoIncrement]
        public int ID { get; set; }

        /// <summary>
        /// Gets or sets the Username.
        /// </summary>
        public string UserName { get => this.username; set => this.SetProperty(ref this.username, value); }

        /// <summary>
        /// Gets or sets the Password.
        /// </summary>
        public string PassWord { get => this.password; set => this.SetProperty(ref this.password, value); }

        /// <summary>
        /// Gets the Decrypted Password.
        /// </summary>
        [Ignore]
        public string DecryptedPassword => CommonServiceLocator.ServiceLocator.Current.GetInstance<ICryptography>().Decrypt(this.PassWord);

        /// <summary>
        /// Gets or sets a value indicating whether the AcceptedTerms setting.
        /// </summary>
        public bool AcceptedTerms { get => this.acceptedterms; set => this.SetProperty(ref this.acceptedterms, value); }

        /// <summary>
        /// Gets or sets a value indicating whether the HideFeatureDialog setting.
        /// </summary>
        public bool HideFeatureDialog { get => this.hidefeaturedialog; set => this.SetProperty(ref this.hidefeaturedialog, value); }

        /// <summary>
        /// Gets or sets a value indicating whether if the user account is active.
        /// </summary>
        public bool Active { get => this.active; set => this.SetProperty(ref this.active, value); }

        /// <summary>
        /// Gets or sets a value indicating whether the password should be remembered.
        /// </summary>
        public bool RememberPassword { get => this.rememberPassword; set => this.SetProperty(ref this.rememberPassword, value); }

        /// <summary>
        /// Gets or sets a value indicating whether the TargetEndpoint should be shown.
        /// </summary>
        public bool ShowTargetEndpoint { get => this.showtargetendpoint; set => this.SetProperty(ref this.showtargetendpoint, value); }

        /// <summary>
        /// Gets or sets the TargetEndpoint Key.
        /// </summary>
        public int TargetEndpoint { get => this.targetendpoint; set => this.SetProperty(ref this.targetendpoint, value); }

        /// <summary>
        /// Gets or sets the ThemeKey Key.
        /// </summary>
        public int ThemeKey { get => this.themekey; set => this.SetProperty(ref this.themekey, value); }

        /// <summary>
        /// Gets or sets a value indicating whether the AutoOpenSearchOnListViews should be enabled.
        /// </summary>
        public bool AutoOpenSearchOnListViews { get => this.autoopensearchonlistviews; set => this.SetProperty(ref this.autoopensearchonlistviews, value); }

        /// <summary>
        /// Gets or sets a value indicating whether the app should AutoSync on startup.
        /// </summary>
        public bool AutoSync { get => this.autoSync; set => this.SetProperty(ref this.autoSync, value); }

        /// <summary>
        /// Gets or sets the ExternalCompanyKey.
        /// </summary>
        public int ExternalCompanyKey { get => this.externalCompanyKey; set => this.SetProperty(ref this.externalCompanyKey, value); }

        /// <summary>
        /// Gets or sets the ExternalCompanyName.
        /// </summary>
        public string ExternalCompanyName { get => this.externalCompanyName; set => this.SetProperty(ref this.externalCompanyName, value); }

        /// <summary>
        /// Gets or sets the IsMultiCompanyBuild.
        /// </summary>
        public string IsMultiCompanyBuild { get => this.isMultiCompanyBuild; set => this.SetProperty(ref this.isMultiCompanyBuild, value); }

        /// <summary>
        /// Gets or sets the ListGroupMode.
        /// </summary>
        public GroupCollapseMode ListGroupMode { get => this.listGroupMode; set => this.SetProperty(ref this.listGroupMode, value); }

        /// <summary>
        /// Is matching logon details.
        /// </summary>
        /// <param name="usr">Username as parameter.</param>
        /// <param name="pwd">Password as a parameter.</param>
        /// <returns>True if a match.</returns>
        public bool IsMatch(string usr, string pwd)
        {
            // A match is only possible when RememberPassword is set; with it off this returns
            // false even for correct credentials. Both comparisons are ordinal and case-sensitive.
            // The stored password is decrypted on every call. usr and pwd must not be null, since
            // Equals is called on them.
            return this.rememberPassword && usr.Equals(this.username) && pwd.Equals(this.DecryptedPassword);
        }
    }
}
