/*
 * Searches an external job service by numeric job ID and shows the matches grouped in a list. The
 * constructor starts InitModels without awaiting it, and SearchCommand does nothing until that has
 * set ExternalComms and Model. A search builds a JSON body and posts it, then passes the reply
 * through DeserializeExternalData and GroupSearchData before replacing ExternalJobList.
 * SearchResult ends up holding an item count, the raw HTTP status text or an offline message.
 * ItemClicked opens a detail page for the chosen job.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows.Input;
using Galdevio.Mobile.GTO.Data.Models.OtherTables;
using Galdevio.Mobile.GTO.Helpers;
using Galdevio.Mobile.GTO.Interfaces;
using Galdevio.Mobile.GTO.Interfaces.ICore;
using Galdevio.Mobile.GTO.Interfaces.ViewModels;
using static Galdevio.Mobile.GTO.Models.Core.ExternalCommsAccess;
using Galdevio.Mobile.GTO.Models.ExternalComms;
using Galdevio.Mobile.GTO.ViewModels;
using Galdevio.Mobile.GTO.Views.Custom;
using Galdevio.Mobile.Locale;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xamarin.Forms;

namespace Galdevio.Mobile.GTO.ViewModels
{
    public class ExternalJobListViewModel : BaseViewModel, IBaseViewModel
    {
        private IGTO GTO;
        private IExternalCommsAccess _externalCommsAccess;
        private IEquipmentCore _equipmentCore;
        
        /// <summary>
        /// Backs ExternalComms and is filled from InitAsync, while _externalCommsAccess is the
        /// injected service that is handed on to the detail page.
        /// </summary>
        private IExternalCommsAccess externalComms;
        private ExternalCommsModel model;
        private ObservableCollection<IGrouping<string, ExternalCommsJob>> _externalJobList;
        private string _searchResult;
        private ICommand _itemClicked;
        private ICommand _searchCommand;

        public ExternalJobListViewModel(IGTO gTO, IExternalCommsAccess externalCommsAccess,
            IEquipmentCore equipmentCore)
        {
            this.GTO = gTO;
            _externalCommsAccess = externalCommsAccess;
            _equipmentCore = equipmentCore;

            SearchResult = string.Empty;
            ExternalJobList = new ObservableCollection<IGrouping<string, ExternalCommsJob>>();

            // The constructor returns before Model is set, so a search issued straight away
            // returns without posting.
            InitModels().SafeFireAndForget(false);
        }

        public async Task InitModels()
        {
            ExternalComms = await _externalCommsAccess.InitAsync(GTO);

            // Takes the first model whose type is the SimPro job type and whose action is Search;
            // if none matches, Model stays null and every search returns early.
            Model = ExternalComms.Models
                .Where(m => m.ModelTypeKey == (int) ModelTypeNames.External_SimPro_Job &&
                            m.ActionType == (int) CustomActionTypes.Search).FirstOrDefault();
        }

        public void Unsubscribe()
        {
        }

        public IExternalCommsAccess ExternalComms
        {
            get { return externalComms; }
            set { SetProperty(ref externalComms, value); }
        }

        public ExternalCommsModel Model
        {
            get { return model; }
            set { SetProperty(ref model, value); }
        }
        
        public ObservableCollection<IGrouping<string, ExternalCommsJob>> ExternalJobList
        {
            get { return _externalJobList; }
            set
            {
                SetProperty(ref _externalJobList, value, nameof(ExternalJobList));
            }
        }

        public string SearchResult
        {
            get { return _searchResult; }
            set
            {
                SetProperty(ref _searchResult, value);
            }
        }

       

        /// <summary>
        /// Yields at most one job, read from the "Data" property of the JSON object. It returns an
        /// empty list for blank input, for text starting with "HTTP Status Code" (copied into
        /// SearchResult), or when parsing fails (reported through the "OnError" message).
        /// </summary>
        private IEnumerable<ExternalCommsJob> DeserializeExternalData(string data)
        {
            var type = Model.DataType;

            var job = new List<ExternalCommsJob>();

            if (string.IsNullOrWhiteSpace(data))
            {
                return job;
            }

            if (data.StartsWith("HTTP Status Code"))
            {
                SearchResult = data;
                return job;
            }

            try
            {
                var jObj = JObject.Parse(data.ToString());
                if (jObj.ContainsKey("Data"))
                {
                    job = new List<ExternalCommsJob>
                    {

                        JsonConvert.DeserializeObject<ExternalCommsJob>(jObj["Data"].ToString())
                    };
                }
                // SearchResult is only set here after a parse; for a blank body or a parse error
                // it stays as the caller cleared it, and the caller then shows the offline text.
                SearchResult = string.Format(AppResources.App_NumberItems, job.Count);
            }
            catch (Exception ex)
            {
                job = new List<ExternalCommsJob>();

                MessagingCenter.Send<object, Exception>(this, "OnError", new Exception("ExternalDataDeserialiseExceptions ", ex));


            }
            return job;
        }


        private IEnumerable<IGrouping<string, ExternalCommsJob>> GroupSearchData(
            IEnumerable<ExternalCommsJob> data)
        {

            // Groups follow the order in which each GroupByText value first appears; with at most
            // one job there is at most one group.
            return data.GroupBy(x => x.GroupByText);
        }


        /// <summary>
        /// The command is created on first access and the same instance is reused afterwards.
        /// </summary>
        public ICommand ItemClicked =>
            _itemClicked ?? (_itemClicked = new Command<ExternalCommsJob>(async item =>
            {
                try
                {
                    if (item == null) return;
                    if (ListSelectionBlocked) return;

                    IsBusy = true;

                    await Navigation.PushAsync(new ExternalJobItemView(item, GTO, _externalCommsAccess,_equipmentCore));

                    // Selection mode is reset after the page is pushed so the list can be tapped
                    // again; the catch block repeats this together with clearing IsBusy.
                    ResetListSelectionMode();

                    IsBusy = false;
                }
                catch (Exception e)
                {
                    ResetListSelectionMode();
                    IsBusy = false;
                    throw e;
                }
            }));

        public ICommand SearchCommand =>
            _searchCommand ?? (_searchCommand = new Command<string>(async text =>
            {
                int jobID  = 0;
                // Only numeric text starts a search. For example, "1234" gives jobID 1234, while
                // "abc" or "" leaves the list and SearchResult unchanged.
                if (!string.IsNullOrEmpty(text) && int.TryParse(text, out jobID))
                {
                    // This returns before IsBusy is set, so the view is not left busy.
                    if (ExternalComms == null || Model == null) return;

                    IsBusy = true;

                    var li = await GTO.LogonDatabase.GetActiveItemAsync();
                    var content = string.Empty;



                    // The result is a nullable bool: only true selects the company/job body, and
                    // both null and false fall through to the username body.
                    var isSimProOAUth = ExternalComms?.Auth?.Base?.IsOAuthTypeSimPro();
                    if (isSimProOAUth == true)
                    {

                        // For job 1234 the body is {"CompanyID": <company key>, "JobID": 1234}.
                        var obj = JObject.Parse("{}");
                        obj.Add("CompanyID", (JToken) li.ExternalCompanyKey);
                        obj.Add("JobID", (JToken) jobID);

                        content = obj.ToString();

                    }
                    else
                    {
                        content = new JObject(
                            new JProperty("Username", li.UserName)
                        ).ToString();
                    }


                    // The post uses the ListToCreateJob action with the selected model's type key.
                    var response = await ExternalComms.PostRequest((ModelTypeNames) Model.ModelTypeKey,
                        content, CustomActionTypes.ListToCreateJob);

                    if (response != null && response.IsSuccessStatusCode)
                    {
                        var data = await response.Content.ReadAsStringAsync();

                        // SearchResult is cleared first so that an empty value afterwards means no
                        // message came from DeserializeExternalData.
                        SearchResult = string.Empty;

                        var deserialisedList = DeserializeExternalData(data);
                        var groupedList = GroupSearchData(deserialisedList);
                        if (string.IsNullOrEmpty(SearchResult) && deserialisedList.Count() == 0)
                        {
                            SearchResult = AppResources.App_Offline;
                        }

                        // The collection is replaced rather than edited, so the setter raises a
                        // change notice. A missing or failed response keeps the previous list.
                        ExternalJobList = new ObservableCollection<IGrouping<string, ExternalCommsJob>>(groupedList);
                    }

                    IsBusy = false;
                }

                
            }));
    }
}
