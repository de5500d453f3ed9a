/*
 * Stores one engineer key's access token and refresh token, with their lifetime and generation
 * time, and uploads them to the server as a JSON body. SetDataFromXml applies only the base
 * fields, and IsValid always reports the record valid. SendToServer builds the JSON from the
 * properties, posts it and returns the server's primary key. UpdateValue sets a property by name
 * and marks the record as changed locally at the current UTC time.
 */
using Galdevio.Mobile.GTO.Data.Models;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;
using Galdevio.Mobile.DataAccess.VCS;
using Galdevio.Mobile.GTO.Interfaces;
using Newtonsoft.Json.Linq;
using System.Net.Http;
using System.Net.Http.Headers;

namespace Galdevio.Mobile.GTO.Data.Models
{
    /// <summary>
    /// External comms token
    /// </summary>
    public class ExternalCommsToken : BaseTableModel, ISyncTable
    {
        #region Fields
        private string accessToken = String.Empty;
        private string refreshToken = String.Empty;
        private int expiresIn;
        private int engineerKey;
        /// <summary>
        /// Starts as the creation time in UTC, so a token that is never given a time still carries
        /// one.
        /// </summary>
        private DateTime generatedDateUTC = DateTime.UtcNow;
        #endregion


        #region Constructor
        public ExternalCommsToken()
        {
        }

        #endregion

        #region Public Methods
        public override void SetDataFromXml(XElement xml)
        {
            base.SetDataFromXml(xml);
        }

        public async Task<string> IsValid()
        {
           // An empty string means valid, because this record has no checks.
           return "";
        }

        public object ReturnInstanceData()
        {
            return this;
        }

        public async Task<int> SendToServer(ILogonData logonData, TargetEndpoint targetEndpoint)
        {
            // Property names are camel-case. The generation time is written as invariant-culture
            // text (four-digit year, abbreviated month name, day and 24-hour time), and
            // DateTime.MinValue is replaced by the current UTC time. Deleted is sent as 1 or 0.
            JObject comsToken = new JObject(
                   new JProperty("engineerKey", EngineerKey),
                   new JProperty("accessToken", AccessToken),
                   new JProperty("refreshToken", RefreshToken),
                   new JProperty("expiresIn", ExpiresIn),
                   new JProperty("generatedDate", (GeneratedDateUTC == DateTime.MinValue) ? DateTime.UtcNow.ToString("yyyy-MMM-dd HH:mm:ss", CultureInfo.InvariantCulture) : GeneratedDateUTC.ToString("yyyy-MMM-dd HH:mm:ss", CultureInfo.InvariantCulture)), //Dates should be UTC or converted from local to UTC
                   new JProperty("deleted", Convert.ToInt16(Deleted)));

            string json = comsToken.ToString();

            // Unlike the form-value posts, the data goes in a JSON body with an empty value
            // dictionary and the "application/json" content type. It is sent under the
            // "GTOExternalCommsToken" name with the default load timeout.
            XDocument xmlResponse = await VCSHttpClient.Instance.InvokeVCS(new VCSClientParameters(new VCSBaseUri(targetEndpoint.FullUrl, VCSBaseUri.VCSHttpVerbType.POST, VCSBaseUri.VCSRequestType.LSP, "GTOExternalCommsToken"), new Dictionary<string,string>(), json, "application/json", new VCSClientCredentials(logonData.UserName, logonData.DecryptedPassword), GTO.GetDefaultLoadTimeout())).ConfigureAwait(false);
						
          
            //Parse the result
            XElement xeTable = xmlResponse.Descendants("XmlData").Where(p => p.Attribute("ParameterName").Value == "SaveExternalCommsTokenResponse").FirstOrDefault();
           
            // Uses the PrimaryKey of the first child of the "SaveExternalCommsTokenResponse"
            // XmlData element, or Int32.MinValue if any of those is missing. A non-numeric key
            // throws.
            var result = Convert.ToInt32(xeTable?.Elements().FirstOrDefault()?.Attribute("PrimaryKey")?.Value ?? Int32.MinValue.ToString(), CultureInfo.InvariantCulture);
            return result;
        }

        public void UpdateValue(string propertyName, object value)
        {
            // Throws if no public property has this name or if the value's type does not fit, and
            // in that case the change flags below are not set. The property setter runs, so
            // SetProperty still applies.
            this.GetType().GetProperty(propertyName).SetValue(this, value, null);

            ModifiedLocally = true;
            ModifiedAt = DateTime.UtcNow;
        }
				
				/// <summary>
				/// Sent as engineerKey. ExpiresIn is sent as given, with no unit conversion.
				/// </summary>
				public int EngineerKey { get => engineerKey; set => SetProperty(ref engineerKey, value); }
				public string AccessToken { get => accessToken; set => SetProperty(ref accessToken, value); }
				public string RefreshToken { get => refreshToken; set => SetProperty(ref refreshToken, value); }
				public int ExpiresIn { get => expiresIn; set => SetProperty(ref expiresIn, value); }
				public DateTime GeneratedDateUTC { get => generatedDateUTC; set => SetProperty(ref generatedDateUTC, value); }

				#endregion
		}
}
