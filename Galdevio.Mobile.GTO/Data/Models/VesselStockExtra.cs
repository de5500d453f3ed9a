/*
 * Holds extra order, project and store details for a vessel stock row as a syncable table record.
 * It is linked to its parent VesselStock by VesselStock_Guid, which the constructor registers as a
 * dependency. Data arrives through SetDataFromXml and changes by name through UpdateValue, which
 * flags the row as locally modified. It leaves through SendToServer as a form POST whose reply
 * yields the server primary key. IsValid accepts every row.
 */
using System;
using System.Threading.Tasks;
using System.Linq;
using Galdevio.Mobile.DataAccess.VCS;
using Galdevio.Mobile.GTO.Interfaces;
using System.Collections.Generic;
using System.Globalization;
using System.Xml.Linq;

namespace Galdevio.Mobile.GTO.Data.Models
{
    public class VesselStockExtra : BaseTableModel, ISyncTable
    {

        private int storeNo;
        private string projectNumber = string.Empty;
        private string projectName = string.Empty;
        private string customerOrder = string.Empty;
        private string purchaseType = string.Empty;
        private string invoice = string.Empty;
        private string orderType = string.Empty;
        /// <summary>
        /// Holds the construction time in UTC until XML or a caller replaces it.
        /// </summary>
        private DateTime wwCollectedDateUTC = DateTime.UtcNow;
        private string storeName = string.Empty;
        private string productCode = string.Empty;
        private string productDescription = string.Empty;
        /// <summary>
        /// Stays Guid.Empty until set from XML or by a caller; it is the link to the parent
        /// VesselStock.
        /// </summary>
        private Guid vesselstock_Guid = System.Guid.Empty;


        
        public VesselStockExtra() : base()
        {
            // Records that VesselStock_Guid refers to a VesselStock row, keyed by the property
            // name and the type's full name.
            this.Dependancies.Add(new DependancyClass(nameof(VesselStock_Guid), typeof(VesselStock).ToString()));
        }
        
        public override void SetDataFromXml(XElement xml)
        {
            // Base fields load first. Each property below then takes the attribute of the same
            // name, or empty text or zero when it is missing. A malformed StoreNo or Guid throws
            // from Convert or Guid.Parse.
            base.SetDataFromXml(xml);

            ProjectNumber = xml.Attribute(nameof(ProjectNumber))?.Value ?? string.Empty;
            ProjectName = xml.Attribute(nameof(ProjectName))?.Value ?? string.Empty;
            CustomerOrder = xml.Attribute(nameof(CustomerOrder))?.Value ?? string.Empty;
            PurchaseType = xml.Attribute(nameof(PurchaseType))?.Value ?? string.Empty;
            Invoice = xml.Attribute(nameof(Invoice))?.Value ?? string.Empty;
            OrderType = xml.Attribute(nameof(OrderType))?.Value ?? string.Empty;
            // Parsed with the current culture, unlike StoreNo; a missing attribute becomes the
            // current UTC time.
            WWCollectedDateUTC = Convert.ToDateTime(xml.Attribute(nameof(WWCollectedDateUTC))?.Value ?? DateTime.UtcNow.ToString());
            StoreNo = Convert.ToInt32(xml.Attribute(nameof(StoreNo))?.Value ?? "0", CultureInfo.InvariantCulture);
            StoreName = xml.Attribute(nameof(StoreName))?.Value ?? string.Empty;
            ProductCode = xml.Attribute(nameof(ProductCode))?.Value ?? string.Empty;
            ProductDescription = xml.Attribute(nameof(ProductDescription))?.Value ?? string.Empty;
            VesselStock_Guid = Guid.Parse(xml.Attribute(nameof(VesselStock_Guid))?.Value ?? Guid.Empty.ToString());
        }

