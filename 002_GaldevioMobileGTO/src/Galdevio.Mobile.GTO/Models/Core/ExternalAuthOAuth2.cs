using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using Galdevio.Mobile.DataAccess.VCS;
using Galdevio.Mobile.GTO.Data.Models;
using Galdevio.Mobile.GTO.Data.Models.OtherTables;
using Galdevio.Mobile.GTO.Interfaces;
using Galdevio.Mobile.GTO.Models.ExternalComms;
using Newtonsoft.Json.Linq;

namespace Galdevio.Mobile.GTO.Models.Core
{
    /// <summary>
    /// OAuth 2: the app signs in with the company's client id and secret (client credentials) and sends the access
    /// token it is given with each call, until it expires.
    /// </summary>
    public class ExternalAuthOAuth2 : IExternalAuth
    {
        protected IGTO GTO;
        protected ExternalCommsToken Token;

        public ExternalCommsAuth Base { get; set; }

        public ExternalAuthOAuth2(ExternalCommsAuth baseAuth, IGTO gTO)
        {
            GTO = gTO;
            Base = baseAuth;
        }

        public Task<bool> IsAccountAvailable()
            => Task.FromResult(Token != null && Token.GeneratedDateUTC.AddSeconds(Token.ExpiresIn) > DateTime.UtcNow);

        public Task<string> GetUserId(string username) => Task.FromResult(GTO.Database.Get<EngineerData>(x => !x.Deleted).ServerID.ToString());

        public async Task<bool> LoadLoginPage(string username)
        {
            var request = new HttpRequestMessage(HttpMethod.Post, new Uri(new Uri(Base.BaseUrl, UriKind.Absolute), "oauth2/token"))
            {
                Content = new FormUrlEncodedContent(new Dictionary<string, string>
                {
                    { "grant_type", "client_credentials" },
                    { "client_id", Base.ClientId },
                    { "client_secret", Base.ClientSecret }
                })
            };
            var response = await VCSHttpClient.Instance.SendRequest(request, GTO.GetDefaultPingTimeout());
            if (!response.IsSuccessStatusCode)
            {
                return false;
            }

            var json = JObject.Parse(await response.Content.ReadAsStringAsync());
            Token = new ExternalCommsToken
            {
                AccessToken = json.Value<string>("access_token"),
                RefreshToken = json.Value<string>("refresh_token") ?? string.Empty,
                ExpiresIn = json.Value<int?>("expires_in") ?? 0,
                GeneratedDateUTC = DateTime.UtcNow,
                EngineerKey = GTO.Database.Get<EngineerData>(x => !x.Deleted)?.ServerID ?? 0
            };
            return true;
        }

        public Task RemoveAllAccountsAsync(string serviceId)
        {
            Token = null;
            return Task.CompletedTask;
        }

        public bool RequiredFieldsAvailable => !string.IsNullOrWhiteSpace(Base.ClientId) && !string.IsNullOrWhiteSpace(Base.ClientSecret) && !string.IsNullOrWhiteSpace(Base.BaseUrl);

        public string RequiredFieldsErrorMessage
        {
            get
            {
                string output =
                    (string.IsNullOrWhiteSpace(Base.ClientId) ? Environment.NewLine + "ClientId (required)" : string.Empty) +
                    (string.IsNullOrWhiteSpace(Base.ClientSecret) ? Environment.NewLine + "ClientSecret (required)" : string.Empty) +
                    (string.IsNullOrWhiteSpace(Base.BaseUrl) ? Environment.NewLine + "BasUrl (required)" : string.Empty);

                return "Properties missing from External Comms Authorization Setup Page (GTO Web Portal):" + (string.IsNullOrWhiteSpace(output) ? "<Empty>" : output);
            }
        }

        public async Task<HttpRequestMessage> CreateMessage(HttpMethod method, ExternalCommsModel model, string content, string search)
        {
            if (!await IsAccountAvailable())
            {
                await LoadLoginPage(string.Empty);
            }

            var message = new HttpRequestMessage
            {
                Method = method,
                RequestUri = EndpointUri(model, search),
                Content = new StringContent(content, Encoding.UTF8, "application/json")
            };
            message.Headers.Authorization = new AuthenticationHeaderValue("Bearer", Token?.AccessToken ?? string.Empty);
            return message;
        }

        protected virtual Uri EndpointUri(ExternalCommsModel model, string search)
            => new Uri(new Uri(Base.BaseUrl, UriKind.Absolute), new Uri(model.Endpoint + search, UriKind.Relative));
    }
}
