/*
 * Sends GET and POST requests to an external service. Requests are selected by a ModelTypeNames
 * value or an integer model key, with an optional custom action. It holds the auth object and an
 * observable collection of model definitions, and is set up through an async initialiser that
 * receives IGTO.
 */
using Galdevio.Mobile.GTO.Data.Models.OtherTables;
using Galdevio.Mobile.GTO.Models.Core;
using Galdevio.Mobile.GTO.Models.ExternalComms;
using System.Collections.ObjectModel;
using System.Net.Http;
using System.Threading.Tasks;
using static Galdevio.Mobile.GTO.Models.Core.ExternalCommsAccess;

namespace Galdevio.Mobile.GTO.Interfaces
{
    public interface IExternalCommsAccess
    {
        IExternalAuth Auth { get; set; }
        ObservableCollection<ExternalCommsModel> Models { get; set; }
        /// <summary>
        /// Returns the interface itself, so creation and initialisation can be awaited together.
        /// </summary>
        Task<IExternalCommsAccess> InitAsync(IGTO gTO);
        Task AuthenticateIfNeeded();
        Task RemoveAllAccountData();
        /// <summary>
        /// The custom action defaults to Unset, so callers passing only a model type and body get
        /// the unset action.
        /// </summary>
        Task<HttpResponseMessage> PostRequest(ModelTypeNames modelType, string bodyData, CustomActionTypes customActionType = CustomActionTypes.Unset);
        /// <summary>
        /// Overload that picks the model by integer key instead of by ModelTypeNames and takes no
        /// custom action.
        /// </summary>
        Task<HttpResponseMessage> PostRequest(int modelTypeKey, string bodyData);
        bool IsCommsDataSufficient(ModelTypeNames modelType, CustomActionTypes customActionType = CustomActionTypes.Unset);
        /// <summary>
        /// Returns a string rather than the raw HttpResponseMessage that PostRequest gives; body
        /// and search term default to empty strings.
        /// </summary>
        Task<string> GetRequest(ModelTypeNames modelType, string bodyData = "", string searchTerm = "", CustomActionTypes customActionType = CustomActionTypes.Unset); 
        bool ThereAreExternalModels();
        bool IsCommsDataAvailable();
    }
}
