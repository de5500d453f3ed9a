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
    /// Usage record tied to a VesselStock, a ClientRefrigerantJob and an Equipment row through the
    /// three dependency guids.
    /// </summary>
    public class VesselUsage : BaseTableModel, ISyncTable
    {
        #region Contruction

        /// <summary>
        /// Initializes a new instance of the <see cref="T:Galdevio.Mobile.GTO.Data.Models.VesselUsage" /> class.
        /// </summary>
        public VesselUsage()
        {
            // These keys are string literals and must match the Guid property names exactly.
            // Renaming a property does not update them.
            Dependancies.Add(new DependancyClass("VesselStock_Guid", typeof(VesselStock).ToString()));
            Dependancies.Add(new DependancyClass("ClientRefrigerantJob_Guid", typeof(ClientRefrigerantJob).ToString()));
            Dependancies.Add(new DependancyClass("Equipment_Guid", typeof(Equipment).ToString()));
        }
        #endregion

        #region Properties

        private string cylinderNumber = string.Empty;
        /// <summary>
        /// Gets or sets the cylinder number.
        /// </summary>
        /// <value>The cylinder number.</value>
        public string CylinderNumber
        {
            get
            {
                return cylinderNumber;
            }
            set
            {
                SetProperty(ref cylinderNumber, value);
            }
        }
        private double amount = 0.0;
        /// <summary>
        /// Gets or sets the amount.
        /// </summary>
        /// <value>The amount.</value>
        public double Amount
        {
            get
            {
                return amount;
            }
            set
            {
                SetProperty(ref amount, value);
            }
        }
        private int inOutKey = 0;
        /// <summary>
        /// Gets or sets the in out key.
        /// </summary>
        /// <value>The in out key.</value>
        public int InOutKey
        {
            get
            {
                return inOutKey;
            }
            set
            {
                SetProperty(ref inOutKey, value);
            }
        }
        private int productKey = 0;
        /// <summary>
        /// Gets or sets the product key.
        /// </summary>
        /// <value>The product key.</value>
        public int ProductKey
        {
            get
            {
                return productKey;
            }
            set
            {
                SetProperty(ref productKey, value);
            }
        }
        private string wasteConsignmentNotes = string.Empty;
        /// <summary>
        /// Gets or sets the waste consignment notes.
        /// </summary>
        /// <value>The waste consignment notes.</value>
        public string WasteConsignmentNotes
        {
            get
            {
                return wasteConsignmentNotes;
            }
            set
            {
                SetProperty(ref wasteConsignmentNotes, value);
            }
        }
       
        private double purity = 0.0;
        /// <summary>
        /// Gets or sets the purity.
        /// </summary>
        /// <value>The purity.</value>
        public double Purity
        {
            get
            {
                return purity;
            }
            set
            {
                SetProperty(ref purity, value);
            }
        }
        private int vesselUsageTypeKey = 0;
        /// <summary>
        /// Gets or sets the vessel usage type key.
        /// </summary>
        /// <value>The vessel usage type key.</value>
        public int VesselUsageTypeKey
        {
            get
            {
                return vesselUsageTypeKey;
            }
            set
            {
                SetProperty(ref vesselUsageTypeKey, value);
            }
        }
        private Guid equipment_guid = Guid.Empty;
        /// <summary>
        /// Gets or sets the equipment identifier.
        /// </summary>
        /// <value>The equipment identifier.</value>
        public Guid Equipment_Guid
        {
            get
            {
                return equipment_guid;
            }
            set
            {
                SetProperty(ref equipment_guid, value);
            }
        }

        private Guid vesselstock_guid = Guid.Empty;
        /// <summary>
        /// Gets or sets the vessel stock identifier.
        /// </summary>
        /// <value>The vessel stock identifier.</value>
        public Guid VesselStock_Guid
        {
            get
            {
                return vesselstock_guid;
            }
            set
            {
                SetProperty(ref vesselstock_guid, value);
            }
        }
        private Guid clientrefrigerantjob_guid = Guid.Empty;
        /// <summary>
        /// Gets or sets the client refrigerant job identifier.
        /// </summary>
        /// <value>The client refrigerant job identifier.</value>
        public Guid ClientRefrigerantJob_Guid
        {
            get
            {
                return clientrefrigerantjob_guid;
            }
            set
            {
                SetProperty(ref clientrefrigerantjob_guid, value);
            }
        }

        /// <summary>
        /// Gets the actual amount depending upon the in/out key
        /// </summary>
        /// <value>The actual amount.</value>
        [Ignore]
        public double ActualAmount
        {
            // [Ignore] keeps this computed value out of the SQLite table. Example: Amount 5.0 with
            // InOutKey 2 gives -5.0, and any other key, including 0, gives 5.0.
            get
            {
                // Remove amount for vessel (x-1)
                return Amount * (InOutKey.Equals(2) ? -1 : 1);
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

            CylinderNumber = xml.Attribute("CylinderNumber")?.Value ?? string.Empty;
            InOutKey = Convert.ToInt32(xml.Attribute("InOutKey")?.Value ?? "0", CultureInfo.InvariantCulture);
            ProductKey = Convert.ToInt32(xml.Attribute("ProductKey")?.Value ?? "0", CultureInfo.InvariantCulture);
            // Amount and Purity are parsed with the invariant culture, so "12.5" reads as 12.5
            // whatever the device culture is. SendToServer writes them back the same way.
            Amount = Convert.ToDouble(xml.Attribute("Amount")?.Value ?? "0.0", CultureInfo.InvariantCulture);
            WasteConsignmentNotes = xml.Attribute("WasteConsignmentNotes")?.Value ?? string.Empty;
            Equipment_Guid = Guid.Parse(xml.Attribute("Equipment_Guid")?.Value ?? Guid.Empty.ToString());
            VesselStock_Guid = Guid.Parse(xml.Attribute("VesselStock_Guid")?.Value ?? Guid.Empty.ToString());
            ClientRefrigerantJob_Guid = Guid.Parse(xml.Attribute("ClientRefrigerantJob_Guid")?.Value ?? Guid.Empty.ToString());
            // A missing Purity reads as 100.0, while a new local instance starts at 0.0. Both pass
            // the 0 to 100 check in IsValid.
            Purity = Convert.ToDouble(xml.Attribute("Purity")?.Value ?? "100.0", CultureInfo.InvariantCulture);
            // IsValid does not check VesselUsageTypeKey, so a 0 from a missing attribute is sent
            // as it is.
            VesselUsageTypeKey = Convert.ToInt32(xml.Attribute("VesselUsageTypeKey")?.Value ?? "0", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Sends this instance to server and returns the primary key generated on the server if applicable.
        /// </summary>
        /// <returns>The primary key generated on the server.</returns>
        /// <param name="logonData">Logon data.</param>
        /// <param name="targetEndpoint">Target endpoint.</param>
        public async Task<int> SendToServer(ILogonData logonData, TargetEndpoint targetEndpoint)
        {
            // The server keys the row on LocalGuid, sent as VesselUsage_Guid. CylinderNumber must
            // be non-null because ToString is called on it. Amount uses the invariant culture, so
            // 12.5 is always sent as "12.5", never "12,5".
            var vcsClientParameters = new VCSClientParameters(
                new VCSBaseUri(targetEndpoint.FullUrl,
                             VCSBaseUri.VCSHttpVerbType.POST,
                             VCSBaseUri.VCSRequestType.WithToken,
                             "GTOVesselUsage"
                            ),
                new System.Collections.Generic.Dictionary<string, string> {
                               { "CylinderNumber", CylinderNumber.ToString() },
                               { "InOutKey", InOutKey.ToString() },
                               { "ProductKey", ProductKey.ToString() },
                               { "Amount", Amount.ToString(CultureInfo.InvariantCulture) },
                               { "WasteConsignmentNotes", WasteConsignmentNotes },
                               { "Purity", Purity.ToString(CultureInfo.InvariantCulture) },
                               { "VesselUsageTypeKey", VesselUsageTypeKey.ToString() },
                               { "VesselUsage_Guid", LocalGuid.ToString() },
                               { "Equipment_Guid", Equipment_Guid.ToString() },
                               { "VesselStock_Guid", VesselStock_Guid.ToString() },
                               { "ClientRefrigerantJob_Guid", ClientRefrigerantJob_Guid.ToString() },
                               { "IsDeleted", Deleted ? "1" : "0" }                 // send request for deletion explicitly
                },
                new VCSClientCredentials(logonData.UserName, logonData.DecryptedPassword),
                GTO.GetDefaultSaveTimeout(),
                ignoreSuccessFail: false
            );
            XDocument xDoc = await VCSHttpClient.Instance.InvokeVCS(vcsClientParameters);
            // Every XmlData element must carry ParameterName, or the filter throws
            // NullReferenceException.
            XElement xResponse = xDoc.Descendants("XmlData").Where(p => p.Attribute("ParameterName").Value == "SaveVesselUsageResponse").FirstOrDefault();
            XElement xRecord = xResponse?.Elements().FirstOrDefault();
            // Returns int.MinValue (-2147483648) when the SaveVesselUsageResponse block or its
            // PrimaryKey is missing. A non-numeric PrimaryKey throws FormatException.
            return Convert.ToInt32(xRecord?.Attribute("PrimaryKey")?.Value ?? int.MinValue.ToString(), CultureInfo.InvariantCulture);
        }
        #endregion

        /// <summary>
        /// The name must match a public property and the value must fit its type. Otherwise it
        /// throws before the record is flagged as modified.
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
            // Checks run in order and only the first failure is returned, so a blank cylinder
            // number hides every later problem.
            if (string.IsNullOrWhiteSpace(CylinderNumber))
            {
                return AppResources.Models_GasUsage_GasUsageCylinderNumberRequired;
            }
            // InOutKey and ProductKey must be positive. The 0 they get from construction or from a
            // missing attribute fails here.
            if (InOutKey <= 0)
            {
                return string.Format(AppResources.Pages_SomethingIsInvalid,
                                   AppResources.Pages_Stock_StockDirectionLabel);
            }
            if (ProductKey <= 0)
            {
                return string.Format(AppResources.Pages_SomethingIsInvalid,
                                   AppResources.Pages_FGas_GasUsageProductLabel);
            }
            // Zero is rejected as well as negative values. The negative sign comes only from
            // ActualAmount when InOutKey is 2, never from Amount itself.
            if (Amount <= 0)
            {
                return AppResources.Models_GasUsage_GasUsageAmountMustBePositive;
            }
            // Both bounds are inclusive: 0.0 and 100.0 pass, and 100.1 fails.
            if (Purity < 0.0 || Purity > 100.0)
            {
                return string.Format(AppResources.Pages_SomethingIsInvalid,
                                   AppResources.Pages_FGas_Purity);
            }
            return string.Empty;
        }
    }
}
