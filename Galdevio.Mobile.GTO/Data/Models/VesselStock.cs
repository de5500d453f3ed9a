/*
 * Represents one stocked vessel (cylinder number, type, product, capacity, supplier, cost and
 * rental details) as a model that can be synchronised with a server. SetDataFromXml fills it from
 * an XML element's attributes and falls back to zeros, empty strings or fixed defaults for missing
 * ones. SendToServer posts a subset of the fields, plus the base record's guid and deleted flag,
 * and returns the server's key. UpdateValue edits a property by name and marks the record as
 * modified, and IsValid applies the single required-field rule.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;

using Galdevio.Mobile.DataAccess.VCS;

using Galdevio.Mobile.Locale;
using Galdevio.Mobile.GTO.Interfaces;

namespace Galdevio.Mobile.GTO.Data.Models
{
    public class VesselStock : BaseTableModel, ISyncTable
    {
        #region Properties

        public string CylinderNumber
        {
            get { return this.cylinderNumber; }
            set { SetProperty(ref this.cylinderNumber, value); }
        }

        public int VesselTypeKey
        {
            get { return this.vesselTypeKey; }
            set { SetProperty(ref this.vesselTypeKey, value); }
        }

        public int ProductKey
        {
            get { return this.productKey; }
            set { SetProperty(ref this.productKey, value); }
        }

        public double Capacity
        {
            get { return this.capacity; }
            set { SetProperty(ref this.capacity, value); }
        }

        public int SupplierKey
        {
            get { return this.supplierKey; }
            set { SetProperty(ref this.supplierKey, value); }
        }

        public int WholesalerKey
        {
            get { return this.wholesalerKey; }
            set { SetProperty(ref this.wholesalerKey, value); }
        }

        public string Notes
        {
            get { return this.notes; }
            set { SetProperty(ref this.notes, value); }
        }

        /// <summary>
        /// Unlike the other properties, this is an auto-property that does not go through
        /// SetProperty; it is read from and written to the server as 0/1.
        /// </summary>
        public bool IsDisposable { get; set; }

        public double Cost
        {
            get { return this.cost; }
            set { SetProperty(ref this.cost, value); }
        }

        public DateTime CollectedDateUTC
        {
            get { return this.collectedDateUTC; }
            set { SetProperty(ref this.collectedDateUTC, value); }
        }

        public int FreePeriodKey
        {
            get { return this.freePeriodKey; }
            set { SetProperty(ref this.freePeriodKey, value); }
        }

        public int FreeDuration
        {
            get { return this.freeDuration; }
            set { SetProperty(ref this.freeDuration, value); }
        }

        public double RentalValue
        {
            get { return this.rentalValue; }
            set { SetProperty(ref this.rentalValue, value); }
        }

        public int RentalPeriodKey
        {
            get { return this.rentalPeriodKey; }
            set { SetProperty(ref this.rentalPeriodKey, value); }
        }

        public string RentalDetail
        {
            get { return this.rentaldetail; }
            set { SetProperty(ref this.rentaldetail, value); }
        }

        public string ChargeColour
        {
            get { return this.chargecolour; }
            set { SetProperty(ref this.chargecolour, value); }
        }
        #endregion

        #region Constructors
        public VesselStock() : base() { }
        #endregion

        #region Methods
        /// <summary>
        /// Calls the base first so the shared record fields are loaded before the vessel fields.
        /// Any attribute that is present but not a valid number throws FormatException or
        /// OverflowException partway through, and properties assigned before that point keep their
        /// new values.
        /// </summary>
        public override void SetDataFromXml(XElement xml)
        {
            base.SetDataFromXml(xml);

            //required
            this.CylinderNumber = xml.Attribute("CylinderNumber")?.Value ?? string.Empty;

            //min values
            this.VesselTypeKey = Convert.ToInt32(xml.Attribute("VesselTypeKey")?.Value ?? "0", CultureInfo.InvariantCulture);
            // Missing numeric attributes become zero; numbers are parsed with the invariant
            // culture, so "12.5" reads as 12.5 on every device.
            this.ProductKey = Convert.ToInt32(xml.Attribute("ProductKey")?.Value ?? "0", CultureInfo.InvariantCulture);
            this.Capacity = Convert.ToDouble(xml.Attribute("Capacity")?.Value ?? "0.0", CultureInfo.InvariantCulture);
            this.SupplierKey = Convert.ToInt32(xml.Attribute("SupplierKey")?.Value ?? "0", CultureInfo.InvariantCulture);
            this.WholesalerKey = Convert.ToInt32(xml.Attribute("WholesalerKey")?.Value ?? "0", CultureInfo.InvariantCulture);
            this.Notes = xml.Attribute("Notes")?.Value ?? string.Empty;

            // The value is parsed as a 16-bit integer and then converted, so "0" gives false and
            // any other number, such as "1" or "2", gives true; text such as "true" throws
            // FormatException.
            this.IsDisposable = Convert.ToBoolean(Convert.ToInt16(xml.Attribute("IsDisposable")?.Value ?? "0", CultureInfo.InvariantCulture));
            this.Cost = Convert.ToDouble(xml.Attribute("Cost")?.Value ?? "0.0", CultureInfo.InvariantCulture);
            // This conversion uses the device's current culture for both the attribute and the
            // fallback, which is the current UTC time written out and parsed back in that culture.
            this.CollectedDateUTC = Convert.ToDateTime(xml.Attribute("CollectedDate")?.Value ?? DateTime.UtcNow.ToString());
            this.FreePeriodKey = Convert.ToInt32(xml.Attribute("FreePeriodKey")?.Value ?? "0", CultureInfo.InvariantCulture);
            this.FreeDuration = Convert.ToInt32(xml.Attribute("FreeDuration")?.Value ?? "0", CultureInfo.InvariantCulture);
            this.RentalValue = Convert.ToDouble(xml.Attribute("RentalValue")?.Value ?? "0.0", CultureInfo.InvariantCulture);
            this.RentalPeriodKey = Convert.ToInt32(xml.Attribute("RentalPeriodKey")?.Value ?? "0", CultureInfo.InvariantCulture);
            // A missing rental detail or colour takes the same default as its backing field.
            this.RentalDetail = xml.Attribute("RentalDetail")?.Value ?? AppResources.Rental_NoData;
            this.ChargeColour = xml.Attribute("ChargeColour")?.Value ?? "#A8A8A8";
        }

        /// <summary>
        /// Only the fields down to CollectedDateUTC are sent; FreePeriodKey, FreeDuration and the
        /// rental properties are never included. The key comes from the PrimaryKey attribute of the
        /// first child of the SaveVesselStockResponse XmlData element, or is int.MinValue if any of
        /// these is missing.
        /// </summary>
        public async Task<int> SendToServer(ILogonData logonData, TargetEndpoint targetEndpoint)
        {
            int ReturnKey = 0;
            try
            {
                //optional values
                Dictionary<string, string> Parameters = new Dictionary<string, string>();
                // CylinderNumber and Notes must be non-null because ToString is called on them;
                // the field defaults and SetDataFromXml keep them non-null unless a caller assigns
                // null.
                Parameters.Add("CylinderNumber", this.CylinderNumber.ToString());
                Parameters.Add("VesselTypeKey", this.VesselTypeKey.ToString());
                Parameters.Add("ProductKey", this.ProductKey.ToString());
                // Doubles are formatted with the invariant culture, so a capacity of 12.5 is sent
                // as "12.5" even where the device culture uses a decimal comma.
                Parameters.Add("Capacity", this.Capacity.ToString(CultureInfo.InvariantCulture));
                Parameters.Add("SupplierKey", this.SupplierKey.ToString());
                Parameters.Add("WholesalerKey", this.WholesalerKey.ToString());
                Parameters.Add("Notes", this.Notes.ToString());
                Parameters.Add("IsDisposable", this.IsDisposable ? "1" : "0");
                Parameters.Add("Cost", this.Cost.ToString(CultureInfo.InvariantCulture));
                Parameters.Add("CollectedDateUTC", this.CollectedDateUTC == DateTime.MinValue ? DateTime.UtcNow.ToString("s") : this.CollectedDateUTC.ToString("s"));
                // The local guid and deleted flag come from the base model; deletion is sent as 1
                // or 0 in the same POST request.
                Parameters.Add("VesselStock_Guid", this.LocalGuid.ToString());
                Parameters.Add("IsDeleted", this.Deleted ? "1" : "0");

                VCSClientParameters TestWS = new VCSClientParameters(
                    new VCSBaseUri(targetEndpoint.FullUrl, VCSBaseUri.VCSHttpVerbType.POST, VCSBaseUri.VCSRequestType.ApiRequest, "GTOVesselStock"),
                    Parameters,
                    new VCSClientCredentials(logonData.UserName, logonData.DecryptedPassword),
                    GTO.GetDefaultSaveTimeout());

                XDocument saveVesselStockResponse = await VCSHttpClient.Instance.InvokeVCS(TestWS);

                XElement xmlData = (from p in saveVesselStockResponse.Descendants("XmlData")
                                    where p.Attribute("ParameterName").Value == "SaveVesselStockResponse"
                                  select p).FirstOrDefault();

                ReturnKey = Convert.ToInt32(xmlData?.Elements().FirstOrDefault()?.Attribute("PrimaryKey")?.Value ?? int.MinValue.ToString(), CultureInfo.InvariantCulture);

            }
            catch (Exception saveVesselStockException)
            {

                throw saveVesselStockException;
            }
            return ReturnKey;
        }       

        /// <summary>
        /// Works like ReturnOrderForm.UpdateValue: the named property must exist and accept the
        /// value's type, otherwise an exception is thrown before ModifiedLocally and ModifiedAt
        /// change.
        /// </summary>
        public void UpdateValue(string propertyName, object value)
        {
            this.GetType()
                .GetProperty(propertyName)
                .SetValue(this, value);

            this.ModifiedLocally = true;
            this.ModifiedAt = DateTime.UtcNow;
        }

        public object ReturnInstanceData()
        {
            return this as VesselStock;
        }

        /// <summary>
        /// Returns an empty string when valid and a localized message otherwise; the only rule is
        /// that CylinderNumber must contain non-whitespace text, so a value of "   " fails.
        /// </summary>
        public async Task<string> IsValid()
        {
            string Result = string.Empty;

            //1st check null required values
            if (string.IsNullOrWhiteSpace(this.CylinderNumber)) Result = AppResources.Models_GasUsage_GasUsageCylinderNumberRequired;
            return Result;
        }

        #endregion

        #region private variables
        /// <summary>
        /// These defaults match the fallbacks in SetDataFromXml, so a new instance and one loaded
        /// from an element with no attributes hold the same values, apart from the time taken for
        /// CollectedDateUTC.
        /// </summary>
        string cylinderNumber = string.Empty;
        int vesselTypeKey = 0;
        int productKey = 0;
        double capacity = 0.0;
        int supplierKey = 0;
        int wholesalerKey = 0;
        string notes = string.Empty;
        double cost = 0.0;
        DateTime collectedDateUTC = DateTime.UtcNow;
        int freePeriodKey = 0;
        int freeDuration = 0;
        double rentalValue = 0.0;
        int rentalPeriodKey = 0;
        string rentaldetail = AppResources.Rental_NoData;
        string chargecolour = "#A8A8A8";

        #endregion
    }
}
