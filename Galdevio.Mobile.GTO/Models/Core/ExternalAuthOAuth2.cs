/*
 * Every request passes through CreateMessage, which reads the stored account, refreshes it a
 * minute before it expires, falls back to a new client-credentials sign-in, and only then adds the
 * bearer header. RequestToken is the one place tokens are obtained: it posts the form, shows or
 * reports failures, overwrites the account file and sends the token to the logged-on target
 * endpoint. LoadAccount and AccountFile share that file, whose name depends on the current
 * engineer and on Base.ServerID, so changing either one switches to a different account.
 * RemoveAllAccountsAsync deletes those files by name pattern.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using Galdevio.Mobile.DataAccess.VCS;
using Galdevio.Mobile.GTO.Data.Models;
using Galdevio.Mobile.GTO.Data.Models.OtherTables;
using Galdevio.Mobile.GTO.Helpers;
using Galdevio.Mobile.GTO.Interfaces;
using Galdevio.Mobile.GTO.Models.ExternalComms;
using Galdevio.Mobile.Locale;
using Newtonsoft.Json.Linq;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Galdevio.Mobile.GTO.Models.Core
{
    /// <summary>
    /// OAuth 2: the app signs in at the third party's token endpoint ({BaseUrl}oauth2/token) with the company's client id and
    /// secret, keeps the account (its ExternalCommsToken) in the app's data folder, tells the back-end its token, and sends the
    /// access token with each call; an expired token is swapped for a new one with its refresh token.
    /// </summary>
    public class ExternalAuthOAuth2 : IExternalAuth
    {
        /// <summary>
        /// Gives access to the local database, the logon database and the ping timeout; it is
        /// protected, so derived classes can use it too.
        /// </summary>
        protected IGTO GTO;

        public ExternalCommsAuth Base { get; set; }

        public ExternalAuthOAuth2(ExternalCommsAuth baseAuth, IGTO gTO)
        {
            GTO = gTO;
            Base = baseAuth;
        }

        /// <summary>Whether this engineer has signed in to the third party (the token may still need refreshing).</summary>
        public Task<bool> IsAccountAvailable() => Task.FromResult(LoadAccount() != null);

        /// <summary>
        /// Returns as text the ServerID of the non-deleted engineer row from Database.Get; the
        /// username argument is not used.
        /// </summary>
        public Task<string> GetUserId(string username) => Task.FromResult(GTO.Database.Get<EngineerData>(x => !x.Deleted).ServerID.ToString());

        /// <summary>Signs in; refused, with its message, when the set-up lacks a required field or the third party says no.</summary>
        public async Task<bool> LoadLoginPage(string username)
        {
            // When set-up is missing, the user is shown what is missing and no token request is
            // sent.
            if (!RequiredFieldsAvailable)
            {
                await ShowRefusal(RequiredFieldsErrorMessage);
                return false;
            }

            // Client-credentials grant: true only when RequestToken got a successful response,
            // which also means the account file has been written. The username is not used.
            return await RequestToken(new Dictionary<string, string>
            {
                { "grant_type", "client_credentials" },
                { "client_id", Base.ClientId },
                { "client_secret", Base.ClientSecret }
            }) != null;
        }

        public Task RemoveAllAccountsAsync(string serviceId)
        {
            // The pattern's * also matches dots. With the package name as serviceId, this removes
            // the account file of every engineer and set-up written by AccountFile; any other
            // prefix matches only files named that way.
            foreach (var file in Directory.GetFiles(FileSystem.AppDataDirectory, serviceId + ".*.oauth.json"))
            {
                File.Delete(file);
            }
            return Task.CompletedTask;
        }

        /// <summary>
        /// ClientId, ClientSecret and BaseUrl must all be non-blank; a value of only whitespace
        /// counts as missing.
        /// </summary>
        public bool RequiredFieldsAvailable => !string.IsNullOrWhiteSpace(Base.ClientId) && !string.IsNullOrWhiteSpace(Base.ClientSecret) && !string.IsNullOrWhiteSpace(Base.BaseUrl);

        public string RequiredFieldsErrorMessage
        {
            get
            {
                // Each blank field adds a new line naming it. For example, a blank secret alone
                // gives the heading followed by a line reading "ClientSecret (required)"; when
                // nothing is missing, the heading ends in <Empty>.
                string output =
                    (string.IsNullOrWhiteSpace(Base.ClientId) ? Environment.NewLine + "ClientId (required)" : string.Empty) +
                    (string.IsNullOrWhiteSpace(Base.ClientSecret) ? Environment.NewLine + "ClientSecret (required)" : string.Empty) +
                    (string.IsNullOrWhiteSpace(Base.BaseUrl) ? Environment.NewLine + "BasUrl (required)" : string.Empty);

                return "Properties missing from External Comms Authorization Setup Page (GTO Web Portal):" + (string.IsNullOrWhiteSpace(output) ? "<Empty>" : output);
            }
        }

        public async Task<HttpRequestMessage> CreateMessage(HttpMethod method, ExternalCommsModel model, string content, string search)
        {
            var token = LoadAccount();
            // A token counts as expired 60 seconds early: with ExpiresIn 3600 and generated at
            // 10:00:00 UTC, it is refreshed from 10:59:00 on. A token stored with ExpiresIn 0 (no
            // expires_in in the response) is refreshed on every call.
            if (token != null && token.GeneratedDateUTC.AddSeconds(token.ExpiresIn - 60) <= DateTime.UtcNow)
            {
                // The refresh form carries only the refresh token and the client id. A failed
                // refresh returns null without an alert and falls through to the full sign-in
                // below.
                token = await RequestToken(new Dictionary<string, string>
                {
                    { "grant_type", "refresh_token" },
                    { "refresh_token", token.RefreshToken },
                    { "client_id", Base.ClientId }
                });
            }
            // With no stored token, or after a failed refresh, a new client-credentials sign-in is
            // tried, which may show an alert; on success the token is read back from the file it
            // has just written.
            if (token == null && await LoadLoginPage(string.Empty))
            {
                token = LoadAccount();
            }
            if (token == null)
            {
                // The exception text tells whether the set-up is incomplete or the sign-in itself
                // failed.
                throw new ExternalCommunicationsException(RequiredFieldsAvailable ? "Not signed in to " + Base.BaseUrl : RequiredFieldsErrorMessage);
            }

            // The content string is always attached as UTF-8 application/json, whatever the HTTP
            // method.
            var message = new HttpRequestMessage
            {
                Method = method,
                RequestUri = EndpointUri(model, search),
                Content = new StringContent(content, Encoding.UTF8, "application/json")
            };
            // The bearer header carries the access token from the stored, refreshed or newly
            // obtained account.
            message.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token.AccessToken);
            return message;
        }

        /// <summary>
        /// Default address: the model's endpoint with the search text appended, passed to
        /// Base.UnderBaseUrl. ExternalAuthOAuth2simPRO overrides this for absolute endpoints.
        /// </summary>
        protected virtual Uri EndpointUri(ExternalCommsModel model, string search)
            => Base.UnderBaseUrl(model.Endpoint + search);

        /// <summary>Asks the token endpoint; the token it gives is kept as the account and sent to the back-end.</summary>
        private async Task<ExternalCommsToken> RequestToken(Dictionary<string, string> form)
        {
            JObject json;
            HttpResponseMessage response;
            try
            {
                // The token endpoint is always oauth2/token under Base's URL, whatever EndpointUri
                // is overridden to.
                var request = new HttpRequestMessage(HttpMethod.Post, Base.UnderBaseUrl("oauth2/token"))
                {
                    Content = new FormUrlEncodedContent(form)
                };
                // Sent through the shared VCSHttpClient with the app's default ping timeout.
                response = await VCSHttpClient.Instance.SendRequest(request, GTO.GetDefaultPingTimeout());
                var text = await response.Content.ReadAsStringAsync();
                // A body that isn't a JSON object becomes an empty object, so the error lookups
                // below fall back to the status code instead of throwing.
                json = text.TrimStart().StartsWith("{") ? JObject.Parse(text) : new JObject();
            }
            catch (Exception ex)
            {
                // Network, timeout and parse failures are broadcast as OnError with no alert, and
                // the caller gets null, just as for a refusal.
                MessagingCenter.Send<object, Exception>(this, "OnError", new ExternalCommunicationsException("External sign-in failed", ex));
                return null;
            }

            if (!response.IsSuccessStatusCode)
            {
                // Refresh failures stay silent, because CreateMessage follows them with a full
                // sign-in that can show its own alert.
                if (form["grant_type"] != "refresh_token")
                {
                    // Message order is error_description, then error, then
                    // AppResources.App_HttpStatus followed by the numeric code, such as 401.
                    await ShowRefusal(json.Value<string>("error_description") ?? json.Value<string>("error") ?? $"{AppResources.App_HttpStatus} {(int)response.StatusCode}");
                }
                return null;
            }

            // Missing fields take defaults: the refresh token becomes empty and expires_in becomes
            // 0. EngineerKey is 0 when there is no engineer row.
            var token = new ExternalCommsToken
            {
                AccessToken = json.Value<string>("access_token"),
                RefreshToken = json.Value<string>("refresh_token") ?? string.Empty,
                ExpiresIn = json.Value<int?>("expires_in") ?? 0,
                GeneratedDateUTC = DateTime.UtcNow,
                EngineerKey = GTO.Database.Get<EngineerData>(x => !x.Deleted)?.ServerID ?? 0
            };
            // Overwrites the account file for the current engineer and set-up; LoadAccount reads
            // these same property names back.
            File.WriteAllText(AccountFile(), new JObject(
                new JProperty(nameof(token.AccessToken), token.AccessToken),
                new JProperty(nameof(token.RefreshToken), token.RefreshToken),
                new JProperty(nameof(token.ExpiresIn), token.ExpiresIn),
                new JProperty(nameof(token.GeneratedDateUTC), token.GeneratedDateUTC),
                new JProperty(nameof(token.EngineerKey), token.EngineerKey)).ToString());

            try
            {
                var logonData = await GTO.LogonDatabase.GetActiveItemAsync();
                // The token is sent only when a target whose key matches the active logon's
                // TargetEndpoint exists; otherwise nothing is sent.
                var target = (await GTO.LogonDatabase.GetTargetsAsync()).FirstOrDefault(x => x.TargetEndpointKey == logonData.TargetEndpoint);
                if (target != null)
                {
                    await token.SendToServer(logonData, target);
                }
            }
            catch (Exception ex)
            {
                // A failed upload is reported but does not undo the sign-in: the saved token is
                // still returned.
                MessagingCenter.Send<object, Exception>(this, "OnError", ex);
            }

            return token;
        }

        /// <summary>
        /// Reads the account file for the current engineer and set-up; when there is no file, there
        /// is no account and null is returned.
        /// </summary>
        private ExternalCommsToken LoadAccount()
        {
            var file = AccountFile();
            if (!File.Exists(file))
            {
                return null;
            }

            var json = JObject.Parse(File.ReadAllText(file));
            return new ExternalCommsToken
            {
                AccessToken = json.Value<string>(nameof(ExternalCommsToken.AccessToken)),
                RefreshToken = json.Value<string>(nameof(ExternalCommsToken.RefreshToken)),
                ExpiresIn = json.Value<int>(nameof(ExternalCommsToken.ExpiresIn)),
                GeneratedDateUTC = json.Value<DateTime>(nameof(ExternalCommsToken.GeneratedDateUTC)),
                EngineerKey = json.Value<int>(nameof(ExternalCommsToken.EngineerKey))
            };
        }

        /// <summary>The account's file: one for each engineer and third-party set-up, named after the app (the service).</summary>
        private string AccountFile()
            => Path.Combine(FileSystem.AppDataDirectory, $"{AppInfo.PackageName}.{GTO.Database.Get<EngineerData>(x => !x.Deleted)?.ServerID ?? 0}.{Base.ServerID}.oauth.json");

        /// <summary>
        /// Switches to the UI thread and shows the message in the main page's error alert with an
        /// OK button; the task completes when the alert is dismissed.
        /// </summary>
        private static Task ShowRefusal(string message)
            => Device.InvokeOnMainThreadAsync(async () => await Application.Current.MainPage.DisplayAlert(AppResources.App_Error, message, AppResources.App_Alert_OK));
    }
}
