/*
 * Holds one JSON payload, the external service's reply to it, and links to a refrigerant job and a
 * vessel stock location, as a syncable table row. Rows are filled from XML attributes by
 * SetDataFromXml. SendToServer posts the payload only while Result is blank, reshapes the reply
 * into a JSON object string, then saves payload, result and link fields to the server through a
 * "SavePayloadData" VCS call and returns the primary key it reports. ResultMessage turns Result
 * into readable text, and IsValid checks that Payload parses as a JSON object.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Xml.Linq;
using Galdevio.Mobile.DataAccess.VCS;
using Galdevio.Mobile.GTO.Data.Models.OtherTables;
using Galdevio.Mobile.GTO.Helpers;
using Galdevio.Mobile.GTO.Interfaces;
using Galdevio.Mobile.Locale;
using Newtonsoft.Json.Linq;
using SQLite;

namespace Galdevio.Mobile.GTO.Data.Models
{
    public class PayloadData : BaseTableModel, ISyncTable
    {
        private string payload = string.Empty;
        private string result = string.Empty;
        private int externalCommsModelKey;
        private Guid vesselStockLocation_Guid = Guid.Empty;
        private Guid clientRefrigerantJob_Guid = Guid.Empty;

        public PayloadData()
        {
            // Registers both Guid link properties as dependencies on other tables, naming each
            // table by its type's full name string.
            Dependancies.Add(new DependancyClass(nameof(ClientRefrigerantJob_Guid), typeof(ClientRefrigerantJob).ToString()));
            Dependancies.Add(new DependancyClass(nameof(VesselStockLocation_Guid), typeof(VesselStockLocation).ToString()));
        }

        public string Payload
        {
            get => payload;
            set => SetProperty(ref payload, value);
        }

        public string Result
        {
            get => result;
            set
            {
                SetProperty(ref result, value);
                // ResultMessage is computed from Result, so listeners of ResultMessage must also
                // be told it changed.
                OnPropertyChanged(nameof(ResultMessage));
            }
        }

        public int ExternalCommsModelKey
        {
            get => externalCommsModelKey;
            set => SetProperty(ref externalCommsModelKey, value);
        }

        public Guid VesselStockLocation_Guid
        {
            get => vesselStockLocation_Guid;
            set => SetProperty(ref vesselStockLocation_Guid, value);
        }

        public Guid ClientRefrigerantJob_Guid
        {
            get => clientRefrigerantJob_Guid;
            set => SetProperty(ref clientRefrigerantJob_Guid, value);
        }

        [Ignore]
        public string ResultMessage
        {
            get
            {
                var ret = Result;

                // A blank Result is returned unchanged, and a null one becomes an empty string at
                // the end.
                if (!string.IsNullOrWhiteSpace(ret))
                {
                    try
                    {
                        var job = JObject.Parse(Result ?? "{ \"Message\": \"Error Sending Payload.\" }");

                        // "Message" wins over "message": {"message":"Bad key"} yields "Bad key",
                        // while an object with neither key yields the generic error text.
                        if (job?.ContainsKey("Message") == true)
                        {
                            ret = job?.Value<string>("Message") ?? "Error Sending Payload.";
                        }
                        else if (job?.ContainsKey("message") == true)
                        {
                            ret = job?.Value<string>("message") ?? "Error Sending Payload.";
                        }
                        else
                        {
                            ret = "Error Sending Payload.";
                        }

                        // A duplicate-order reply means the server already holds the order, so a
                        // resent payload is shown as a success.
                        if (ret.Contains("This Order has already been created in the system", StringComparison.OrdinalIgnoreCase))
                        {
                            ret = "Request processed successfully.";
                        }
                    }
                    catch(Exception ex)
                    {
                        // A Result that is not a JSON object, such as plain text or an array,
                        // makes the parse throw, and the parser's own message is shown instead.
                        ret = ex.Message;
                    }
                }

                return ret ?? string.Empty;
            }
        }

        public override void SetDataFromXml(XElement xml)
        {
            base.SetDataFromXml(xml);

            Payload = xml.Attribute("Payload")?.Value ?? string.Empty;
            Result = xml.Attribute("Result")?.Value ?? string.Empty;

            // Missing attributes default to 0 or Guid.Empty, but values that are present and
            // malformed throw FormatException.
            ExternalCommsModelKey = Convert.ToInt32(xml.Attribute("ExternalCommsModelKey")?.Value ?? "0", CultureInfo.InvariantCulture);
            ClientRefrigerantJob_Guid = Guid.Parse(xml.Attribute(nameof(ClientRefrigerantJob_Guid))?.Value ?? Guid.Empty.ToString());
            VesselStockLocation_Guid = Guid.Parse(xml.Attribute(nameof(VesselStockLocation_Guid))?.Value ?? Guid.Empty.ToString());
        }

        public async Task<int> SendToServer(ILogonData logonData, TargetEndpoint targetEndpoint)
        {
            // int.MinValue means the server returned no primary key.
            var ret = int.MinValue;

            try
            {
                // The stripped text is stored back in Payload, so the newlines are also gone from
                // the saved row.
                Payload = Payload.Replace("\n", string.Empty);

                // A non-blank Result means the external post already happened, so only the save to
                // the server is repeated.
                if (string.IsNullOrWhiteSpace(Result))
                {
                    //Send off the payload
                    var postResponse = await ((await ExternalCommsAccess.InitAsync(GTO)).PostRequest(ExternalCommsModelKey, Payload));

                    // A null response or a blank body is stored as "{}".
                    var responseText = postResponse is null ? null : await postResponse.Content.ReadAsStringAsync();

                    Result = string.IsNullOrWhiteSpace(responseText) ? "{}" : responseText;

                    Newtonsoft.Json.Linq.JToken temp = null;
                    try
                    {
                        temp = Newtonsoft.Json.Linq.JToken.Parse(result);
                    }
                    catch (Newtonsoft.Json.JsonReaderException)
                    {
                    }

                    // An array reply keeps only its first element. For example,
                    // [{"Message":"ok"},{...}] becomes {"Message":"ok"}, and [] becomes "{}".
                    if (temp is Newtonsoft.Json.Linq.JArray)
                    {
                        var first = temp.ToArray()?.FirstOrDefault();
                        if (first is null)
                        {
                            Result = "{}";
                        }
                        else
                        {
                            // Use JSON of the first item in array
                            Result = first.ToString();
                        }
                    }

                    // Any non-object text is wrapped, so "Timeout" becomes {"Message": "Timeout"}.
                    // This lets JObject.Parse below succeed and gives ResultMessage a key to read.
                    if (!IsJsonObject(Result))
                    {
                        Result = new JObject(new JProperty("Message", Result)).ToString();
                    }

                    Result = Result.RemoveSpecialCharactersForSQL();
                }

                // The engineerKey sent with the data comes from the engineer row that is not
                // marked deleted.
                var engineerData = GTO.Database.Get<EngineerData>(x => !x.Deleted);

                // Payload must parse as a JSON object here, or the exception reaches the caller.
                // IsValid checks the same condition. ModifiedAt is formatted with the invariant
                // culture, and Deleted is sent as 0 or 1.
                var data = new JObject(
                    new JProperty("payload", JObject.Parse(Payload)),
                    new JProperty("result", JObject.Parse(Result)),
                    new JProperty("engineerKey", engineerData.ServerID),
                    new JProperty("clientRefrigerantJob_Guid", ClientRefrigerantJob_Guid),
                    new JProperty("vesselStockLocation_Guid", VesselStockLocation_Guid),
                    new JProperty("localGuid", LocalGuid),
                    new JProperty("externalCommsModelKey", ExternalCommsModelKey),
                    new JProperty("syncUpdatedDate", ModifiedAt.ToString("yyyy-MMM-dd HH:mm:ss", CultureInfo.InvariantCulture)),
                    new JProperty("deleted", Convert.ToInt16(this.Deleted))
                    ).ToString();

                //Save the payload details to the server...
                var xmldoc = await VCSHttpClient.Instance.InvokeVCS(new VCSClientParameters(new VCSBaseUri(targetEndpoint.FullUrl, VCSBaseUri.VCSHttpVerbType.Post, VCSBaseUri.VCSRequestType.Single, "SavePayloadData"), new Dictionary<string, string>(), data, "application/json", new VCSClientCredentials(logonData.UserName, logonData.DecryptedPassword), GTO.GetDefaultSaveTimeout()));

                //Check the response
                var response = (xmldoc.Descendants("XmlData").Where(p => p.Attribute("ParameterName").Value == "SavePayloadResponse")).FirstOrDefault();

                // The key is read from the PrimaryKey attribute of the first child of the XmlData
                // element named SavePayloadResponse. If any part is missing, the result is
                // int.MinValue.
                ret = Convert.ToInt32(response?.Elements()?.FirstOrDefault()?.Attribute("PrimaryKey")?.Value ?? int.MinValue.ToString(), CultureInfo.InvariantCulture);
            }
            catch (Exception)
            {
                throw;
            }

            return ret;
        }

        public void UpdateValue(String propertyName, Object value)
        {
            //Assign new value to specific property
            GetType().GetProperty(propertyName).SetValue(this, value);

            // Marks the row as changed with a UTC timestamp, and that timestamp later becomes
            // syncUpdatedDate. An unknown property name makes GetProperty return null, so the call
            // before this throws.
            ModifiedLocally = true;
            ModifiedAt = DateTime.UtcNow;
        }

        public object ReturnInstanceData()
        {
            // Returns this same instance, not a copy.
            return this;
        }

        private static bool IsJsonObject(string text)
        {
            try
            {
                // Only objects count, so arrays, strings and numbers give false.
                return JToken.Parse(text) is JObject;
            }
            catch (Newtonsoft.Json.JsonReaderException)
            {
                return false;
            }
        }

        /// <summary>
        /// Returns an empty string when Payload is a JSON object, and a localized "invalid payload"
        /// message otherwise, which includes arrays.
        /// </summary>
        public async Task<string> IsValid()
        {
            var ret = string.Empty;


            try
            {
                JObject.Parse(Payload);
            }
            catch
            {
                ret = string.Format(AppResources.Pages_SomethingIsInvalid, AppResources.Payload);
            }

            return ret;
        }
    }
}
