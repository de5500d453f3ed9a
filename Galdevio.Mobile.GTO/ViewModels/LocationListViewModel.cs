/*
 * Shows one customer's locations, grouped by the first letter of their names, with search,
 * collapsible group headers and a tap action that depends on the mode the page was opened in.
 * InitModels must run before use. It loads the customer, the permissions and the external comms,
 * builds the list, decides whether local adding and editing is allowed, and subscribes to a
 * refresh message; Unsubscribe removes that subscription. Tapping a location does one of three
 * things: it hands the location back to job creation, it sells or transfers a stock item there, or
 * it opens that location's equipment list. Searches filter the local list or query an external
 * Sites source, and the result replaces Locations.
 */
using Galdevio.Mobile.GTO.Data.Models;
using Galdevio.Mobile.GTO.Data.Models.OtherTables;
using Galdevio.Mobile.GTO.Helpers;
using Galdevio.Mobile.GTO.Interfaces;
using Galdevio.Mobile.GTO.Interfaces.ICore;
using Galdevio.Mobile.GTO.Models.Core;
using Galdevio.Mobile.GTO.Models.Stock;
using Galdevio.Mobile.GTO.Pages.Map;
using Galdevio.Mobile.GTO.Pages.Web;
using Galdevio.Mobile.GTO.Views.Customer;
using Galdevio.Mobile.GTO.Views.Stock;
using Galdevio.Mobile.GTO.Interfaces.ViewModels;
using Galdevio.Mobile.Locale;
using Newtonsoft.Json.Linq;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows.Input;
using System.Xml;
using System.Xml.Serialization;
using Xamarin.Forms;

namespace Galdevio.Mobile.GTO.ViewModels
{
    public class LocationListViewModel : BaseViewModel, IBaseViewModel
    {
        private readonly Guid customer_Guid;
        public bool isforjob;
        public bool IsForJob
        {
            get => isforjob;
            set => SetProperty(ref isforjob, value);
        }
        /// <summary>
        /// Used only for non-disposable stock items, where it picks the SellToCustomer type key
        /// over SiteTransfer.
        /// </summary>
        private bool _SellStock { get; set; }
        /// <summary>
        /// When this is non-null and IsForJob is false, tapping a location sells or moves this item
        /// instead of opening the equipment list.
        /// </summary>
        private readonly CylinderGroup _StockItem;

        /// <summary>
        /// Set in Subscribe. It is both the key this instance listens on and the message that
        /// ItemClicked and EditSelected send after saving, so it stays null until InitModels has
        /// run.
        /// </summary>
        private string RefreshMessage;
        private readonly IGTO GTO;
        private readonly IExternalCommsAccess _externalCommsAccess;
        private readonly IEquipmentCore _equipmentCore;

        public LocationListViewModel(Guid endCustomer_Guid, bool _job, CylinderGroup _stockItem, bool sellStock, IGTO gTO, IExternalCommsAccess externalCommsAccess, IEquipmentCore equipmentCore)
        {
            GTO = gTO;
            _externalCommsAccess = externalCommsAccess;
            customer_Guid = endCustomer_Guid;
            IsForJob = _job;
            _StockItem = _stockItem;
            _SellStock = sellStock;
            _equipmentCore = equipmentCore;
        }

        public async System.Threading.Tasks.Task InitModels()
        {
            IsBusy = true;

            Customer = GTO.Database.Get<EndCustomer>(x => x.LocalGuid.Equals(customer_Guid));
            Permissions = GTO.Database.Get<EngineerPermission>(x => !x.Deleted);
            ExternalComms = await _externalCommsAccess.InitAsync(GTO);
            RebindList();
            // Local add and edit are turned off whenever the external comms can supply either the
            // custom ListToCreateJob action or Sites data.
            AllowAddAndEdit = !(ExternalComms.IsCommsDataSufficient(ExternalCommsAccess.ModelTypeNames.Custom, ExternalCommsAccess.CustomActionTypes.ListToCreateJob) || ExternalComms.IsCommsDataSufficient(ExternalCommsAccess.ModelTypeNames.Sites));
            ExternalLocationsIntegration = ExternalComms.IsCommsDataSufficient(ExternalCommsAccess.ModelTypeNames.Sites);
            // Runs after the list is built. The message name depends on the navigation stack at
            // this moment, so the page should already be pushed.
            Subscribe();
            IsBusy = false;
        }

