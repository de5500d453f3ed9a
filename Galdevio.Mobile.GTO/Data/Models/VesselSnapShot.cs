/*
 * Represents one weighing snapshot of a vessel as a syncable table row. SetDataFromXml fills it
 * from a server XML element, and callers edit it through its properties or by name via
 * UpdateValue. IsValid checks it and SendToServer posts it back as a form. Each row points at a
 * parent VesselStock through VesselStock_Guid, which the constructor registers as a dependency.
 * SendToServer returns the server's primary key, or int.MinValue when the reply carries none.
 */
using Galdevio.Mobile.DataAccess.VCS;
using Galdevio.Mobile.GTO.Interfaces;
using Galdevio.Mobile.Locale;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;

namespace Galdevio.Mobile.GTO.Data.Models
{
    public class VesselSnapshot : BaseTableModel, ISyncTable
    {
        private int productKey;
        private double tareWeight;
        private double weight;
        private int engineerKey;
        private int batchKey;
        private string cylinderNumber = string.Empty;
        /// <summary>
        /// Defaults to 100.0, the same value SetDataFromXml uses when the Purity attribute is
        /// absent.
        /// </summary>
        private double purity = 100.0;
        private string engineerName = string.Empty;
        /// <summary>
        /// Holds the construction time in UTC until XML or a caller replaces it.
        /// </summary>
        private DateTime snapshotDateUTC = DateTime.UtcNow;
        private Guid vesselstock_guid = Guid.Empty;


        public VesselSnapshot() : base()
        {
            // Records that VesselStock_Guid refers to a VesselStock row, keyed by the property
            // name and the type's full name.
            this.Dependancies.Add(new DependancyClass(nameof(VesselStock_Guid), typeof(VesselStock).ToString()));
        }

        public override void SetDataFromXml(XElement xml)
        {
            // Base fields load first. Each line below then sets its property from the matching
            // attribute, or from a default when the attribute is missing. A present but malformed
            // number or Guid makes Convert or Guid.Parse throw.
            base.SetDataFromXml(xml);

            CylinderNumber = xml.Attribute(nameof(CylinderNumber))?.Value ?? string.Empty;
            ProductKey = Convert.ToInt32(xml.Attribute(nameof(ProductKey))?.Value ?? "0", CultureInfo.InvariantCulture);
            Purity = Convert.ToDouble(xml.Attribute(nameof(Purity))?.Value ?? "100.0", CultureInfo.InvariantCulture);
            Weight = Convert.ToDouble(xml.Attribute(nameof(Weight))?.Value ?? "0.0", CultureInfo.InvariantCulture);
            TareWeight = Convert.ToDouble(xml.Attribute(nameof(TareWeight))?.Value ?? "0.0", CultureInfo.InvariantCulture);
            EngineerKey = Convert.ToInt32(xml.Attribute(nameof(EngineerKey))?.Value ?? "0", CultureInfo.InvariantCulture);
            EngineerName = xml.Attribute(nameof(EngineerName))?.Value ?? string.Empty;
            BatchKey = Convert.ToInt32(xml.Attribute(nameof(BatchKey))?.Value ?? "0", CultureInfo.InvariantCulture);
            // Read from the SnapshotDate attribute rather than SnapshotDateUTC, and parsed with
            // the current culture; a missing attribute yields the current UTC time.
            SnapshotDateUTC = Convert.ToDateTime(xml.Attribute("SnapshotDate")?.Value ?? DateTime.UtcNow.ToString());
            VesselStock_Guid = Guid.Parse(xml.Attribute(nameof(VesselStock_Guid))?.Value ?? Guid.Empty.ToString());
        }
        /// <summary>
        /// Returns a localized message, or an empty string when the row passes, and completes
        /// synchronously. For example, ProductKey 5 with Weight 0 gives the zero-weight message,
        /// and Weight 12.5 with ProductKey 0 gives the no-product message. Both zero, or both set,
        /// gives "".
        /// </summary>
        public async Task<string> IsValid()
        {
            if (this.ProductKey > 0 && this.Weight == 0)
            {
                var message = AppResources.Pages_Stock_Snapshot_ZeroWeightMsg;
                return message;
            }
            else if (this.Weight > 0 && this.ProductKey == 0)
            {
                var message = AppResources.Pages_Stock_Snapshot_NoProductMsg;

                return message;
            }

            return "";
        }

