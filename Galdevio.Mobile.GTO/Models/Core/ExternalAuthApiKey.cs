/*
 * Implements external-service authorization with a fixed API key taken from the ExternalCommsAuth
 * settings. No login or account steps are involved: the account and login checks return true, and
 * account removal does nothing. CreateMessage builds each request by appending the key name and
 * value as a query parameter to the endpoint URL.
 */
using Galdevio.Mobile.GTO.Data.Models.OtherTables;
using Galdevio.Mobile.GTO.Helpers;
using Galdevio.Mobile.GTO.Interfaces;
using Galdevio.Mobile.GTO.Models.ExternalComms;
using System;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace Galdevio.Mobile.GTO.Models.Core
{
    public class ExternalAuthApiKey : IExternalAuth
    {
        private IGTO GTO;

        public ExternalCommsAuth Base { get; set; }

        public ExternalAuthApiKey(ExternalCommsAuth baseAuth, IGTO gTO)
        {
            GTO = gTO;
            Base = baseAuth;
        }

        public async Task<bool> IsAccountAvailable()
        {
            return true;
        }
        public async Task<string> GetUserId(string username)
        {
            // The user ID is the server ID of the engineer row whose Deleted flag is false; the
            // username is not used.
            return GTO.Database.Get<EngineerData>(x => !x.Deleted).ServerID.ToString();
        }

        public async Task<bool> LoadLoginPage(string username)
        {
            return true;
        }

        public async Task RemoveAllAccountsAsync(string serviceId)
        {
        }

        public bool RequiredFieldsAvailable => !string.IsNullOrWhiteSpace(Base.ApiKey) && !string.IsNullOrWhiteSpace(Base.ApiKeyName) && !string.IsNullOrWhiteSpace(Base.BaseUrl);

        /// <summary>
        /// Puts each blank setting on its own line after a fixed heading, or "&lt;Empty&gt;" when
        /// none is blank. It is only informative when RequiredFieldsAvailable is false.
        /// </summary>
        public string RequiredFieldsErrorMessage
        {
            get
            {
                string output = string.Empty;
                output +=
                    (string.IsNullOrWhiteSpace(Base.ApiKey) ? Environment.NewLine + "ApiKey (required)" : string.Empty) +
                    (string.IsNullOrWhiteSpace(Base.ApiKeyName) ? Environment.NewLine + "ApiKeyName (required)" : string.Empty) +
                    (string.IsNullOrWhiteSpace(Base.BaseUrl) ? Environment.NewLine + "BasUrl (required)" : string.Empty);

                return "Properties missing from External Comms Authorization Setup Page (GTO Web Portal):" + (string.IsNullOrWhiteSpace(output) ? "<Empty>" : output);
            }
        }

        public async Task<HttpRequestMessage> CreateMessage(HttpMethod method, ExternalCommsModel model, string content, string search)
        {

            HttpRequestMessage message = new HttpRequestMessage();

            var baseUri = Base.UnderBaseUrl(model.Endpoint + search);

            message.RequestUri = baseUri;
            message.Content = new StringContent(content, Encoding.UTF8, "application/json");

            message.Method = method;

            // This URI replaces the one set above. For example, key name "key" with value "abc"
            // gives ".../endpoint?key=abc". The body is always sent as UTF-8 JSON text, whatever
            // the method.
            var url = $"{baseUri}" + $"?{Base.ApiKeyName}={Base.ApiKey}";

            message.RequestUri = new Uri(url);

            return message;
        }
    }
}