        private void Subscribe()
        {
            // The key is "Refresh" plus the type name of the page on top of the stack. If
            // Navigation or its stack is null or empty, the key is just "Refresh".
            RefreshMessage = "Refresh" + Navigation?.NavigationStack?.LastOrDefault()?.GetType()?.Name;
            MessagingCenter.Subscribe<object>(this, RefreshMessage, sender =>
            {
                Xamarin.Forms.Device.BeginInvokeOnMainThread(async () =>
                {
                    IsBusy = true;
                    // Reloads from the database and then reapplies currentSearchTerm, so an active
                    // filter still shows after a refresh.
                    RebindList();
                    IsBusy = false;
                    await Search(currentSearchTerm);
                });
            });
        }
        public void Unsubscribe() => MessagingCenter.Unsubscribe<object>(this, RefreshMessage);

        /// <summary>
        /// Rebuilds locationslist and unfilteredlocations from the database. ResetLocationsList
        /// applies the collapse mode only when no search is active.
        /// </summary>
        private void RebindList()
        {
            locationslist = GTO.Database.GetList<Location>(LocationCore.ListOfLocationsQuery(customer_Guid));
            unfilteredlocations = Group(locationslist);
            ResetLocationsList(unfilteredlocations);
        }

        private Location selectedItem;
        public Location SelectedItem
        {
            get => selectedItem;
            set => SetProperty(ref selectedItem, value);
        }

        ICommand _itemClicked;
        public ICommand ItemClicked => _itemClicked ?? (
            _itemClicked = new Command<Location>(async item =>
            {
                // Returns before IsBusy is set and before selection mode is reset, so a blocked
                // tap changes no state.
                if (ListSelectionBlocked) { return; }
                IsBusy = true;
                if (item != null)
                {
                    // A LocalID of 0 is treated as not yet stored. This can be a location built
                    // from external search results. It is saved under this customer, the list is
                    // told to refresh, and a sync is started if auto-sync is on.
                    if (item.LocalID.Equals(0))
                    {
                        item.EndCustomer_Guid = customer_Guid;
                        GTO.Database.Save(item);
                        MessagingCenter.Send<object>(new object(), RefreshMessage);
                        GTO.Sync.Background.InvokeSyncIfAutoSyncEnabled();
                    }
                    // The job mode wins over the stock mode. The location is sent back through the
                    // "CreateJobLocationSelected" message, and then this page is popped.
                    if (IsForJob)
                    {
                        MessagingCenter.Send(item, "CreateJobLocationSelected");
                        await Navigation.PopAsync();
                    }
                    else if (_StockItem != null)
                    {
                        // Disposable items open the sell view with the location reloaded by Guid.
                        // Other items first ask for confirmation. The text there is built as
                        // "{3}/" plus the resource text, so the sell label comes first, and
                        // placeholders 0 to 2 are the cylinder number, the customer name and the
                        // location name.
                        if (_StockItem.IsDisposable)
                        {
                            var endcustomerlocation = GTO.Database.Get<Location>(x => x.LocalGuid.Equals(item.LocalGuid));
                            var _view = new SellStockView(AppResources.App_ActionSheet_Sell, _StockItem, endcustomerlocation, Customer, GTO);
                            await Navigation.PushAsync(_view);
                        }
                        else if (await Xamarin.Forms.Application.Current.MainPage.DisplayAlert(AppResources.Pages_Customer_LocationListSiteTransferTitle, String.Format("{3}/" + AppResources.Pages_Customer_LocationListSiteTransferText, _StockItem.CylinderNumber, Customer.CustomerName, item.LocationName, AppResources.App_ActionSheet_Sell), AppResources.App_Alert_OK, AppResources.App_Alert_Cancel))
                        {
                            // Only the VesselStock of the first cylinder in the group is linked to
                            // the chosen location.
                            VesselStockLocation vesselstocklocation = new VesselStockLocation
                            {
                                VesselStockLocationTypeKey = _SellStock ? (int)CylinderLocation.VesselStockLocationTypeKey.SellToCustomer : (int)CylinderLocation.VesselStockLocationTypeKey.SiteTransfer,
                                LocalGuid = Guid.NewGuid(),
                                Location_Guid = item.LocalGuid,
                                VesselStock_Guid = _StockItem.CoreCylinders.First().VesselStock.LocalGuid
                            };
                            GTO.Database.Save(vesselstocklocation);

                            // The first CustomerListView in the stack is removed before the pop,
                            // so going back after the transfer does not return to the customer
                            // list.
                            var _customerListPage = Navigation.NavigationStack.FirstOrDefault(p => p is CustomerListView);
                            if (_customerListPage != null)
                            {
                                Navigation.RemovePage(_customerListPage);
                            }
                            await Navigation.PopAsync();
                        }
                    }
                    else
                    {
                        // When the page is used neither for a job nor for stock, a tap opens the
                        // equipment list of the tapped location.
                        await Navigation.PushAsync(new EquipmentListView(item.LocalGuid, GTO, _externalCommsAccess, _equipmentCore));
                    }
                }

                // Runs for null items as well, so a cleared selection still leaves selection mode.
                ResetListSelectionMode();
                IsBusy = false;
            })
        );

