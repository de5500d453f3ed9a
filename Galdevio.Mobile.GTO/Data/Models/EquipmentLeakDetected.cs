/*
 * Holds one detected-leak record that ties a piece of equipment to a refrigerant job, loaded from
 * XML, edited by property name and posted to the server as form values. SetDataFromXml fills the
 * two link keys after the base fields. IsValid reports the first missing key as a localized
 * message. SendToServer posts the record and returns the primary key the server sends back.
 * UpdateValue sets a property through reflection and stamps the record as changed locally with a
 * UTC time.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;
using Galdevio.Mobile.DataAccess.VCS;
using Galdevio.Mobile.GTO.Interfaces;

namespace Galdevio.Mobile.GTO.Data.Models
{
    /// <summary>
    /// Equipment leak detected against a job
    /// </summary>
    public class EquipmentLeakDetected : BaseTableModel, ISyncTable
    {
        #region Fields

        /// <summary>
        /// Guid.Empty means the link is not set, and IsValid treats it as missing.
        /// </summary>
        private Guid equipment_Guid = Guid.Empty;
        private Guid clientRefrigerantJob_Guid = Guid.Empty;

        #endregion

        #region Constructor

        /// <summary>
        /// Constructor
        /// </summary>
        public EquipmentLeakDetected()
        {
            // Registers each key as a dependency on Equipment and ClientRefrigerantJob, using the
            // property name and the full type name.
            Dependancies.Add(new DependancyClass("Equipment_Guid", typeof(Equipment).ToString()));
            Dependancies.Add(new DependancyClass("ClientRefrigerantJob_Guid", typeof(ClientRefrigerantJob).ToString()));
        }

        #endregion

        #region Properties

        public Guid Equipment_Guid { get => equipment_Guid; set => SetProperty(ref equipment_Guid, value); }
        public Guid ClientRefrigerantJob_Guid { get => clientRefrigerantJob_Guid; set => SetProperty(ref clientRefrigerantJob_Guid, value); }

        #endregion

        #region Public Methods

        public override void SetDataFromXml(XElement xml)
        {
            base.SetDataFromXml(xml);

            // A missing attribute leaves the key as Guid.Empty, while a present but malformed
            // value makes Guid.Parse throw a FormatException to the caller.
            Equipment_Guid = xml.Attribute("Equipment_Guid")?.Value == null ? Guid.Empty : Guid.Parse(xml.Attribute("Equipment_Guid")?.Value);
            ClientRefrigerantJob_Guid = xml.Attribute("ClientRefrigerantJob_Guid")?.Value == null ? Guid.Empty : Guid.Parse(xml.Attribute("ClientRefrigerantJob_Guid")?.Value);
        }

        public async Task<int> SendToServer(ILogonData logonData, TargetEndpoint targetEndpoint)
        {
            // The record's own LocalGuid is sent as the leak key, and Deleted becomes "1" or "0".
            Dictionary<string, string> values = new Dictionary<string, string>
            {
                { "EquipmentLeakDetected_Guid", LocalGuid.ToString() },
                { "Equipment_Guid", Equipment_Guid.ToString() },
                { "ClientRefrigerantJob_Guid", ClientRefrigerantJob_Guid.ToString() },
                { "IsDeleted", Deleted ? "1" : "0" }
            };

            // Posts the values under the "GTOEquipmentLeakDetected" name with the user's
            // credentials and the default save timeout, and ConfigureAwait(false) lets the rest
            // run off the calling context.
            XDocument xmlResponse = await VCSHttpClient.Instance.InvokeVCS(new VCSClientParameters(new VCSBaseUri(targetEndpoint.FullUrl, VCSBaseUri.VCSHttpVerbType.POST, VCSBaseUri.VCSRequestType.LSP, "GTOEquipmentLeakDetected"), values, new VCSClientCredentials(logonData.UserName, logonData.DecryptedPassword), GTO.GetDefaultSaveTimeout())).ConfigureAwait(false);

            //Parse the result
            XElement xeTable = xmlResponse.Descendants("XmlData").Where(p => p.Attribute("ParameterName").Value == "SaveEquipmentLeakDetectedResponse").FirstOrDefault();
            // Reads PrimaryKey from the first child of the XmlData element whose ParameterName is
            // "SaveEquipmentLeakDetectedResponse". If that element, child or attribute is absent,
            // the result is Int32.MinValue, and a non-numeric key makes Convert.ToInt32 throw.
            int result = Convert.ToInt32(xeTable?.Elements().FirstOrDefault()?.Attribute("PrimaryKey")?.Value ?? Int32.MinValue.ToString(), CultureInfo.InvariantCulture);

            return result;
        }

        public void UpdateValue(string propertyName, object value)
        {
            // The name must match a public property and the value must fit its type, or reflection
            // throws. Because the property setter runs, SetProperty still applies.
            this.GetType().GetProperty(propertyName).SetValue(this, value, null);
            // Set only after the value is assigned, so a failed set leaves both change flags as
            // they were.
            ModifiedLocally = true;
            ModifiedAt = DateTime.UtcNow;
        }

        public object ReturnInstanceData()
        {
            return this;
        }

        /// <summary>
        /// Returns an empty string when valid. Otherwise it returns the message for the first
        /// missing link, checking the job before the equipment, so a record missing both reports
        /// only the job.
        /// </summary>
        public async Task<string> IsValid()
        {
            if (ClientRefrigerantJob_Guid.Equals(Guid.Empty))
            {
                return String.Format(Locale.AppResources.Pages_SomethingIsInvalid, Locale.AppResources.Pages_FGas_JobTitle);
            }
            else if (Equipment_Guid.Equals(Guid.Empty))
            {
                return String.Format(Locale.AppResources.Pages_SomethingIsInvalid, Locale.AppResources.Pages_Customer_EquipmentListTitle);
            }
            return String.Empty;
        }

        #endregion

    }
}
