/*
 * Backs a customer list page. It loads the active logon and the engineer permissions, then reads
 * the non-deleted customers for the logon's external company from the local database, sorts them
 * by name and groups them under the first upper-cased letter of the name. InitModels must run
 * before anything else, because RebindList reads MyLogonData and Subscribe reads the navigation
 * stack to name its refresh message. A search either filters the local list or, when an external
 * customer integration is configured, queries the external service and deserializes its reply.
 * Picking a customer either hands it back to job creation by message or opens its locations, and
 * adding or editing is gated by permissions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Xml.Serialization;
using System.Windows.Input;

using Xamarin.Forms;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;


using Galdevio.Mobile.GTO.Data.Models;
using Galdevio.Mobile.GTO.Data.Models.OtherTables;
using Galdevio.Mobile.GTO.Helpers;
using Galdevio.Mobile.GTO.Views.Customer;
using Galdevio.Mobile.GTO.Pages;
using Galdevio.Mobile.GTO.Interfaces;
using Galdevio.Mobile.GTO.Interfaces.ViewModels;
using Galdevio.Mobile.GTO.Interfaces.ICore;
using Galdevio.Mobile.GTO.Models.Core;
using Galdevio.Mobile.GTO.Pages.Web;
using Galdevio.Mobile.GTO.Models.Stock;
using Galdevio.Mobile.Locale;

namespace Galdevio.Mobile.GTO.ViewModels
{
    public class CustomerListViewModel : BaseViewModel, IBaseViewModel
    {
        #region Members

        /// <summary>
        /// Holds the engineer permissions exposed as Permissions. It stays null until InitModels
        /// runs, and while it is null CanEditCustomer and CanAddCustomer both deny.
        /// </summary>
        EngineerPermission settings;


        ILogonData myLogonData;

        string _editIcon = "\uF304";

        public bool isEdititing = false;
        public bool isforjob = false;

        /// <summary>
        /// StockItem and SellStock are not used in this class; they are only passed on to
        /// LocationListView.
        /// </summary>
        CylinderGroup StockItem;
        bool SellStock = false;
        bool allowaddandedit = true;
        /// <summary>
        /// Remembers the last non-blank search so a refresh can apply it again. An empty value
        /// means the unfiltered list is showing, and ResetCustomersList then applies the group
        /// collapse mode.
        /// </summary>
        string currentSearchTerm = string.Empty;
        /// <summary>
        /// Stored so that Unsubscribe removes the same message name that Subscribe registered.
        /// </summary>
        string RefreshMessage;
        bool externalcustomersintegrations = false;

        IGTO GTO;
        IExternalCommsAccess _externalCommsAccess;
        IEquipmentCore _equipmentCore;
        #endregion

        #region Constructor
        /// <summary>
        /// Only stores dependencies and flags; no data is loaded until InitModels is awaited.
        /// </summary>
        public CustomerListViewModel(IGTO gTO, IExternalCommsAccess externalCommsAccess, IEquipmentCore equipmentCore, bool job = false, CylinderGroup stockItem = null, bool sellStock = false)
        {
            GTO = gTO;
            _externalCommsAccess = externalCommsAccess;
            _equipmentCore = equipmentCore;
            IsForJob = job;
            StockItem = stockItem;
            SellStock = sellStock;
        }
        #endregion

        #region Methods

        public async Task InitModels()
        {
            IsBusy = true;

            MyLogonData = await GTO.LogonDatabase.GetActiveItemAsync();
            Permissions = GTO.Database.Get<EngineerPermission>(x => x.Deleted == false);

            // AllowAddAndEdit is true only when neither a custom ListToCreateJob action nor a
            // Customers model is configured for external comms. ExternalCustomersIntegration is
            // the second check on its own, so whenever it is true, AllowAddAndEdit is false.
            AllowAddAndEdit = !_externalCommsAccess.IsCommsDataSufficient(ExternalCommsAccess.ModelTypeNames.Custom, ExternalCommsAccess.CustomActionTypes.ListToCreateJob) 
                              && !_externalCommsAccess.IsCommsDataSufficient(ExternalCommsAccess.ModelTypeNames.Customers, ExternalCommsAccess.CustomActionTypes.Unknown);
            ExternalCustomersIntegration = _externalCommsAccess.IsCommsDataSufficient(ExternalCommsAccess.ModelTypeNames.Customers, ExternalCommsAccess.CustomActionTypes.Unknown);

            // RebindList must come after MyLogonData is loaded, because its query uses the logon's
            // ExternalCompanyKey.
            RebindList();
            Subscribe();

            IsBusy = false;
        }


        void Subscribe()
        {
            // The name comes from the type of the top page, so a top page of type X listens for
            // "RefreshX". With an empty stack the name is just "Refresh".
            RefreshMessage = "Refresh" + Navigation.NavigationStack.LastOrDefault()?.GetType().Name;

            MessagingCenter.Subscribe<object>(this, RefreshMessage, (sender) =>
            {
                // Marshals onto the main thread because the handler replaces the bound Customers
                // collection.
                Device.BeginInvokeOnMainThread(async () =>
                {
                    IsBusy = true;

                    RebindList();

                    IsBusy = false;
                    //if we come back from another page we need to refresh the list (because of add or edit)
                    await Search(currentSearchTerm);
                });
            });
        }



        /// <summary>
        /// Non-blank text filters and is remembered. Blank or null text clears the term and
        /// restores the grouped list built by the last RebindList.
        /// </summary>
        public async Task Search(string text)
        {
            if (!string.IsNullOrWhiteSpace(text))
            {
                currentSearchTerm = text;

                IEnumerable<EndCustomer> filteredcustomers = null;
                if (ExternalCustomersIntegration)
                {
                    // The request body is a JSON object holding only the active user name; the
                    // search text is passed as a separate argument.
                    ILogonData logondata = await GTO.LogonDatabase.GetActiveItemAsync();
                    var data = new JObject(
                        new JProperty("Username", logondata.UserName)
                    );

                    var result = await _externalCommsAccess.GetRequest(ExternalCommsAccess.ModelTypeNames.Customers, data.ToString(), text);
                    filteredcustomers = await DeserializeExternalData(result);
                }
                else
                {
                    // Case-insensitive substring match on either name or account code. For
                    // example, "ab" matches a name containing "AB" in any case, or the account
                    // code "XAB01".
                    filteredcustomers = customersList.Where(n => n.CustomerName.ToUpperInvariant().Contains(text.ToUpperInvariant()) || n.AccountCode.ToUpperInvariant().Contains(text.ToUpperInvariant()));
                }

                // Results are sorted, grouped and kept in filteredcustomers. Because the term is
                // now non-empty, ResetCustomersList shows them without collapsing.
                this.filteredcustomers = Group(Order(filteredcustomers)).ToList();
                ResetCustomersList(this.filteredcustomers);
            }
            else
            {
                currentSearchTerm = string.Empty;

                ResetCustomersList(unfilteredcustomers);
            }
        }

        /// <summary>
        /// The format is taken from the DataType of the Customers model entry: "JSON" or "XML". Any
        /// other or missing value returns an empty list. Exceptions are not thrown; they are
        /// broadcast as an "OnError" message, and whatever list was built so far is returned.
        /// </summary>
        private async Task<List<EndCustomer>> DeserializeExternalData(string data)
        {
            var datacahenames = _externalCommsAccess.Models.Where(m => m.ModelTypeKey == (int)ExternalCommsAccess.ModelTypeNames.Customers).FirstOrDefault()?.DataType ?? string.Empty;
            var customers = new List<EndCustomer>();

            try
            {
                var edatabse = GTO.Database.Get<EngineerData>(x => x.Deleted == false);

                switch (datacahenames)
                {
                    case "JSON":
                        // A JSON body that deserializes to null, such as the literal null, becomes
                        // an empty list.
                        customers = JsonConvert.DeserializeObject<List<EndCustomer>>(data.ToString()) ?? new List<EndCustomer>();
                        break;

                    case "XML":
                        XmlSerializer serializer = new XmlSerializer(typeof(List<EndCustomer>));

                        using (System.IO.StringReader reader = new System.IO.StringReader(data.ToString()))
                        {
                            customers = (List<EndCustomer>)serializer.Deserialize(reader);
                        }
                        break;
                }

                // Each customer is stamped with the engineer's ClientCustomerKey and a fresh
                // LocalGuid. The commands below save a customer whose LocalID is 0 before
                // navigating by that Guid.
                customers.ForEach(x => {
                    x.ClientCustomerKey = edatabse.ClientCustomerKey;
                    x.LocalGuid = Guid.NewGuid();
                });
            }
            catch (Exception exception)
            {
                MessagingCenter.Send<object, Exception>(new object(), "OnError", exception);
            }

            return customers;
        }

        /// <summary>
        /// Must be called by the owner when the page goes away, or the refresh handler stays
        /// registered.
        /// </summary>
        public void Unsubscribe()
        {
            MessagingCenter.Unsubscribe<object>(this, RefreshMessage);
        }

        private void RebindList()
        {
            // Selects rows whose EnterpriseCompanyKey (null counts as 0) equals the logon's
            // ExternalCompanyKey and which are not deleted.
            customersList = GTO.Database.GetList<EndCustomer>($" SELECT * FROM EndCustomer WHERE ifnull(EnterpriseCompanyKey, 0) = {MyLogonData.ExternalCompanyKey} AND Deleted = False ");
            unfilteredcustomers = Group(Order(customersList)).ToList();
            ResetCustomersList(unfilteredcustomers);

        }

        /// <summary>
        /// customersList holds the raw rows, unfilteredcustomers their full grouping,
        /// filteredcustomers the last search result, and customers the collection bound to the
        /// page.
        /// </summary>
        List<EndCustomer> customersList = new List<EndCustomer>();
        ObservableCollection<Grouping<string, EndCustomer>> customers = new ObservableCollection<Grouping<string, EndCustomer>>();
        List<Grouping<string, EndCustomer>> unfilteredcustomers = new List<Grouping<string, EndCustomer>>();
        List<Grouping<string, EndCustomer>> filteredcustomers = new List<Grouping<string, EndCustomer>>();

        /// <summary>
        /// async void, so callers do not wait; Customers is replaced once collapsing finishes. With
        /// no search term, the groups pass through CollapseUnCollapseHeader using the current
        /// ListGroupCollapseMode and no tapped header. With a term, they are shown as given.
        /// </summary>
        private async void ResetCustomersList(List<Grouping<string, EndCustomer>> list)
        {
            if (string.IsNullOrWhiteSpace(currentSearchTerm))
            {
                ObservableCollection<Grouping<string, EndCustomer>> collapsed = await Utility.CollapseUnCollapseHeader<string, EndCustomer>(list.ToList(), ListGroupCollapseMode, null, null);
                Customers = new ObservableCollection<Grouping<string, EndCustomer>>(collapsed);
            }
            else
            {
                Customers = new ObservableCollection<Grouping<string, EndCustomer>>(list);
            }
        }

        ICommand _groupHeaderTapped;
        /// <summary>
        /// Reloads the full list from the database rather than using the current search result. It
        /// passes the tapped group and the current Customers to CollapseUnCollapseHeader, so the
        /// result reflects toggling that one header.
        /// </summary>
        public ICommand GroupHeaderTapped => _groupHeaderTapped ?? (_groupHeaderTapped = new Command<Grouping<string, EndCustomer>>(async (comandObj) =>
        {
            IsBusy = true;

            customersList = GTO.Database.GetList<EndCustomer>($" SELECT * FROM EndCustomer WHERE ifnull(EnterpriseCompanyKey, 0) = {MyLogonData.ExternalCompanyKey} AND Deleted = False ");
            ObservableCollection<Grouping<string, EndCustomer>> collapsed = await Utility.CollapseUnCollapseHeader<string, EndCustomer>(Group(Order(customersList)).ToList(), ListGroupCollapseMode, comandObj, Customers);

            Customers = new ObservableCollection<Grouping<string, EndCustomer>>(collapsed);
            IsBusy = false;
        }));

        private IEnumerable<EndCustomer> Order(IEnumerable<EndCustomer> customers)
        {
            // Sorts by CustomerName with the default string comparer; Group relies on this order.
            return customers.OrderBy(x => x.CustomerName);
        }

        private IEnumerable<Grouping<string, EndCustomer>> Group(IEnumerable<EndCustomer> customers)
        {
            // The key is the first character of the upper-cased name, so "delta" goes under "D",
            // and an empty name goes under an empty key. GroupBy keeps first-appearance order, so
            // groups and their members stay sorted by name. Each Grouping gets its key, its
            // members, their count and an empty fourth argument.
            return customers.GroupBy(x => x.CustomerName.ToUpperInvariant().Length > 0 ? x.CustomerName.ToUpperInvariant().Substring(0, 1) : string.Empty)
                            .Select(x => new Grouping<string, EndCustomer>(x.Key, x, x.Count(), ""));
        }

        public ObservableCollection<Grouping<string, EndCustomer>> Customers
        {
            get { return customers; }
            set { SetProperty(ref customers, value); }
        }


        ICommand _helpTapped;
        public ICommand HelpTapped
        {
            get
            {
                return _helpTapped ?? (_helpTapped = new Command(async () =>
                {
                    IsBusy = true;

                    await Navigation.PushAsync(new Web(WebUrl.Customer_CustomerList, GTO));

                    IsBusy = false;
                })); ;
            }
        }

        ICommand _editSelected;
        public ICommand EditSelected
        {
            get
            {
                // A customer with LocalID 0, such as one from an external search, is saved before
                // the permission check, so it is stored even when editing is refused. CustomerView
                // then loads it by LocalGuid.
                return _editSelected ?? (_editSelected = new Command<EndCustomer>(async (EndCustomer item) =>
                {
                    IsBusy = true;

                    if (item.LocalID.Equals(0)) GTO.Database.Save(item);

                    if (CanEditCustomer())
                    {
                        await Navigation.PushAsync(new CustomerView(item.LocalGuid, GTO));
                    }
                    else
                    {
                        await Application.Current.MainPage.DisplayAlert(AppResources.Pages_Customer_Customer_CustomerListAddCustomerPermissionTitle, AppResources.Pages_Customer_Customer_CustomerListAddCustomerPermissionText, AppResources.App_Alert_OK);
                    }

                    IsBusy = false;
                })); ;
            }
        }

        ICommand _viewSelected;
        public ICommand ViewSelected
        {
            get
            {
                // In job mode the customer is sent as "CreateJobCustomerSelected" and the page
                // pops. Otherwise its locations open, with the job flag false and the stock item
                // and sell flag passed through.
                return _viewSelected ?? (_viewSelected = new Command<EndCustomer>(async (EndCustomer item) =>
                {
                    IsBusy = true;

                    if (item.LocalID.Equals(0)) GTO.Database.Save(item);

                    if (IsForJob)
                    {
                        MessagingCenter.Send<EndCustomer>(item, "CreateJobCustomerSelected");

                        await Navigation.PopAsync();
                    }
                    else
                    {
                        await Navigation.PushAsync(new LocationListView(item.LocalGuid, GTO, _externalCommsAccess, _equipmentCore, false, StockItem, SellStock));
                    }

                    IsBusy = false;
                })); ;
            }
        }


        ICommand _addItem;
        public ICommand AddItem
        {
            get
            {
                return _addItem ?? (_addItem = new Command(async () =>
                {
                    IsBusy = true;


                    if (CanAddCustomer())
                    {
                        // A new Guid tells CustomerView to create a customer rather than load one.
                        await Navigation.PushAsync(new CustomerView(Guid.NewGuid(), GTO));
                    }
                    else
                    {
                        await Application.Current.MainPage.DisplayAlert(AppResources.Pages_Customer_Customer_CustomerListAddCustomerPermissionTitle, AppResources.Pages_Customer_Customer_CustomerListAddCustomerPermissionText, AppResources.App_Alert_OK);
                    }


                    IsBusy = false;
                }));
            }
        }


        EndCustomer selectedItem;
        public EndCustomer SelectedItem
        {
            get { return selectedItem; }
            set { SetProperty(ref selectedItem, value); }
        }


        ICommand _itemClicked;
        public ICommand ItemClicked
        {
            get
            {
                return _itemClicked ?? (_itemClicked = new Command<EndCustomer>(async (EndCustomer item) =>
                {
                    // Taps are ignored while list selection is blocked. Otherwise this follows the
                    // same path as ViewSelected and then resets the selection mode.
                    if (ListSelectionBlocked) return;

                    IsBusy = true;

                    if (item.LocalID.Equals(0)) GTO.Database.Save(item);

                    if (IsForJob)
                    {
                        MessagingCenter.Send<EndCustomer>(item, "CreateJobCustomerSelected");

                        await Navigation.PopAsync();
                    }
                    else
                    {
                        await Navigation.PushAsync(new LocationListView(item.LocalGuid, GTO, _externalCommsAccess, _equipmentCore, false, StockItem, SellStock));
                    }

                    ResetListSelectionMode();
                    IsBusy = false;
                })); ;
            }
        }

        bool CanEditCustomer()
        {
            // Null permissions or a missing flag deny.
            return this.Permissions?.AllowCustomerEdit ?? false;
        }

        bool CanAddCustomer()
        {
            return this.Permissions?.AllowCustomerAdd ?? false;
        }


        ICommand _searchCommand;
        public ICommand SearchCommand
        {
            get
            {
                // Wraps Search with the busy flag so the page shows progress during external
                // requests.
                return _searchCommand ?? (_searchCommand = new Command<string>(async (text) =>
                {
                    IsBusy = true;

                    await Search(text);

                    IsBusy = false;
                })); ;
            }
        }
        #endregion

        #region Properties


        public EngineerPermission Permissions
        { get { return settings; } set { SetProperty(ref settings, value); } }

        public ILogonData MyLogonData
        { get { return myLogonData; } set { SetProperty(ref myLogonData, value); } }

        public bool IsEditing
        { get { return isEdititing; } set { SetProperty(ref isEdititing, value); } }

        public string EditIcon
        { get { return _editIcon; } set { SetProperty(ref _editIcon, value); } }

        public bool IsForJob
        { get { return isforjob; } set { SetProperty(ref isforjob, value); } }

        /// <summary>
        /// Defaults to true until InitModels computes it from the external comms configuration.
        /// </summary>
        public bool AllowAddAndEdit
        { get { return allowaddandedit; } set { SetProperty(ref allowaddandedit, value); } }

        public bool ExternalCustomersIntegration
        { get { return externalcustomersintegrations; } set { SetProperty(ref externalcustomersintegrations, value); } }

        #endregion

    }
}