        ICommand _editSelected;
        public ICommand EditSelected => _editSelected ?? (
            _editSelected = new Command<Location>(async item =>
            {
                IsBusy = true;
                // Unlike ItemClicked, this saves a fresh Location that holds only the item's
                // LocalGuid and this customer, not the item's other fields. It then opens the
                // editor only if permissions allow editing.
                if (item.LocalID.Equals(0))
                {
                    Location _location = new Location
                    {
                        LocalGuid = item.LocalGuid,
                        EndCustomer_Guid = customer_Guid
                    };
                    GTO.Database.Save(_location);
                    MessagingCenter.Send<object>(new object(), RefreshMessage);
                    GTO.Sync.Background.InvokeSyncIfAutoSyncEnabled();
                }
                if (CanEditLocation())
                {
                    await Navigation.PushAsync(new LocationView(item.LocalGuid, GTO));
                }
                else
                {
                    await Xamarin.Forms.Application.Current.MainPage.DisplayAlert(AppResources.Pages_Customer_EquipmentListPermissionTitle, AppResources.Pages_Customer_EquipmentListPermissionText, AppResources.App_Alert_OK);
                }
                IsBusy = false;
            })
        );

        ICommand _helpTapped;
        public ICommand HelpTapped => _helpTapped ?? (
            _helpTapped = new Command(async () =>
            {
                IsBusy = true;
                await Navigation.PushAsync(new Web(WebUrl.Customer_LocationList, GTO));
                IsBusy = false;
            })
        );

        ICommand _addItem;
        public ICommand AddItem => _addItem ?? (
            _addItem = new Command(async () =>
            {
                IsBusy = true;
                if (CanAddLocation())
                {
                    // A new Guid is passed along with this customer's Guid, so LocationView
                    // creates a location for this customer.
                    await Navigation.PushAsync(new LocationView(Guid.NewGuid(), GTO, customer_Guid));
                }
                else
                {
                    await Xamarin.Forms.Application.Current.MainPage.DisplayAlert(AppResources.Pages_Customer_LocationListPermissionTitle, AppResources.Pages_Customer_LocationListPermissionText, AppResources.App_Alert_OK);
                }
                IsBusy = false;
            })
        );

        ICommand _searchCommand;
        public ICommand SearchCommand => _searchCommand ?? (
            _searchCommand = new Command<string>(async (text) =>
            {
                IsBusy = true;
                await Search(text);
                IsBusy = false;
            }));

        ICommand _groupHeaderTapped;
        public ICommand GroupHeaderTapped => _groupHeaderTapped ?? (
            _groupHeaderTapped = new Command<Grouping<string, Location>>(async comandObj =>
            {
                IsBusy = true;
                // The list is reloaded from the database before the tapped header is toggled. The
                // tapped group and the current Locations are passed to the helper, which returns
                // the new collection.
                locationslist = GTO.Database.GetList<Location>(LocationCore.ListOfLocationsQuery(customer_Guid));
                unfilteredlocations = Group(locationslist);
                Locations = await Utility.CollapseUnCollapseHeader(unfilteredlocations, ListGroupCollapseMode, comandObj, Locations);
                IsBusy = false;
            }));

        private bool allowaddandedit = true;
        public bool AllowAddAndEdit
        {
            get => allowaddandedit;
            set => SetProperty(ref allowaddandedit, value);
        }

        bool externallocationsintegrations = false;
        public bool ExternalLocationsIntegration
        {
            get => externallocationsintegrations;
            set => SetProperty(ref externallocationsintegrations, value);
        }

        /// <summary>
        /// Holds the last non-blank search text. The refresh handler and ResetLocationsList check
        /// it to know whether a filter is active.
        /// </summary>
        string currentSearchTerm = string.Empty;
        /// <summary>
        /// Holds the flat list from the database. The two grouped lists below are built from it,
        /// either whole or filtered.
        /// </summary>
        List<Location> locationslist = new List<Location>();
        ObservableCollection<Grouping<string, Location>> locations = new ObservableCollection<Grouping<string, Location>>();
        List<Grouping<string, Location>> unfilteredlocations = new List<Grouping<string, Location>>();
        List<Grouping<string, Location>> filteredlocations = new List<Grouping<string, Location>>();
        public async System.Threading.Tasks.Task Search(string text)
        {
            // Blank or whitespace text clears the term and shows the full grouped list again.
            if (!string.IsNullOrWhiteSpace(text))
            {
                List<Location> filteredlocationslist = new List<Location>();
                currentSearchTerm = text;

                if (ExternalLocationsIntegration)
                {
                    // The active logon's user name is sent as {"Username": ...} together with the
                    // search text. The reply is parsed by DeserializeExternalData.
                    var logon = await GTO.LogonDatabase.GetActiveItemAsync();
                    string jdata = new JObject(new JProperty("Username", logon.UserName)).ToString();
                    string json = await ExternalComms.GetRequest(ExternalCommsAccess.ModelTypeNames.Sites, jdata, text);
                    filteredlocationslist = DeserializeExternalData(json);
                }
                else
                {
                    // Matches a case-insensitive substring of either LocationName or StoreCode.
                    // For example, "ab" matches "Main Lab" and also a store code "AB12".
                    filteredlocationslist = locationslist.Where(n => n.LocationName.ToUpperInvariant().Contains(text.ToUpperInvariant()) || n.StoreCode.ToUpperInvariant().Contains(text.ToUpperInvariant())).ToList();
                }

                filteredlocations = Group(filteredlocationslist);
                ResetLocationsList(filteredlocations);
            }
            else
            {
                currentSearchTerm = string.Empty;
                ResetLocationsList(unfilteredlocations);
            }
        }

