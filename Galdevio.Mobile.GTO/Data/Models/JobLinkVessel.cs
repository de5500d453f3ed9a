/*
 * Models a link between a client refrigerant job and a vessel stock location, stored locally and
 * synchronised with the server. Server rows are applied through SetDataFromXml, which fills the
 * base fields first and then the return date and both Guids. Local edits go through UpdateValue,
 * which flags the row as changed. SendToServer posts the current values and returns the primary
 * key the server reports, and IsValid requires both Guids to be set.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;
using Galdevio.Mobile.DataAccess.VCS;
using Galdevio.Mobile.GTO.Interfaces;
using Galdevio.Mobile.Locale;
using SQLite;
using static Galdevio.Mobile.DataAccess.VCS.VCSBaseUri;

namespace Galdevio.Mobile.GTO.Data.Models
{
    /// <summary>
    /// Galdevio.Mobile.GTO.Data.Models.JobLinkVessel
    /// </summary>
    public class JobLinkVessel : BaseTableModel, ISyncTable
    {
        #region Default Model Properties

        private DateTime returnDateUTC;
        public DateTime ReturnDateUTC
        {
            get
            {
                return this.returnDateUTC;
            }
            set
            {
                this.SetProperty<DateTime>(ref returnDateUTC, value, "ReturnDateUTC");
            }
        }

        private Guid vesselStockLocation_Guid = Guid.Empty;
        public Guid VesselStockLocation_Guid
        {
            get
            {
                return this.vesselStockLocation_Guid;
            }
            set
            {
                this.SetProperty<Guid>(ref vesselStockLocation_Guid, value, "VesselStockLocation_Guid");
            }
        }

        private Guid clientRefrigerantJob_Guid = Guid.Empty;
        public Guid ClientRefrigerantJob_Guid
        {
            get
            {
                return this.clientRefrigerantJob_Guid;
            }
            set
            {
                this.SetProperty<Guid>(ref clientRefrigerantJob_Guid, value, "ClientRefrigerantJob_Guid");
            }
        }

        #endregion

        /// <summary>
        /// Records, for the base table model's dependency list, that each Guid property refers to a
        /// row of the named model type.
        /// </summary>
        public JobLinkVessel()
        {
            Dependancies.Add(new DependancyClass("VesselStockLocation_Guid", typeof(VesselStockLocation).ToString()));
            Dependancies.Add(new DependancyClass("ClientRefrigerantJob_Guid", typeof(ClientRefrigerantJob).ToString()));
        }

        #region ISyncTable Implementation
        public override void SetDataFromXml(XElement xml)
        {
            // Base fields are read first, and the lines below then fill only this model's own
            // properties.
            base.SetDataFromXml(xml);
            // The server attribute is named ReturnDate, not ReturnDateUTC. When it is missing, the
            // sortable text of DateTime.MinValue is parsed back, which leaves the property at
            // MinValue.
            ReturnDateUTC = Convert.ToDateTime(xml.Attribute("ReturnDate")?.Value ?? DateTime.MinValue.ToString("s"));
            // A missing Guid attribute becomes Guid.Empty, which IsValid rejects, while a present
            // but malformed value makes Guid.Parse throw.
            VesselStockLocation_Guid = Guid.Parse(xml.Attribute("VesselStockLocation_Guid")?.Value ?? Guid.Empty.ToString());
            ClientRefrigerantJob_Guid = Guid.Parse(xml.Attribute("ClientRefrigerantJob_Guid")?.Value ?? Guid.Empty.ToString());
        }

        public async Task<int> SendToServer(ILogonData logonData, TargetEndpoint targetEndpoint)
        {
            var vcsParameters = new Dictionary<string, string>();
            vcsParameters.Add("JobLinkVessel_Guid", LocalGuid.ToString());
            // DateTime.MinValue stands for no return date and is sent as the fixed 1900 value. Any
            // other date goes out in the sortable s format, with no time zone suffix.
            vcsParameters.Add("ReturnDateUTC", (ReturnDateUTC == DateTime.MinValue ? "1900-01-01T00:00:00" : this.ReturnDateUTC.ToString("s")));
            vcsParameters.Add("VesselStockLocation_Guid", VesselStockLocation_Guid.ToString());
            vcsParameters.Add("ClientRefrigerantJob_Guid", ClientRefrigerantJob_Guid.ToString());
            // Deletion travels as a 1 or 0 flag rather than as a separate call, so a locally
            // deleted row is still posted.
            vcsParameters.Add("IsDeleted", (Deleted ? "1" : "0"));

            // Posts to the GTOJobLinkVessel method with the user's credentials and the default
            // save timeout, and the reply comes back as XML.
            var data = await VCSHttpClient.Instance.InvokeVCS(new VCSClientParameters(
                                                                            vcsUri: new VCSBaseUri(
                                                                                    RootAddress: targetEndpoint.FullUrl,
                                                                                    VSCHttpVerb: VCSHttpVerbType.POST,
                                                                                    vcsRequestType: VCSBaseUri.VCSRequestType.NONE,
                                                                                    vcsMethodName: "GTOJobLinkVessel"),
                                                                            parameters: vcsParameters,
                                                                            vcsClientCredentials: new VCSClientCredentials(
                                                                                                                    UserName: logonData.UserName,
                                                                                                                    Password: logonData.DecryptedPassword),
                                                                            TimeoutMilliseconds: GTO.GetDefaultSaveTimeout()));

            // Picks the XmlData element named SaveJobLinkVesselResponse and reads the PrimaryKey
            // attribute of its first child. If any of these is missing, the text of int.MinValue
            // is used, so the caller gets int.MinValue instead of a key.
            var pXmlResult = data.Descendants("XmlData")
                                    .Where(p => p.Attribute("ParameterName").Value == "SaveJobLinkVesselResponse")
                                    .FirstOrDefault()
                                    ?.Elements()
                                    .FirstOrDefault()
                                    ?.Attribute("PrimaryKey")
                                    ?.Value ?? int.MinValue.ToString();
            return Convert.ToInt32(pXmlResult, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Sets a property by name through reflection, then marks the row as modified locally with
        /// a UTC time stamp. An unknown name makes GetProperty return null, so the call throws
        /// before the row is marked.
        /// </summary>
        public void UpdateValue(string propertyName, object value)
        {
            this.GetType().GetProperty(propertyName).SetValue(this, value);
            this.ModifiedLocally = true;
            this.ModifiedAt = DateTime.UtcNow;
        }

        public object ReturnInstanceData()
        {
            return this;
        }
        #endregion

        #region IModelIsValid
        /// <summary>
        /// The job is checked first, so when both Guids are empty only the job message is returned.
        /// An empty string means the link is valid.
        /// </summary>
        public async Task<string> IsValid()
        {
            if (this.ClientRefrigerantJob_Guid.Equals(Guid.Empty))
                return string.Format(AppResources.Pages_SomethingIsInvalid, AppResources.Pages_FGas_JobTitle);
            else if (this.VesselStockLocation_Guid.Equals(Guid.Empty))
                return string.Format(AppResources.Pages_SomethingIsInvalid,
                    String.Format("{0} {1}", AppResources.Pages_FGas_GasUsageCylinderNumberLabel, AppResources.Pages_Customer_LocationContectSiteSection));
            else
                return String.Empty;
        }
        #endregion
    }
}
