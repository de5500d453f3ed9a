/*
 * Lets the user pick an external company, either after logon or from settings. InitModels loads
 * the comms access, the non-deleted engineer permissions and the company list JSON cached on GTO,
 * then RebindList sorts the companies by name into UnfilteredCompanyList. SearchCommand switches
 * the bound CompanyList between that list and a filtered one. ItemClicked saves the chosen company
 * on the active logon record and navigates on. Logout stops sync, closes the database and makes a
 * new Logon page the root of the navigation stack.
 */
using Galdevio.Mobile.Locale;
using Galdevio.Mobile.GTO.Data.Models;
using Galdevio.Mobile.GTO.Data.Models.OtherTables;
using Galdevio.Mobile.GTO.Interfaces;
using Galdevio.Mobile.GTO.Interfaces.ICore;
using Galdevio.Mobile.GTO.Interfaces.ViewModels;
using Galdevio.Mobile.GTO.ViewModels;
using Galdevio.Mobile.GTO.Views.Logon;
using Microsoft.AppCenter.Crashes;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;


namespace Galdevio.Mobile.GTO.ViewModels
{
    /// <summary>
    /// CompanyList only ever points at UnfilteredCompanyList or FilteredCompanyList, so clearing a
    /// search brings back the sorted list without rebuilding it.
    /// </summary>
    public class ExternalCompanyListViewModel : BaseViewModel, IBaseViewModel
    {
        IGTO GTO;
        private IExternalCommsAccess _externalCommsAccess;
        private IEquipmentCore _equipmentCore;
        private bool _isFromSettings;
        /// <summary>
        /// Chooses the route after a selection: true pops straight back, false replaces this page
        /// with LandingView.
        /// </summary>
        public bool IsFromSettings { get => _isFromSettings; set => SetProperty(ref _isFromSettings, value); }

        public ExternalCompanyListViewModel(IGTO gTO, IExternalCommsAccess externalCommsAccess, IEquipmentCore equipmentCore, bool isFromSettings = false)
        {
            GTO = gTO;
            _externalCommsAccess = externalCommsAccess;
            _equipmentCore = equipmentCore;
            IsFromSettings = isFromSettings;
        }

        public async Task InitModels()
        {
            IsBusy = true;
            // The returned access is what gets bound as ExternalComms; the injected
            // _externalCommsAccess is still the one handed to LandingView.
            ExternalComms = await _externalCommsAccess.InitAsync(GTO);

            Permissions = GTO.Database.Get<EngineerPermission>(x => !x.Deleted);

            // When the cached response is null or empty, Companies keeps its previous value, which
            // is null on the first call, so RebindList leaves CompanyList unset.
            if (!string.IsNullOrEmpty(GTO.CompanyListResponse))
            {
                Companies = JsonConvert.DeserializeObject<List<Company>>(GTO.CompanyListResponse);
            }
            RebindList();
            IsBusy = false;
        }

        void RebindList()
        {
            // The lifted comparison on a null list yields false, so both a null and an empty list
            // skip the rebind.
            if (Companies?.Count() > 0)
            {
                UnfilteredCompanyList = new ObservableCollection<Company>(Order(Companies));

                ResetList(UnfilteredCompanyList);
            }
        }


        public bool NotRunningExternal { get; set; }


        void ResetList(ObservableCollection<Company> list)
        {
            CompanyList = list;
        }

        IEnumerable<Company> Order(IEnumerable<Company> companies)
        {
            // ToList runs the sort once, so the result is not re-sorted each time it is
            // enumerated.
            return companies.OrderBy(x => x.Name).ToList<Company>();
        }

        private ObservableCollection<Company> _companyList;
        public ObservableCollection<Company> CompanyList { get => _companyList; set => SetProperty(ref _companyList, value); }

        private ObservableCollection<Company> _unfilteredCompanyList;
        public ObservableCollection<Company> UnfilteredCompanyList { get => _unfilteredCompanyList; set => SetProperty(ref _unfilteredCompanyList, value); }

        private ObservableCollection<Company> _filteredCompanyList = new ObservableCollection<Company>();
        public ObservableCollection<Company> FilteredCompanyList { get => _filteredCompanyList; set => SetProperty(ref _filteredCompanyList, value); }

        private List<Company> _companies;
        public List<Company> Companies { get => _companies; set => SetProperty(ref _companies, value); }

        private IExternalCommsAccess externalComms;
        public IExternalCommsAccess ExternalComms { get => externalComms; set => SetProperty(ref externalComms, value); }

        private EngineerPermission settings;
        public EngineerPermission Permissions { get => settings; set => SetProperty(ref settings, value); }

