/*
 * Builds requests for third parties that use Basic authentication with the set-up's user name and
 * password. There is no sign-in step or stored account, so the account and login methods report
 * success and account removal does nothing; CreateMessage checks the set-up and adds the header
 * itself.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using Galdevio.Mobile.GTO.Data.Models.OtherTables;
using Galdevio.Mobile.GTO.Helpers;
using Galdevio.Mobile.GTO.Interfaces;
using Galdevio.Mobile.GTO.Models.ExternalComms;

namespace Galdevio.Mobile.GTO.Models.Core
{
    /// <summary>
    /// Basic HTTP authentication with the user name and password set up for the company.
    /// </summary>
    public class ExternalAuthUserPassword : IExternalAuth
    {
        private IGTO GTO;

        public ExternalCommsAuth Base { get; set; }

        public ExternalAuthUserPassword(ExternalCommsAuth baseAuth, IGTO gTO)
        {
            GTO = gTO;
            Base = baseAuth;
        }

        /// <summary>
        /// Always true, because the credentials are held in Base rather than in a stored account.
        /// </summary>
        public Task<bool> IsAccountAvailable() => Task.FromResult(true);

        /// <summary>
        /// As in the OAuth 2 class, returns the non-deleted engineer's ServerID as text and ignores
        /// username.
        /// </summary>
        public Task<string> GetUserId(string username) => Task.FromResult(GTO.Database.Get<EngineerData>(x => !x.Deleted).ServerID.ToString());

        public Task<bool> LoadLoginPage(string username) => Task.FromResult(true);

        public Task RemoveAllAccountsAsync(string serviceId) => Task.CompletedTask;

        /// <summary>
        /// UserName, Password and BaseUrl must all be non-blank.
        /// </summary>
        public bool RequiredFieldsAvailable => !string.IsNullOrWhiteSpace(Base.UserName) && !string.IsNullOrWhiteSpace(Base.Password) && !string.IsNullOrWhiteSpace(Base.BaseUrl);

        public string RequiredFieldsErrorMessage
        {
            get
            {
                string output =
                    (string.IsNullOrWhiteSpace(Base.UserName) ? Environment.NewLine + "UserName (required)" : string.Empty) +
                    (string.IsNullOrWhiteSpace(Base.Password) ? Environment.NewLine + "Password (required)" : string.Empty) +
                    (string.IsNullOrWhiteSpace(Base.BaseUrl) ? Environment.NewLine + "BasUrl (required)" : string.Empty);

                return "Properties missing from External Comms Authorization Setup Page (GTO Web Portal):" + (string.IsNullOrWhiteSpace(output) ? "<Empty>" : output);
            }
        }

        public Task<HttpRequestMessage> CreateMessage(HttpMethod method, ExternalCommsModel model, string content, string search)
        {
            if (!RequiredFieldsAvailable)
            {
                // An incomplete set-up fails when a request is built, with the list of missing
                // fields.
                throw new ExternalCommunicationsException(RequiredFieldsErrorMessage);
            }

            var message = new HttpRequestMessage
            {
                Method = method,
                RequestUri = Base.UnderBaseUrl(model.Endpoint + search),
                Content = new StringContent(content, Encoding.UTF8, "application/json")
            };
            // The header value is Base64 of UTF-8 "user:password"; for example, user a with
            // password b gives "a:b", encoded as "YTpi".
            message.Headers.Authorization = new AuthenticationHeaderValue("Basic", Convert.ToBase64String(Encoding.UTF8.GetBytes($"{Base.UserName}:{Base.Password}")));
            return Task.FromResult(message);
        }
    }
}
