using System;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;
using SQLite;
using Galdevio.Mobile.DataAccess.VCS;
using Galdevio.Mobile.GTO.Interfaces;
using Galdevio.Mobile.Locale;

namespace Galdevio.Mobile.GTO.Data.Models
{
    /// <summary>
    /// Links a VesselStock to a Location. The dependencies, XML attributes and form keys use
    /// literal strings, so renaming a property does not update them.
    /// </summary>
    public class VesselStockLocation : BaseTableModel, ISyncTable
    {
        #region Construction

        /// <summary>
        /// Initializes a new instance of the <see cref="T:Galdevio.Mobile.GTO.Data.Models.VesselStockLocation" /> class.
        /// </summary>
        public VesselStockLocation()
        {
            // These keys are string literals and must equal the property names VesselStock_Guid
            // and Location_Guid exactly.
            Dependancies.Add(new DependancyClass("VesselStock_Guid", typeof(VesselStock).ToString()));
            Dependancies.Add(new DependancyClass("Location_Guid", typeof(Location).ToString()));
        }

        #endregion

        #region Properties

        private int vesselStockLocationTypeKey = 0;
        /// <summary>
        /// Gets or sets the vessel stock location type key.
        /// </summary>
        /// <value>The vessel stock location type key.</value>
        public int VesselStockLocationTypeKey
        {
            get
            {
                return vesselStockLocationTypeKey;
            }
            set
            {
                SetProperty(ref vesselStockLocationTypeKey, value);
            }
        }
        private int engineerKey = 0;
        /// <summary>
        /// Gets or sets the engineer key.
        /// </summary>
        /// <value>The engineer key.</value>
        public int EngineerKey
        {
            get
            {
                return engineerKey;
            }
            set
            {
                SetProperty(ref engineerKey, value);
            }
        }
        private string engineerName = string.Empty;
        /// <summary>
        /// Gets or sets the name of the engineer.
        /// </summary>
        /// <value>The name of the engineer.</value>
        public string EngineerName
        {
            get
            {
                return engineerName;
            }
            set
            {
                SetProperty(ref engineerName, value);
            }
        }
        private string reference = string.Empty;
        /// <summary>
        /// Gets or sets the reference.
        /// </summary>
        /// <value>The reference.</value>
        public string Reference
        {
            get
            {
                return reference;
            }
            set
            {
                SetProperty(ref reference, value);
            }
        }
        private int wholesalerKey = 0;
        /// <summary>
        /// Gets or sets the wholesaler key.
        /// </summary>
        /// <value>The wholesaler key.</value>
        public int WholesalerKey
        {
            get
            {
                return wholesalerKey;
            }
            set
            {
                SetProperty(ref wholesalerKey, value);
            }
        }
        private DateTime createdDateUTC = DateTime.UtcNow;
        /// <summary>
        /// Gets or sets the created date utc.
        /// </summary>
        /// <value>The created date utc.</value>
        public DateTime CreatedDateUTC
        {
            get
            {
                return createdDateUTC;
            }
            set
            {
                SetProperty(ref createdDateUTC, value);
            }
        }

        private Guid location_Guid = Guid.Empty;
        /// <summary>
        /// Gets or sets the location identifier.
        /// </summary>
        /// <value>The location identifier.</value>
        public Guid Location_Guid
        {
            get
            {
                return location_Guid;
            }
            set
            {
                SetProperty(ref location_Guid, value);
            }
        }

        private Guid vesselstock_Guid = Guid.Empty;
        /// <summary>
        /// Gets or sets the vessel stock identifier.
        /// </summary>
        /// <value>The vessel stock identifier.</value>
        public Guid VesselStock_Guid
        {
            get
            {
                return vesselstock_Guid;
            }
            set
            {
                SetProperty(ref vesselstock_Guid, value);
            }
        }
        #endregion

        #region Core ISyncTable members
        /// <summary>
        /// Sets the data from xml.
        /// </summary>
        /// <param name="xml">The xml.</param>
        public override void SetDataFromXml(XElement xml)
        {
            base.SetDataFromXml(xml);

            VesselStockLocationTypeKey = Convert.ToInt32(xml.Attribute("VesselStockLocationTypeKey")?.Value ?? "0", CultureInfo.InvariantCulture);
            EngineerKey = Convert.ToInt32(xml.Attribute("EngineerKey")?.Value ?? "0", CultureInfo.InvariantCulture);
            // EngineerName is read from the FullName attribute, not from one named EngineerName.
            // It is filled only from the download and is not part of the upload.
            EngineerName = xml.Attribute("FullName")?.Value ?? string.Empty;
            Reference = xml.Attribute("Reference")?.Value ?? string.Empty;
            WholesalerKey = Convert.ToInt32(xml.Attribute("WholesalerKey")?.Value ?? "0", CultureInfo.InvariantCulture);
            // Missing guids become Guid.Empty, and malformed ones throw FormatException.
            Location_Guid = Guid.Parse(xml.Attribute("Location_Guid")?.Value ?? Guid.Empty.ToString());
            VesselStock_Guid = Guid.Parse(xml.Attribute("VesselStock_Guid")?.Value ?? Guid.Empty.ToString());
            // The attribute is CreatedDate, not CreatedDateUTC. When it is missing, MinValue is
            // round-tripped through "s", and SendToServer later replaces MinValue with the current
            // UTC time.
            CreatedDateUTC = Convert.ToDateTime(xml.Attribute("CreatedDate")?.Value ?? DateTime.MinValue.ToString("s"));
        }

