/*
 * External authentication wrapping an ExternalCommsAuth base. It reports on required fields, makes
 * async account, login, user-id and removal calls, and builds HTTP request messages.
 */
using Galdevio.Mobile.GTO.Data.Models.OtherTables;
using System.Net.Http;
using System.Threading.Tasks;

namespace Galdevio.Mobile.GTO.Models.ExternalComms
{
    public interface IExternalAuth
    {
        ExternalCommsAuth Base { get; set; }
        bool RequiredFieldsAvailable { get; }
        string RequiredFieldsErrorMessage { get; }
        Task<bool> IsAccountAvailable();
        Task<bool> LoadLoginPage(string username);
        Task<string> GetUserId(string username);
        Task RemoveAllAccountsAsync(string serviceId);
        /// <summary>
        /// Builds an HttpRequestMessage from method, model definition, content and search text.
        /// </summary>
        Task<HttpRequestMessage> CreateMessage(HttpMethod method, ExternalCommsModel model, string content, string search);
    }
}
