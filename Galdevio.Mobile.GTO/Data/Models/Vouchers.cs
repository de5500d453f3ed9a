namespace Galdevio.Mobile.GTO.Data.Models
{
    using System;
    using System.Globalization;
    using System.Threading.Tasks;
    using System.Xml.Linq;
    using Galdevio.Mobile.GTO.Interfaces;
    using Galdevio.Mobile.Locale;

    /// <summary>
    /// Voucher row received from the server. It is never sent back, because SendToServer always
    /// returns 0 without any call.
    /// </summary>
    public class Voucher : BaseTableModel, ISyncTable
    {
        private string voucherCode = string.Empty;

        private string schemeName = string.Empty;

        private string voucherName = string.Empty;

        private string voucherDescription = string.Empty;

        private string rate = string.Empty;

        /// <summary>
        /// Volumes are parsed with the invariant culture, so "12.5" reads as 12.5 whatever the
        /// device locale is.
        /// </summary>
        private double originalVolume;

        private double usedVolume;

        private int galdevioVerified;

        /// <summary>
        /// DateTime.MinValue marks a voucher with no expiry yet; both display properties show it as
        /// waiting for payment.
        /// </summary>
        private DateTime expiryDateUTC;

        /// <summary>
        /// Initializes a new instance of the <see cref="Voucher"/> class.
        /// </summary>
        public Voucher()
            : base()
        {
        }

        /// <summary>
        /// Gets or sets the VoucherCode. 
        /// </summary>
        public string VoucherCode { get => this.voucherCode; set => this.SetProperty(ref this.voucherCode, value); }

        /// <summary>
        /// Gets or sets the SchemeName.
        /// </summary>
        public string SchemeName { get => this.schemeName; set => this.SetProperty(ref this.schemeName, value); }

        /// <summary>
        /// Gets or sets the VoucherName.
        /// </summary>
        public string VoucherName { get => this.voucherName; set => this.SetProperty(ref this.voucherName, value); }

        /// <summary>
        /// Gets or sets the VoucherDescription.
        /// </summary>
        public string VoucherDescription { get => this.voucherDescription; set => this.SetProperty(ref this.voucherDescription, value); }

        /// <summary>
        /// Gets or sets the Rate.
        /// </summary>
        public string Rate { get => this.rate; set => this.SetProperty(ref this.rate, value); }

        /// <summary>
        /// Gets or sets the OriginalVolume.
        /// </summary>
        public double OriginalVolume { get => this.originalVolume; set => this.SetProperty(ref this.originalVolume, value); }

        /// <summary>
        /// Gets or sets the UsedVolume.
        /// </summary>
        public double UsedVolume { get => this.usedVolume; set => this.SetProperty(ref this.usedVolume, value); }

        /// <summary>
        /// Gets or sets the GaldeVioVerified status.
        /// </summary>
        public int GaldeVioVerified { get => this.galdevioVerified; set => this.SetProperty(ref this.galdevioVerified, value); }

        /// <summary>
        /// Gets or sets the ExpiryDateUTC (Stored in UTC format in database).
        /// </summary>
        public DateTime ExpiryDateUTC { get => this.expiryDateUTC; set => this.SetProperty(ref this.expiryDateUTC, value); }

        /// <summary>
        /// Gets the ExpiryGrouping.
        /// </summary>
        public string ExpiryGrouping
        {
            get
            {
                switch (this.ExpiryDateUTC)
                {
                    // This case must stay ahead of the expiry test, because MinValue is earlier
                    // than any current time and would otherwise show as expired.
                    case DateTime dateVal when dateVal == DateTime.MinValue:
                        return AppResources.Voucher_WaitingPayment;
                    // The stored value is compared directly with UtcNow, so this relies on it
                    // holding UTC. An expiry exactly equal to now still counts as valid.
                    case DateTime dateVal when dateVal < DateTime.UtcNow:
                        return AppResources.App_Expired;
                    default:
                        return AppResources.App_Valid;
                }
            }
        }

        /// <summary>
        /// Gets the ExpiryDateString (Formatted using the local device clock to allow for timezone).
        /// </summary>
        public string ExpiryDateString
        {
            get
            {
                switch (this.ExpiryDateUTC)
                {
                    case DateTime dateVal when dateVal == DateTime.MinValue:
                        return AppResources.Voucher_WaitingPayment;
                    default:
                        // The date is converted to device time before formatting, so an expiry at
                        // 23:30 UTC shows as the next day on a device one hour ahead of UTC.
                        return this.ExpiryDateUTC.ToLocalTime().ToString("dd-MMM-yyyy");
                }
            }
        }

        /// <summary>
        /// Updates the value.
        /// </summary>
        /// <param name="propertyName">The property name.</param>
        /// <param name="value">The value.</param>
        public void UpdateValue(string propertyName, object value)
        {
            // The property is looked up by name on the runtime type. An unknown name leaves
            // GetProperty returning null, so the call throws NullReferenceException; a value of
            // the wrong type throws ArgumentException. The row is flagged as locally modified,
            // with a UTC time, only after the set succeeds.
            base.GetType().GetProperty(propertyName).SetValue(this, value);
            this.ModifiedLocally = true;
            this.ModifiedAt = DateTime.UtcNow;
        }

        /// <summary>
        /// Sets the data from XML.
        /// </summary>
        /// <param name="xml">XElement value.</param>
        public override void SetDataFromXml(XElement xml)
        {
            // The base fills its own fields before the voucher fields are read.
            base.SetDataFromXml(xml);
            // The code is read from the "Voucher" attribute, and OriginalVolume comes from
            // "VoucherVolume".
            this.VoucherCode = xml.Attribute("Voucher")?.Value ?? string.Empty;
            this.SchemeName = xml.Attribute("SchemeName")?.Value ?? string.Empty;
            this.VoucherName = xml.Attribute("VoucherName")?.Value ?? string.Empty;
            this.VoucherDescription = xml.Attribute("VoucherDescription")?.Value ?? string.Empty;
            this.Rate = xml.Attribute("Rate")?.Value ?? string.Empty;
            this.OriginalVolume = Convert.ToDouble(xml.Attribute("VoucherVolume")?.Value ?? "0.0", CultureInfo.InvariantCulture);
            this.UsedVolume = Convert.ToDouble(xml.Attribute("UsedVolume")?.Value ?? "0.0", CultureInfo.InvariantCulture);
            this.GaldeVioVerified = Convert.ToInt32(xml.Attribute("GaldeVioVerified")?.Value ?? "0", CultureInfo.InvariantCulture);
            // A missing ExpiryDate falls back to MinValue's sortable text, which parses back to
            // MinValue, so the voucher shows as waiting for payment.
            this.ExpiryDateUTC = Convert.ToDateTime(xml.Attribute("ExpiryDate")?.Value ?? DateTime.MinValue.ToString("s"));
        }

        /// <summary>
        /// Vouchers are not sent to the server, so no rows are modified.
        /// </summary>
        /// <param name="logonData">Current users login data.</param>
        /// <param name="targetEndpoint">Current set HTTPS endpoint from applicaiton settings.</param>
        /// <returns>Number of rows modified (always zero).</returns>
        public async Task<int> SendToServer(ILogonData logonData, TargetEndpoint targetEndpoint)
        {
            return 0;
        }

        /// <summary>
        /// Returns instance of data.
        /// </summary>
        /// <returns>Instance of data.</returns>
        public object ReturnInstanceData()
        {
            // Returns this same object, not a copy.
            return this;
        }

        /// <summary>
        /// Actions to be taken prior to switching from local table to server API DTO.
        /// </summary>
        /// <returns>Error message.</returns>
        public async Task<string> IsValid()
        {
            // No field is checked; the result is always an empty string.
            string errorMessage = string.Empty;
            return errorMessage;
        }
    }
}