        /// <summary>
        /// Sends this instance to server and returns the primary key generated on the server if applicable.
        /// </summary>
        /// <returns>The primary key generated on the server.</returns>
        /// <param name="logonData">Logon data.</param>
        /// <param name="targetEndpoint">Target endpoint.</param>
        public async Task<int> SendToServer(ILogonData logonData, TargetEndpoint targetEndpoint)
        {
            // The server identifies the row by LocalGuid, sent as VesselStockLocation_Guid. A null
            // or empty Reference is sent as an empty string.
            var vcsClientParameters = new VCSClientParameters(
                new VCSBaseUri(targetEndpoint.FullUrl,
                             VCSBaseUri.VCSHttpVerbType.POST,
                             VCSBaseUri.VCSRequestType.WithToken,
                             "GTOVesselStockLocation_V2"
                            ),
                new System.Collections.Generic.Dictionary<string, string> {
                               { "VesselStockLocationTypeKey", VesselStockLocationTypeKey.ToString() },
                               { "Reference", string.IsNullOrEmpty(Reference) ? "" : Reference.ToString() },
                               { "EngineerKey", EngineerKey.ToString() },
                               { "VesselStock_Guid", VesselStock_Guid.ToString() },
                               { "IsDeleted", Deleted ? "1" : "0" },
                               { "WholesalerKey", WholesalerKey.ToString() },
                               { "VesselStockLocation_Guid", LocalGuid.ToString() },
                               { "Location_Guid", Location_Guid.ToString() },
                               { "CreatedDateUTC", CreatedDateUTC == DateTime.MinValue ? DateTime.UtcNow.ToString("s") : CreatedDateUTC.ToString("s")}
                },
                new VCSClientCredentials(logonData.UserName, logonData.DecryptedPassword),
                GTO.GetDefaultSaveTimeout(),
                ignoreSuccessFail: false
            );
            XDocument xDoc = await VCSHttpClient.Instance.InvokeVCS(vcsClientParameters);
            // Every XmlData element must carry ParameterName, or the filter throws
            // NullReferenceException.
            XElement xResponse = xDoc.Descendants("XmlData").Where(p => p.Attribute("ParameterName").Value == "SaveVesselStockLocationResponse").FirstOrDefault();
            XElement xRecord = xResponse?.Elements().FirstOrDefault();
            // Returns int.MinValue (-2147483648) when the response block or its PrimaryKey is
            // missing. A non-numeric PrimaryKey throws FormatException.
            return Convert.ToInt32(xRecord?.Attribute("PrimaryKey")?.Value ?? int.MinValue.ToString(), CultureInfo.InvariantCulture);
        }
        #endregion

        /// <summary>
        /// value is dynamic, but SetValue receives it as object. The name must match a public
        /// property and the value must fit its type. Otherwise it throws before the modified flags
        /// change.
        /// </summary>
        public void UpdateValue(string propertyName, dynamic value)
        {
            GetType().GetProperty(propertyName).SetValue(this, value);
            ModifiedLocally = true;
            ModifiedAt = DateTime.UtcNow;
        }

        /// <summary>
        /// Returns the specific instance of this model (so callers do not need to know what concrete model they're working with)
        /// </summary>
        /// <returns>The model.</returns>
        public object ReturnInstanceData()
        {
            return this;
        }

        /// <summary>
        /// Determines if this instance is valid.
        /// </summary>
        /// <returns>An empty string if this instance is valid; otherwise, the validation message.</returns>
        public async Task<string> IsValid()
        {
            // Only the type key is checked. 0 is both the field default and the download fallback,
            // so a record with no type set is rejected.
            if (VesselStockLocationTypeKey == 0)
            {
                return string.Format(AppResources.Pages_SomethingIsInvalid,
                                   string.Format("{0} {1}",
                                                 AppResources.Pages_FGas_GasUsageCylinderNumberLabel,
                                                 AppResources.Pages_Job_StockMovement));
            }
            return string.Empty;
        }
    }
}
