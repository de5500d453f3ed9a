/*
 * Searches an external service for customer jobs, turns the JSON or XML reply into dynamic
 * records, groups them for a list and opens a detail view for a tapped record. The constructor
 * stores the injected services and starts InitModels without waiting for it; that call loads
 * ExternalComms and picks Model, and a search needs both. SearchCommand sends the query with the
 * logged-on user name and passes the raw reply to DeserializeExternalData, which sets SearchResult
 * and copies mapped fields onto each record. GroupSearchData then groups the records and
 * ExternalList is replaced. ItemClicked copies the tapped record and pushes ExternalItemView with
 * the same services.
 */
using Galdevio.Mobile.GTO.Data.Models.OtherTables;
using Galdevio.Mobile.GTO.Helpers;
using Galdevio.Mobile.GTO.Interfaces;
using Galdevio.Mobile.GTO.Interfaces.ICore;
using static Galdevio.Mobile.GTO.Models.Core.ExternalCommsAccess;
using Galdevio.Mobile.GTO.Views.Custom;
using Galdevio.Mobile.Locale;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Dynamic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace Galdevio.Mobile.GTO.ViewModels
{
    public class ExternalListViewModel : BaseViewModel, Interfaces.ViewModels.IBaseViewModel
    {
        #region Dependancy Injection
        private IGTO GTO;
        private IExternalCommsAccess _externalCommsAccess;
        private IEquipmentCore _equipmentCore;
        #endregion

        #region Constructor

        public ExternalListViewModel(IGTO gTO, IExternalCommsAccess externalCommsAccess, IEquipmentCore equipmentCore)
        {
            GTO = gTO;
            _externalCommsAccess = externalCommsAccess;
            _equipmentCore = equipmentCore;
            SearchResult = string.Empty;
            ExternalList = new ObservableCollection<IGrouping<object, object>>();

            // The task runs in the background. Until it completes, ExternalComms and Model stay
            // null, and SearchCommand reads both.
            InitModels().SafeFireAndForget();
        }

        #endregion

        #region Methods

        public async Task InitModels()
        {
            this.ExternalComms = await this._externalCommsAccess.InitAsync(GTO);
            // Takes the first model whose type is CustomerSearch and whose action is Search. If
            // none matches, FirstOrDefault leaves Model null.
            this.Model = this.ExternalComms.Models.Where(m => m.ModelTypeKey == (int)ModelTypeNames.CustomerSearch && m.ActionType == (int)CustomActionTypes.Search).FirstOrDefault();
        }

        /// <summary>
        /// Returns a list of ExpandoObject records. The list is empty for a blank reply, for a
        /// status-code reply, or when anything inside the try block fails.
        /// </summary>
        private IEnumerable<object> DeserializeExternalData(string data)
        {
            string dataType = this.Model.DataType;

            List<ExpandoObject> expandoData = new List<ExpandoObject>();
            if (string.IsNullOrWhiteSpace(data))
                return expandoData;
            
            // A reply that begins with this prefix is shown as-is in SearchResult and yields no
            // items. Because SearchResult is then non-empty, SearchCommand does not replace it
            // with the offline text.
            if (data.StartsWith("HTTP Status Code"))
            {
                this.SearchResult = data;
                return expandoData;
            }

            try
            {
                switch (dataType)
                {
                    case "JSON":
                        expandoData = JsonConvert.DeserializeObject<List<ExpandoObject>>(data);
                        break;
                    case "XML":
                        // DTDs are prohibited and no resolver is set, so the reader does not
                        // resolve any DTD or external entity. Each child of the root becomes one
                        // record, and each child element of that becomes a string field keyed by
                        // its local name. For example, <Items><Item><Name>A</Name></Item></Items>
                        // gives one record with Name = "A". A repeated field name keeps its last
                        // value.
                        using (StringReader sr = new StringReader(data))
                        using (System.Xml.XmlReader xmlReader = System.Xml.XmlReader.Create(sr, new System.Xml.XmlReaderSettings { DtdProcessing = System.Xml.DtdProcessing.Prohibit, XmlResolver = null }))
                        {
                            System.Xml.Linq.XDocument document = System.Xml.Linq.XDocument.Load(xmlReader);
                            expandoData = document.Root.Elements().Select(element =>
                            {
                                ExpandoObject expando = new ExpandoObject();
                                IDictionary<string, object> fields = expando;
                                foreach (System.Xml.Linq.XElement field in element.Elements())
                                    fields[field.Name.LocalName] = field.Value;
                                return expando;
                            }).ToList();
                        }
                        break;
                    default:
                        // Any other data type falls to the catch below, which reports it through
                        // OnError and returns an empty list.
                        throw new Exception("No Data Type recorded for Customer External Comms Model");
                }

                // The count is written before the mapping loop. If mapping then fails, the count
                // text stays in SearchResult even though the returned list is empty.
                SearchResult = string.Format(AppResources.App_NumberItems, expandoData.Count);

                // Each CEC_ property of the mapping JSON holds the name of the source field to
                // copy from. A property that is missing makes the dynamic access throw, which
                // lands in the catch.
                var mapping = JsonConvert.DeserializeObject<dynamic>(this.Model.ActionMappingJson);

                foreach (dynamic item in expandoData)
                {
                    // Keys are compared after ToUpperInvariant, so ItemMainText "name" matches a
                    // field called "Name". When nothing matches, FirstOrDefault returns a default
                    // pair whose Value is null, and ?? turns it into an empty string.
                    item.MainText = ((dynamic)item as IDictionary<String, object>).Where(i => i.Key.ToUpperInvariant() == Model.ItemMainText.ToUpperInvariant()).FirstOrDefault().Value ?? string.Empty;
                    item.DetailText = ((dynamic)item as IDictionary<String, object>).Where(i => i.Key.ToUpperInvariant() == Model.ItemDetailText.ToUpperInvariant()).FirstOrDefault().Value ?? string.Empty;
                    item.HighlightText = ((dynamic)item as IDictionary<String, object>).Where(i => i.Key.ToUpperInvariant() == Model.ItemHighlightText.ToUpperInvariant()).FirstOrDefault().Value ?? string.Empty;
                    item.JobNumber = ((dynamic)item as IDictionary<String, object>).Where(i => i.Key.ToUpperInvariant() == mapping.CEC_JobNumber.ToString().ToUpperInvariant()).FirstOrDefault().Value ?? string.Empty;
                    item.JobDescription = ((dynamic)item as IDictionary<String, object>).Where(i => i.Key.ToUpperInvariant() == mapping.CEC_JobDescription.ToString().ToUpperInvariant()).FirstOrDefault().Value ?? string.Empty;
                    // Unlike the other fields, a missing job type falls back to 0 rather than an
                    // empty string.
                    item.JobTypeKey = ((dynamic)item as IDictionary<String, object>).Where(i => i.Key.ToUpperInvariant() == ((object)mapping.CEC_JobTypeKey).ToString().ToUpperInvariant()).FirstOrDefault().Value ?? 0;
                    item.LocationName = ((dynamic)item as IDictionary<String, object>).Where(i => i.Key.ToUpperInvariant() == mapping.CEC_LocationName.ToString().ToUpperInvariant()).FirstOrDefault().Value ?? string.Empty;
                    item.LocationCode = ((dynamic)item as IDictionary<String, object>).Where(i => i.Key.ToUpperInvariant() == mapping.CEC_LocationCode.ToString().ToUpperInvariant()).FirstOrDefault().Value ?? string.Empty;
                    item.CustomerName = ((dynamic)item as IDictionary<String, object>).Where(i => i.Key.ToUpperInvariant() == mapping.CEC_CustomerName.ToString().ToUpperInvariant()).FirstOrDefault().Value ?? string.Empty;
                    item.CustomerAccount = ((dynamic)item as IDictionary<String, object>).Where(i => i.Key.ToUpperInvariant() == mapping.CEC_CustomerAccount.ToString().ToUpperInvariant()).FirstOrDefault().Value ?? string.Empty;
                    // The CEC_AccountTypeKey mapping feeds the CustomerAccountType property.
                    item.CustomerAccountType = ((dynamic)item as IDictionary<String, object>).Where(i => i.Key.ToUpperInvariant() == ((object)mapping.CEC_AccountTypeKey).ToString().ToUpperInvariant()).FirstOrDefault().Value ?? string.Empty;
                    item.SiteStreet1 = ((dynamic)item as IDictionary<String, object>).Where(i => i.Key.ToUpperInvariant() == mapping.CEC_SiteStreet1.ToString().ToUpperInvariant()).FirstOrDefault().Value ?? string.Empty;
                    item.SiteStreet2 = ((dynamic)item as IDictionary<String, object>).Where(i => i.Key.ToUpperInvariant() == mapping.CEC_SiteStreet2.ToString().ToUpperInvariant()).FirstOrDefault().Value ?? string.Empty;
                    item.SiteTown = ((dynamic)item as IDictionary<String, object>).Where(i => i.Key.ToUpperInvariant() == mapping.CEC_SiteTown.ToString().ToUpperInvariant()).FirstOrDefault().Value ?? string.Empty;
                    item.SiteCounty = ((dynamic)item as IDictionary<String, object>).Where(i => i.Key.ToUpperInvariant() == mapping.CEC_SiteCounty.ToString().ToUpperInvariant()).FirstOrDefault().Value ?? string.Empty;
                    item.SiteCountry = ((dynamic)item as IDictionary<String, object>).Where(i => i.Key.ToUpperInvariant() == mapping.CEC_SiteCountry.ToString().ToUpperInvariant()).FirstOrDefault().Value ?? string.Empty;
                    item.SitePostCode = ((dynamic)item as IDictionary<String, object>).Where(i => i.Key.ToUpperInvariant() == mapping.CEC_SitePostCode.ToString().ToUpperInvariant()).FirstOrDefault().Value ?? string.Empty;
                }
            }
            catch (Exception ex)
            {
                // Records that were partly mapped are discarded, and the cause travels as the
                // inner exception of the OnError message.
                expandoData = new List<ExpandoObject>();
                MessagingCenter.Send<object, Exception>(this, "OnError", new Exception("ExternalDataDeserialiseExceptions ", ex));
            }

            return expandoData;
        }

        private IEnumerable<IGrouping<object, object>> GroupSearchData(IEnumerable<object> data)
        {
            // Records are grouped by the field named in ItemGroupByText, matched
            // case-insensitively. Records without that field all share a group keyed by an empty
            // string.
            return data.GroupBy(x => (((dynamic)x) as IDictionary<string, object>).Where(i => i.Key.ToUpperInvariant() == Model.ItemGroupByText.ToUpperInvariant()).FirstOrDefault().Value ?? string.Empty);
        }

        #endregion

        #region Commands

        /// <summary>
        /// The command is built on first access and cached in _itemClicked.
        /// </summary>
        public ICommand ItemClicked => _itemClicked ?? (_itemClicked = new Command<object>(async (item) =>
        {
            try
            {

                // When selection is blocked, the command returns before IsBusy is set, so the busy
                // state is left unchanged.
                if (ListSelectionBlocked)
                    return;

                IsBusy = true;

                // The detail view receives a new ExpandoObject holding the same entries, not the
                // record that sits in ExternalList.
                var searchItem = new ExpandoObject() as IDictionary<string, Object>;
                foreach (var data in ((dynamic)item) as IDictionary<String, object>)
                    searchItem.Add(data);

                await Navigation.PushAsync(new ExternalItemView(
                        searchItem as dynamic,
                        this.GTO,
                        _externalCommsAccess,
                        _equipmentCore));

                ResetListSelectionMode();
                IsBusy = false;
            }
            catch (Exception e)
            {
                // The selection mode and busy flag are reset before the exception is rethrown, so
                // a failed navigation does not leave the list locked.
                ResetListSelectionMode();
                IsBusy = false;
                throw e;
            }
        }));

        /// <summary>
        /// Built on first access and cached in _searchCommand. The bound text is passed through as
        /// the search query.
        /// </summary>
        public ICommand SearchCommand => _searchCommand ?? (_searchCommand = new Command<string>(async (text) =>
        {
            IsBusy = true;

            // The active logon supplies the user name, which is sent as a JSON object of the form
            // {"Username": ...}.
            ILogonData logon = await this.GTO.LogonDatabase.GetActiveItemAsync();

            SearchResult = string.Empty;

            // The request is made with the ListToCreateJob action, although Model was chosen by
            // its Search action.
            var extData = DeserializeExternalData(await this.ExternalComms.GetRequest(
                    (ModelTypeNames)this.Model.ModelTypeKey,
                    new Newtonsoft.Json.Linq.JObject(
                        new Newtonsoft.Json.Linq.JProperty("Username", logon.UserName)
                    ).ToString(),
                    text,
                    CustomActionTypes.ListToCreateJob
                )
            );


            var groupedData = GroupSearchData(extData);

            // The offline message appears only when nothing set SearchResult and there are no
            // items. A blank reply returns before SearchResult is set, so it shows offline. A JSON
            // reply of "[]" sets the zero-count text and does not.
            if (string.IsNullOrEmpty(SearchResult) && extData.Count() == 0)
                SearchResult = AppResources.App_Offline;

            // A new collection replaces the old one, so the change notification from SetProperty
            // makes the bound list redraw.
            ExternalList = new ObservableCollection<IGrouping<object, object>>(groupedData);

            IsBusy = false;
            return;
        }));

        #endregion

        #region Properties

        /// <summary>
        /// Each setter goes through SetProperty so that bindings are notified of the change.
        /// </summary>
        public IExternalCommsAccess ExternalComms { get => externalComms; set => SetProperty(ref externalComms, value); }
        public ExternalCommsModel Model { get => model; set => SetProperty(ref model, value); }

        public ObservableCollection<IGrouping<object, object>> ExternalList { get => _externalList; set => SetProperty(ref _externalList, value); }
        public string SearchResult { get => _searchResult; set => SetProperty(ref _searchResult, value); }

        #endregion

        #region Fields 

        private IExternalCommsAccess externalComms;
        private ExternalCommsModel model;

        private ObservableCollection<IGrouping<object, object>> _externalList;
        private string _searchResult;
        private ICommand _itemClicked;
        private ICommand _searchCommand;

        #endregion

        /// <summary>
        /// The method body is empty, so calling it has no effect.
        /// </summary>
        public void Unsubscribe()
        {

        }
    }
}