        public string CylinderNumber
        {
            get => cylinderNumber;
            set => SetProperty(ref cylinderNumber, value);
        }

        public int ProductKey
        {
            get => productKey;
            set => SetProperty(ref productKey, value);
        }

        public double Purity
        {
            get => purity;
            set => SetProperty(ref purity, value);
        }

        public double TareWeight
        {
            get => tareWeight;
            set => SetProperty(ref tareWeight, value);
        }

        public double Weight
        {
            get => weight;
            set => SetProperty(ref weight, value);
        }

        public int EngineerKey
        {
            get => engineerKey;
            set => SetProperty(ref engineerKey, value);
        }

        public string EngineerName
        {
            get => engineerName;
            set => SetProperty(ref engineerName, value);
        }

        public int BatchKey
        {
            get => batchKey;
            set => SetProperty(ref batchKey, value);
        }

        public DateTime SnapshotDateUTC
        {
            get => snapshotDateUTC;
            set => SetProperty(ref snapshotDateUTC, value);
        }

        public Guid VesselStock_Guid
        {
            get => vesselstock_guid;
            set => SetProperty(ref vesselstock_guid, value);
        }

        public object ReturnInstanceData()
        {
            return this;
        }

        public async Task<int> SendToServer(ILogonData logonData, TargetEndpoint targetEndpoint)
        {
            try
            {
                // Doubles use the invariant culture, so 12.5 goes out as "12.5" on any device
                // locale. LocalGuid is sent as VesselSnapshot_Guid, and a DateTime.MinValue date
                // is replaced by now in the "s" form yyyy-MM-ddTHH:mm:ss.
                var parameters = new Dictionary<string, string>
                {
                    { nameof(CylinderNumber), CylinderNumber.ToString() },
                    { nameof(ProductKey), ProductKey.ToString() },
                    { nameof(Purity), Purity.ToString(CultureInfo.InvariantCulture) },
                    { nameof(Weight), Weight.ToString(CultureInfo.InvariantCulture) },
                    { nameof(TareWeight), TareWeight.ToString(CultureInfo.InvariantCulture) },
                    { nameof(EngineerKey), EngineerKey.ToString() },
                    { nameof(BatchKey), BatchKey.ToString() },
                    { nameof(SnapshotDateUTC), SnapshotDateUTC== DateTime.MinValue ? DateTime.UtcNow.ToString("s") : SnapshotDateUTC.ToString("s") },
                    { nameof(VesselStock_Guid), VesselStock_Guid.ToString() },
                    { "VesselSnapshot_Guid", LocalGuid.ToString() },
                    { "IsDeleted", Deleted ? "1" : "0" }
                };

                var asyncResponse = await VCSHttpClient.Instance.InvokeVCS(new VCSClientParameters(
                new VCSBaseUri(targetEndpoint.FullUrl, VCSBaseUri.VCSHttpVerbType.POST,
                        VCSBaseUri.VCSRequestType.Form, "GTOVesselSnapshot"),
                    parameters,
                    new VCSClientCredentials(logonData.UserName, logonData.DecryptedPassword),
                    GTO.GetDefaultSaveTimeout(), false));

                // Takes the first XmlData element tagged SaveVesselSnapshotResponse; its first
                // child row carries the server PrimaryKey.
                var response = (
                    from data in asyncResponse.Descendants("XmlData")
                    where data.Attribute("ParameterName").Value == "SaveVesselSnapshotResponse"
                    select data
                         ).FirstOrDefault();

                var dataRow = response?.Elements().FirstOrDefault();
                // When the element, row or attribute is absent, the caller gets int.MinValue
                // (-2147483648) instead of an exception.
                var primaryKey = dataRow?.Attribute("PrimaryKey")?.Value ?? int.MinValue.ToString();

                return Convert.ToInt32(primaryKey, CultureInfo.InvariantCulture);
            }
            catch (Exception)
            {
                // Request and parsing errors reach the caller unchanged.
                throw;
            }
        }

        public void UpdateValue(string propertyName, object value)
        {
            // Looks the property up by name at runtime. An unknown name throws
            // NullReferenceException, and a value of the wrong type, such as an int for a double
            // property, throws ArgumentException. In both cases the row is not flagged.
            this.GetType().GetProperty(propertyName).SetValue(this, value);
            // The row is marked as locally modified, with a UTC timestamp, only after the set
            // succeeds.
            this.ModifiedLocally = true;
            this.ModifiedAt = DateTime.UtcNow;
        }
    }
}
