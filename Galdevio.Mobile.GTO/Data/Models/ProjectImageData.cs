/*
 * Stores an image payload with its customer order as a syncable row and uploads it as a JSON body.
 * SendToServer takes the first non-deleted engineer row for the uploader name and key, then posts
 * the JSON. It reads the PrimaryKey attribute from the SaveProjectImageDataResponse element of the
 * XML reply and returns it as the server key.
 */
using System;
using System.Linq;
using System.Xml.Linq;
using System.Collections.Generic;
using System.Threading.Tasks;
using Galdevio.Mobile.GTO.Interfaces;
using Galdevio.Mobile.GTO.Data.Models.OtherTables;
using Galdevio.Mobile.DataAccess.VCS;
using Newtonsoft.Json.Linq;
using System.Net.Http;

namespace Galdevio.Mobile.GTO.Data.Models
{
    public class ProjectImageData : BaseTableModel, ISyncTable
    {
        public string ImagePayload { get; set; }
        public string CustomerOrder { get; set; }

        public ProjectImageData()
        { }

        public async Task<string> IsValid()
        {
            return string.Empty;
        }

        public object ReturnInstanceData()
        {
            return this;
        }

        public async Task<int> SendToServer(ILogonData logonData, TargetEndpoint targetEndpoint)
        {
            try
            {
                // The engineer's ServerID, not its LocalID, is sent as engineerKey.
                EngineerData ed = GTO.Database.Get<EngineerData>(x => !x.Deleted);

                // Resulting shape:
                // {"imagepayload":{"Image":…,"UploadedBy":…},"customerorder":…,"engineerKey":…}.
                string sp = new JObject(
                    new JProperty("imagepayload", new JObject(
                        new JProperty("Image", ImagePayload),
                        new JProperty("UploadedBy", ed.FullName))),
                    new JProperty("customerorder", CustomerOrder),
                    new JProperty("engineerKey", ed.ServerID)).ToString();
                // JObject.ToString emits indented, multi-line text. Removing "\n" joins it onto
                // one line but leaves the indentation spaces in place.
                sp = sp.Replace("\n", string.Empty);
                var params2 = new VCSClientParameters(
                    new VCSBaseUri(
                        targetEndpoint.FullUrl,
                        VCSBaseUri.VCSHttpVerbType.POST,
                        VCSBaseUri.VCSRequestType.None,
                        "SaveProjectImageData"),
                        new Dictionary<string, string> { },
                       sp,
                        "application/json",
                        new VCSClientCredentials(logonData.UserName, logonData.DecryptedPassword),
                        GTO.GetDefaultSaveTimeout(),
                        true);
                XDocument r = await VCSHttpClient.Instance.InvokeVCS(params2);

                // The result sits in the first child of the XmlData element whose ParameterName is
                // SaveProjectImageDataResponse.
                XElement xml2 = r.Descendants("XmlData").Where(p => p.Attribute("ParameterName").Value == "SaveProjectImageDataResponse").FirstOrDefault();
                XElement xml = xml2?.Elements().FirstOrDefault();
                // A missing PrimaryKey attribute gives int.MinValue, which differs from the 0 that
                // RequiresSending treats as never sent.
                string primaryKey = xml.Attribute("PrimaryKey")?.Value ?? int.MinValue.ToString();
                int return2 = Convert.ToInt32(primaryKey, System.Globalization.CultureInfo.InvariantCulture);

                // Clears the payload held in memory once the upload has returned a key.
                ImagePayload = string.Empty; ;

                return return2;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Same reflection setter as in AppError: it marks the row modified with the current UTC
        /// time so it is picked up for sending.
        /// </summary>
        public void UpdateValue(string propertyName, object value)
        {
            GetType().GetProperty(propertyName).SetValue(this, value);
            ModifiedLocally = true;
            ModifiedAt = DateTime.UtcNow;
        }
    }
}