        private ICommand _itemClicked;
        public ICommand ItemClicked
        {
            get
            {
                // The command is built on first access and cached, so each binding shares one
                // instance.
                return _itemClicked ?? (_itemClicked = new Xamarin.Forms.Command<Company>(async (item) =>
                {
                    // When selection is blocked it returns before IsBusy is set, so the finally
                    // block does not run either.
                    if (ListSelectionBlocked)
                    {
                        return;
                    }

                    IsBusy = true;
                    try
                    {
                        // If no active logon record comes back, the property assignment throws and
                        // the exception goes out through the OnError message below.
                        var logonData = await GTO.LogonDatabase.GetActiveItemAsync();
                        logonData.ExternalCompanyKey = item.ID;
                        logonData.ExternalCompanyName = item.Name;

                        await GTO.LogonDatabase.SaveItemAsync(logonData);

                        if (IsFromSettings)
                        {
                            await Navigation.PopAsync();
                        }
                        else
                        {
                            // Putting LandingView under the current top page and then popping
                            // swaps this page for the landing page. With an empty stack nothing
                            // navigates, but the company is still saved.
                            Page attachedLandingPage = Navigation.NavigationStack.LastOrDefault();
                            if (attachedLandingPage != null)
                            {
                                Navigation.InsertPageBefore(new LandingView(GTO, _externalCommsAccess, _equipmentCore), attachedLandingPage);
                                await Navigation.PopAsync();
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        MessagingCenter.Send<object, Exception>(this, "OnError", ex);
                    }
                    finally
                    {
                        // Runs on success and on failure, so the list is always re-enabled and the
                        // busy flag cleared.
                        ResetListSelectionMode();
                        IsBusy = false;
                    }
                }
                ));
            }
        }

        private ICommand _searchCommand;
        public ICommand SearchCommand
        {
            get
            {
                return _searchCommand ?? (_searchCommand = new Xamarin.Forms.Command<string>(async (string text) =>
                {
                    IsBusy = true;
                    await Search(text);
                    IsBusy = false;
                }
                ));
            }
        }

        /// <summary>
        /// Holds the last non-blank search text; a blank search clears it.
        /// </summary>
        string currentSearchTerm = string.Empty;

        async Task Search(string text)
        {
            // Blank or whitespace input restores the full sorted list. Otherwise matching is
            // case-insensitive: "ac" upper-cases to "AC" and matches both "Acme" and "Pacific".
            if (!string.IsNullOrWhiteSpace(text))
            {
                currentSearchTerm = text;
                IEnumerable<Company> result = null;

                // Filtering always starts from Companies rather than the shown list, so narrowing
                // a search never depends on an earlier result.
                result = (Companies ?? new List<Company>()).Where(n => n.Name.ToUpperInvariant().Contains(text.ToUpperInvariant()));

                FilteredCompanyList = new ObservableCollection<Company>(Order(result));

                ResetList(FilteredCompanyList);
            }
            else
            {
                currentSearchTerm = string.Empty;
                ResetList(UnfilteredCompanyList);
            }
        }

        private ICommand _logout;
        public ICommand Logout
        {
            get
            {
                return _logout ?? (_logout = new Xamarin.Forms.Command(async () =>
                {
                    // Cancel returns false and leaves the session untouched.
                    bool result = await Application.Current.MainPage.DisplayAlert(AppResources.App_Logout, AppResources.Pages_FGas_CreateJobPromptTitle, AppResources.App_Alert_OK, AppResources.App_Alert_Cancel);
                    if (result)
                    {
                        // Background sync is stopped and the database closed before any page
                        // change, so nothing keeps writing after logout.
                        GTO.Sync.Background.Stop(true);
                        GTO.Database.Close();

                        // Inserting Logon before the first page makes it the new root, and
                        // PopToRootAsync then removes everything above it. With an empty stack,
                        // Logon is pushed and becomes the root itself.
                        Page attachedLoginPage = Navigation.NavigationStack.FirstOrDefault();

                        if (attachedLoginPage != null)
                            Navigation.InsertPageBefore(new Logon(), attachedLoginPage);
                        else
                            await Navigation.PushAsync(new Logon());

                        await Navigation.PopToRootAsync();
                    }

                }
                ));
            }
        }

        public void Unsubscribe()
        {
        }
    }

    /// <summary>
    /// Filled from the company list JSON, where Newtonsoft matches the ID and Name properties.
    /// Setting either one raises a change notification through SetProperty.
    /// </summary>
    public class Company : BaseModel
    {
        private int id;
        public int ID { get => id; set => SetProperty(ref id, value); }

        private string name;
        public string Name { get => name; set => SetProperty(ref name, value); }
    }
}
