/*
 * Loads the external-communications configuration from the local database and sends HTTP requests
 * to an external system through an authentication strategy chosen from that configuration.
 * InitAsync must run before anything else: it fills Models with the non-deleted ExternalCommsModel
 * rows, picks an IExternalAuth implementation from the stored auth row and refreshes LogonData.
 * GetRequest and the enum-based PostRequest find a model by model type and action type in Models,
 * let Auth build the message, and send it through the shared VCSHttpClient with the default load
 * timeout. Request failures are reported on the MessagingCenter "OnError" channel instead of being
 * thrown. The IsCommsData checks let callers test whether the configuration is complete before
 * they send anything.
 */
using Galdevio.Mobile.DataAccess.VCS;
using Galdevio.Mobile.GTO.Data.Models;
using Galdevio.Mobile.GTO.Data.Models.OtherTables;
using Galdevio.Mobile.GTO.Helpers;
using Galdevio.Mobile.GTO.Interfaces;
using Galdevio.Mobile.GTO.Models.ExternalComms;
using Galdevio.Mobile.Locale;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Galdevio.Mobile.GTO.Models.Core
{
    public class ExternalCommsAccess : BaseModel, IExternalCommsAccess
    {
        public IExternalAuth Auth { get; set; }
        public ObservableCollection<ExternalCommsModel> Models { get; set; }
        public ILogonData LogonData { get; set; }
        /// <summary>
        /// Used for the load timeout and for the key-based PostRequest lookup; InitAsync reads from
        /// its own parameter instead.
        /// </summary>
        private readonly IGTO GTO;

        public ExternalCommsAccess(IGTO gTO, ILogonData logonData)
        {
            GTO = gTO;
            LogonData = logonData;
        }

        public async Task<IExternalCommsAccess> InitAsync(IGTO gTO)
        {
            var models = gTO.Database.GetList<ExternalCommsModel>(x=> x.Deleted == false);
            var auth = gTO.Database.Get<ExternalCommsAuth>(x => !x.Deleted);
            LogonData = await gTO.LogonDatabase.GetActiveItemAsync();

            // With no auth row or a key of 0, Auth stays null, so IsCommsDataAvailable is false,
            // and any request throws inside its try and is reported through OnError.
            if (auth != null && auth.AuthTypeKey != 0)
            {
                switch (auth.AuthTypeKey)
                {
                    case (int)AuthTypeNames.BasicHttp:
                        Auth = new ExternalAuthUserPassword(auth, gTO);
                        break;
                    case (int)AuthTypeNames.ApiKey:
                        Auth = new ExternalAuthApiKey(auth, gTO);
                        break;
                    case (int)AuthTypeNames.OAuth:
                        // OAuth is split again on OAuthTypeKey, and only the simPRO variant gets
                        // its own implementation.
                        if (auth.OAuthTypeKey == (int)OAuthTypeNames.SimPROoAuth)
                        {
                            Auth = new ExternalAuthOAuth2simPRO(auth, gTO);
                        }
                        else
                        {
                            Auth = new ExternalAuthOAuth2(auth, gTO);
                        }
                        break;
                    // An unrecognised key only raises an error, so Auth keeps whatever value it
                    // had before this call.
                    default:
                        MessagingCenter.Send<object, Exception>(this, "OnError", new Galdevio.Mobile.GTO.Helpers.ModelConstructorException("Failed External Auth Interface initialisation : " + auth.ToString(), null));
                        break;
                }
            }
            else
            {
                Auth = null;
            }
            // A new collection replaces the old one on every call, so the old instance is not
            // updated.
            this.Models = new ObservableCollection<ExternalCommsModel>();
            // A null list from the database leaves Models empty rather than null.
            models?.ForEach(x => Models.Add(x));

            return this;
        }

        /// <summary>
        /// Returns the response body on success. On any failure it returns the text "status code,
        /// reason, body", or an empty string when no body was read, for example when the send
        /// itself failed.
        /// </summary>
        public async Task<string> GetRequest(ModelTypeNames modelType, string bodyData = "", string searchTerm = "", CustomActionTypes customActionType = 0)
        {
            string responseContent = string.Empty;
            int httpStatusCode = 0;
            string responseReason = string.Empty;
            try
            {
                // customActionType defaults to Unset (0), so a plain call matches a model whose
                // ActionType is 0. If nothing matches, a null model is passed to CreateMessage.
                var commsModel = Models.Where(x => x.ModelTypeKey == (int)modelType
                                                && x.ActionType == (int)customActionType).FirstOrDefault();

                var request = await Auth.CreateMessage(HttpMethod.Get, commsModel, bodyData, searchTerm);

                var _reponse = await VCSHttpClient.Instance.SendRequest(request, GTO.GetDefaultLoadTimeout());

                // The body and status are captured before EnsureSuccessStatusCode throws, so the
                // catch block can put the server's reply into the error text.
                responseContent = await _reponse.Content.ReadAsStringAsync();
                httpStatusCode = (int)_reponse.StatusCode;
                responseReason = _reponse.ReasonPhrase;
                _reponse.EnsureSuccessStatusCode();

                return responseContent;
            }
            catch (Exception ex)
            {
                var err = string.Empty;

                if (!string.IsNullOrWhiteSpace(responseContent))
                {
                    err = $"{AppResources.App_HttpStatus} {httpStatusCode}{Environment.NewLine}{responseReason}{Environment.NewLine}{responseContent}";
                }

                MessagingCenter.Send<object, Exception>(this, "OnError", new ExternalCommunicationsException(err, ex));

                return err;
            }
        }

        /// <summary>
        /// The login page is shown only when the auth settings are complete and no account is
        /// available. LogonData must be set by then, since its UserName is read.
        /// </summary>
        public async Task AuthenticateIfNeeded()
        {
            if (Auth != null && Auth.RequiredFieldsAvailable)
            {
                if (!await Auth.IsAccountAvailable())
                {
                    await Auth.LoadLoginPage(LogonData.UserName);
                }
            }
        }

        public async Task RemoveAllAccountData()
        {
            if (Auth != null && Auth.RequiredFieldsAvailable)
            {
                // Accounts are removed under the app's package name.
                await Auth.RemoveAllAccountsAsync(AppInfo.PackageName);
            }
        }

        /// <summary>
        /// The response is returned without a status check, so callers must inspect it; null means
        /// an exception was already reported.
        /// </summary>
        public async Task<HttpResponseMessage> PostRequest(ModelTypeNames modelType, string bodyData, CustomActionTypes customActionType = 0)
        {
            try
            {
                var commsModel = Models.Where(x => x.ModelTypeKey == (int)modelType
                                                && x.ActionType == (int)customActionType).FirstOrDefault();

                var request = await Auth.CreateMessage(HttpMethod.Post, commsModel, bodyData, string.Empty);

                return await VCSHttpClient.Instance.SendRequest(request, GTO.GetDefaultLoadTimeout());
            }
            catch (Exception ex)
            {
                MessagingCenter.Send<object, Exception>(this, "OnError", ex);
                return null;
            }
        }

        public async Task<HttpResponseMessage> PostRequest(int modelTypeKey, string bodyData)
        {
            try
            {
                // Reads straight from the database rather than Models, and matches the given key
                // against ServerID.
                var commsModel = GTO.Database.Get<ExternalCommsModel>(x => x.Deleted == false && x.ServerID == modelTypeKey);

                var request = await Auth.CreateMessage(HttpMethod.Post, commsModel, bodyData, string.Empty);

                return await VCSHttpClient.Instance.SendRequest(request, GTO.GetDefaultLoadTimeout());
            }
            catch (Exception ex)
            {
                MessagingCenter.Send<object, Exception>(this, "OnError", ex);
                return null;
            }
        }

        public bool IsCommsDataAvailable()
        {
            // True only when an auth strategy exists, its required fields are present, and at
            // least one model is loaded.
            return (Auth != null && Auth.RequiredFieldsAvailable && Models.Count > 0);
        }

        /// <summary>
        /// The action-type match and the field checks are shared with
        /// IsCommsDataSufficientWithoutAuthCheck; this adds the auth state and the URL check on
        /// top.
        /// </summary>
        public bool IsCommsDataSufficient(ModelTypeNames modelType, CustomActionTypes customActionType = 0)
        {
            var commsModel = Models.Where(x => x.ModelTypeKey == (int)modelType
                                            && x.ActionType == (int)customActionType).FirstOrDefault();

            var baseCommsValid = IsCommsDataSufficientWithoutAuthCheck(modelType, customActionType);

            return (Auth != null && Auth.RequiredFieldsAvailable)
                && baseCommsValid
                && CommsUrlIsRecognised(Auth, commsModel);
        }

        /// <summary>
        /// Only the five listed model types can pass; any other value leaves the result false.
        /// </summary>
        public bool IsCommsDataSufficientWithoutAuthCheck(ModelTypeNames modelType, CustomActionTypes customActionType = 0)
        {
            var commsModel = Models.Where(x => x.ModelTypeKey == (int)modelType
                                                        && x.ActionType == (int)customActionType).FirstOrDefault();

            bool commsModelValid = false;
            switch (modelType)
            {
                case ModelTypeNames.Jobs:
                case ModelTypeNames.Customers:
                case ModelTypeNames.Equipments:
                case ModelTypeNames.Sites:
                    commsModelValid = commsModel != null && !string.IsNullOrWhiteSpace(commsModel.DataType)
                                                && !string.IsNullOrWhiteSpace(commsModel.Endpoint);
                    break;
                // A Custom model also needs ActionType above 0, so Custom with the default Unset
                // action never passes.
                case ModelTypeNames.Custom:
                    commsModelValid = commsModel != null && !string.IsNullOrWhiteSpace(commsModel.DataType)
                                               && !string.IsNullOrWhiteSpace(commsModel.Endpoint)
                                               && !string.IsNullOrWhiteSpace(commsModel.CustomName)
                                               && !string.IsNullOrWhiteSpace(commsModel.ItemMainText)
                                               && commsModel.ActionType > 0
                                               && !string.IsNullOrWhiteSpace(commsModel.ActionMappingJson);
                    break;
            }

            return commsModelValid;
        }

        /// <summary>
        /// Decides whether the model's endpoint forms a usable URL for the auth type in use, either
        /// as a well-formed relative path or as an absolute http or https address.
        /// </summary>
        bool CommsUrlIsRecognised(IExternalAuth auth, ExternalCommsModel model)
        {
            var url = new Uri("/empty", UriKind.Relative);
            bool parsedSuccessfully;
            try
            {
                if (auth.Base.AuthTypeKey == (int)AuthTypeNames.OAuth)
                {
                    if (Auth?.Base?.OAuthTypeKey == (int)OAuthTypeNames.SimPROoAuth)
                    {
                        parsedSuccessfully = Uri.TryCreate(model.Endpoint, UriKind.Absolute, out url);
                    }
                    else
                    {
                        parsedSuccessfully = Uri.TryCreate(model.Endpoint, UriKind.Relative, out url);
                    }
                }
                else
                {
                    parsedSuccessfully = Uri.TryCreate(auth.Base.BaseUrl, UriKind.Absolute, out var baseUrl);
                    parsedSuccessfully = parsedSuccessfully && Uri.TryCreate(baseUrl, model.Endpoint, out url);
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }

            // Did not have a Host so there was either a leading slash in the relative location,
            // or a missing URL leader
            if (!parsedSuccessfully || !url.IsAbsoluteUri)
            {
                // A failed TryCreate sets url to null, hence the null check; a result that is not
                // absolute passes only if it is well formed as a relative URI.
                return url != null && Uri.IsWellFormedUriString(url.ToString(), UriKind.Relative);
            }

            // Uri was absolute so check its format
            return Uri.IsWellFormedUriString(url.ToString(), UriKind.Absolute)
                && (url.Scheme == Uri.UriSchemeHttp || url.Scheme == Uri.UriSchemeHttps);
        }

        /// <summary>
        /// Unlike IsCommsDataAvailable, this ignores the auth state.
        /// </summary>
        public bool ThereAreExternalModels()
        {
            return Models.Count > 0;
        }

        /// <summary>
        /// Values match the integer ModelTypeKey stored on each model. External_SimPro_Job and
        /// CustomerSearch are aliases for Jobs and Custom, not separate keys.
        /// </summary>
        public enum ModelTypeNames
        {
            Jobs = 1,
            Customers = 2,
            Sites = 3,
            Equipments = 4,
            Custom = 5,
            External_SimPro_Job = Jobs,
            CustomerSearch = Custom
        }

        /// <summary>
        /// Compared with the stored AuthTypeKey in InitAsync; a key outside these three reaches the
        /// error branch there.
        /// </summary>
        public enum AuthTypeNames
        {
            BasicHttp = 1,
            ApiKey = 2,
            OAuth = 3
        }

        /// <summary>
        /// Search shares 1 with ListToCreateJob, and Unknown shares 0 with Unset, so lookups cannot
        /// tell each pair apart.
        /// </summary>
        public enum CustomActionTypes
        {
            Unset = 0,
            Unknown = Unset,
            ListToCreateJob = 1,
            Search = ListToCreateJob,
            JobToExternal = 2,
            CylinderPickup = 3,
            GetClientBuildDetails = 4
        }
    }
}