        /// <summary>
        /// Both checks return false while Permissions is null, that is, before InitModels has
        /// loaded them.
        /// </summary>
        public bool CanAddLocation() => Permissions?.AllowLocationAdd ?? false;
        public bool CanEditLocation() => Permissions?.AllowLocationEdit ?? false;

        List<Location> DeserializeExternalData(string data)
        {
            // Takes the DataType of the first model whose ModelTypeKey is 3. With no such model
            // the value is empty, the switch falls to default, and the result is an empty list.
            var datatype = ExternalComms.Models.Where(m => m.ModelTypeKey == 3)?.FirstOrDefault()?.DataType ?? string.Empty;

            List<Location> tempobjectlist = new List<Location>();
            try
            {
                List<Location> RS = new List<Location>();

                switch (datatype)
                {
                    case "JSON":
                        RS = Newtonsoft.Json.JsonConvert.DeserializeObject<List<Location>>((data).ToString());
                        break;
                    case "XML":
                        var serializer = new XmlSerializer(typeof(List<Location>));
                        // DTD processing is prohibited and no XmlResolver is set, so the reader
                        // does not process document type definitions or fetch external resources.
                        using (var reader = new StringReader((data).ToString()))
                        using (var xmlReader = XmlReader.Create(reader, new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null }))
                        {
                            RS = (List<Location>)serializer.Deserialize(xmlReader);
                        }
                        break;
                    default:
                        break;
                }
                // Each result is assigned to this customer and given a new LocalGuid. Any
                // exception, including one from parsing, is sent as an "OnError" message, and the
                // list built so far (empty in that case) is returned.
                RS.ForEach(x =>
                {
                    x.EndCustomer_Guid = customer_Guid;
                    x.LocalGuid = Guid.NewGuid();
                });

                tempobjectlist.AddRange(RS);
            }
            catch (Exception ex)
            {
                MessagingCenter.Send(new object(), "OnError", ex);
            }
            return tempobjectlist;
        }

        public ObservableCollection<Grouping<string, Location>> Locations
        {
            get => locations;
            set => SetProperty(ref locations, value);
        }
        /// <summary>
        /// This method is async void and its callers do not wait for it, so Locations may be
        /// replaced after the call has returned. With no active search, the configured collapse
        /// mode is applied. With a search, all matching groups are shown as they are.
        /// </summary>
        private async void ResetLocationsList(IEnumerable<Grouping<string, Location>> list)
        {
            if (string.IsNullOrWhiteSpace(currentSearchTerm))
            {
                Locations = await Utility.CollapseUnCollapseHeader(list.ToList(), ListGroupCollapseMode);
            }
            else
            {
                Locations = new ObservableCollection<Grouping<string, Location>>(list);
            }
        }

        /// <summary>
        /// The key is the first uppercased letter of LocationName, so "alpha" and "Avenue" share
        /// the group "A". Empty names form a group with an empty key. Groups follow the order in
        /// which their first member appears.
        /// </summary>
        private List<Grouping<string, Location>> Group(IEnumerable<Location> locations) => locations
            .GroupBy(x => x.LocationName.ToUpperInvariant().Length > 0 ? x.LocationName.ToUpperInvariant().Substring(0, 1) : string.Empty)
            .Select(x => new Grouping<string, Location>(x.Key, x, x.Count(), ""))
            .ToList();

        IExternalCommsAccess externalComms;
        public IExternalCommsAccess ExternalComms
        {
            get => externalComms;
            set => SetProperty(ref externalComms, value);
        }

        private EngineerPermission settings;
        public EngineerPermission Permissions
        {
            get => settings;
            set => SetProperty(ref settings, value);
        }

        private EndCustomer endcustomer;
        public EndCustomer Customer
        {
            get => endcustomer;
            set => SetProperty(ref endcustomer, value);
        }
    }
}