        public async Task<int> SendToServer(ILogonData logonData, TargetEndpoint targetEndpoint)
        {
            try
            {
                // No Guid of this row itself is sent, only the parent's VesselStock_Guid. A
                // DateTime.MinValue collection date is replaced by now, and the date goes out in
                // the sortable "s" form yyyy-MM-ddTHH:mm:ss with no offset.
                var parameters = new Dictionary<string, string>
                {
                    { nameof(ProjectNumber), ProjectNumber.ToString() },
                    { nameof(ProjectName), ProjectName.ToString() },
                    { nameof(CustomerOrder), CustomerOrder.ToString() },
                    { nameof(PurchaseType), PurchaseType.ToString() },
                    { nameof(Invoice), Invoice.ToString() },
                    { nameof(OrderType), OrderType.ToString() },
                    { nameof(StoreNo), StoreNo.ToString() },
                    { nameof(StoreName), StoreName.ToString() },
                    { nameof(ProductCode), ProductCode.ToString() },
                    { nameof(ProductDescription), ProductDescription.ToString() },
                    { nameof(WWCollectedDateUTC), WWCollectedDateUTC== DateTime.MinValue ? DateTime.UtcNow.ToString("s") : WWCollectedDateUTC.ToString("s") },
                    { nameof(VesselStock_Guid), VesselStock_Guid.ToString() },
                    { "IsDeleted", Deleted ? "1" : "0" }
                };

                // Posts the form to the GTOVesselStockExtra operation at the target endpoint, with
                // the user's credentials and the default save timeout.
                var asyncResponse = await VCSHttpClient.Instance.InvokeVCS(new VCSClientParameters(
                new VCSBaseUri(targetEndpoint.FullUrl, VCSBaseUri.VCSHttpVerbType.POST,
                        VCSBaseUri.VCSRequestType.Form, "GTOVesselStockExtra"),
                    parameters,
                    new VCSClientCredentials(logonData.UserName, logonData.DecryptedPassword),
                    GTO.GetDefaultSaveTimeout(), false));

                // Picks the first XmlData element tagged SaveVesselStockExtraResponse; its first
                // child row holds the server PrimaryKey.
                var response = (
                    from data in asyncResponse.Descendants("XmlData")
                    where data.Attribute("ParameterName").Value == "SaveVesselStockExtraResponse"
                    select data
                         ).FirstOrDefault();

                var dataRow = response?.Elements().FirstOrDefault();
                // If the element, row or attribute is absent, int.MinValue (-2147483648) is
                // returned instead of throwing, so callers must treat that value as no key.
                var primaryKey = dataRow?.Attribute("PrimaryKey")?.Value ?? int.MinValue.ToString();

                return Convert.ToInt32(primaryKey, CultureInfo.InvariantCulture);
            }
            catch (Exception)
            {
                // Rethrows, so network and parsing errors reach the caller with their original
                // stack trace.
                throw;
            }
        }

        public void UpdateValue(string propertyName, object value)
        {
            // Looks the property up by name at runtime. An unknown name throws
            // NullReferenceException, and a value of the wrong type throws ArgumentException
            // before the row is flagged.
            this.GetType().GetProperty(propertyName).SetValue(this, value);
            // The row is flagged as locally modified, with a UTC timestamp, only after the set
            // succeeds.
            this.ModifiedLocally = true;
            this.ModifiedAt = DateTime.UtcNow;
        }

        public object ReturnInstanceData()
        {
            // Returns the instance itself, not a copy.
            return this;
        }

        public async Task<string> IsValid()
        {
            // No rule is checked, so every row passes; the method completes synchronously.
            return string.Empty;
        }


        public string ProjectNumber
        {
            get => projectNumber;
            set => SetProperty(ref projectNumber, value);
        }

        public string ProjectName
        {
            get => projectName;
            set => SetProperty(ref projectName, value);
        }

        public string CustomerOrder
        {
            get => customerOrder;
            set => SetProperty(ref customerOrder, value);
        }

        public string PurchaseType
        {
            get => purchaseType;
            set => SetProperty(ref purchaseType, value);
        }

        public string Invoice
        {
            get => invoice;
            set => SetProperty(ref invoice, value);
        }

        public string OrderType
        {
            get => orderType;
            set => SetProperty(ref orderType, value);
        }

        public DateTime WWCollectedDateUTC
        {
            get => wwCollectedDateUTC;
            set => SetProperty(ref wwCollectedDateUTC, value);
        }

        public int StoreNo
        {
            get => storeNo;
            set => SetProperty(ref storeNo, value);
        }

        public string StoreName
        {
            get => storeName;
            set => SetProperty(ref storeName, value);
        }

        public string ProductCode
        {
            get => productCode;
            set => SetProperty(ref productCode, value);
        }

        public string ProductDescription
        {
            get => productDescription;
            set => SetProperty(ref productDescription, value);
        }

        public Guid VesselStock_Guid
        {
            get => vesselstock_Guid;
            set => SetProperty(ref vesselstock_Guid, value);
        }
    }
}
