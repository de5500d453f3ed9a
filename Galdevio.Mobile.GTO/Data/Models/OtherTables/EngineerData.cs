namespace Galdevio.Mobile.GTO.Data.Models.OtherTables
{
    using System;
    using System.Globalization;
    using System.Xml.Linq;

    /// <summary>
    /// Engineer row filled from server XML; two instances compare equal by ServerID alone.
    /// </summary>
    public class EngineerData : BaseOtherTable, IEquatable<EngineerData>
    {
        private string fullName = string.Empty;

        private string fGas = string.Empty;

        private string customerName = string.Empty;

        private string vCSUrl = string.Empty;

        private int clientCustomerKey;

        private int galdeVioCustomerKey;

        private int galdevioRegionKey;

        /// <summary>
        /// Gets or sets the ClientCustomerKey.
        /// </summary>
        public int ClientCustomerKey { get => this.clientCustomerKey; set => this.SetProperty(ref this.clientCustomerKey, value); }

        /// <summary>
        /// Gets or sets the FullName.
        /// </summary>
        public string FullName { get => this.fullName; set => this.SetProperty(ref this.fullName, value); }

        /// <summary>
        /// Gets or sets the FGas.
        /// </summary>
        public string FGas { get => this.fGas; set => this.SetProperty(ref this.fGas, value); }

        /// <summary>
        /// Gets or sets the GaldeVioCustomerKey.
        /// </summary>
        public int GaldeVioCustomerKey { get => this.galdeVioCustomerKey; set => this.SetProperty(ref this.galdeVioCustomerKey, value); }

        /// <summary>
        /// Gets or sets the CustomerName.
        /// </summary>
        public string CustomerName { get => this.customerName; set => this.SetProperty(ref this.customerName, value); }

        /// <summary>
        /// Gets or sets the VCSUrl.
        /// </summary>
        public string VCSUrl { get => this.vCSUrl; set => this.SetProperty(ref this.vCSUrl, value); }

        /// <summary>
        /// Gets or sets the GaldevioRegionKey.
        /// </summary>
        public int GaldevioRegionKey { get => this.galdevioRegionKey; set => this.SetProperty(ref this.galdevioRegionKey, value); }

        /// <summary>
        /// value from the XML retreived from WebService.
        /// </summary>
        /// <param name="xml">XML containing data.</param>
        public override void SetDataFromXml(XElement xml)
        {
            // The base runs first so that ServerID and Deleted are set before the engineer fields.
            base.SetDataFromXml(xml);
            // A missing number becomes 0 and missing text becomes an empty string, so no property
            // is left null. A present but non-numeric key throws FormatException, which skips
            // every assignment below it and keeps the ones already made.
            this.ClientCustomerKey = Convert.ToInt32(xml.Attribute("ClientCustomerKey")?.Value ?? "0", CultureInfo.InvariantCulture);
            this.FullName = xml.Attribute("FullName")?.Value ?? string.Empty;
            this.FGas = xml.Attribute("FGas")?.Value ?? string.Empty;
            this.GaldeVioCustomerKey = Convert.ToInt32(xml.Attribute("GaldeVioCustomerKey")?.Value ?? "0", CultureInfo.InvariantCulture);
            this.CustomerName = xml.Attribute("CustomerName")?.Value ?? string.Empty;
            this.VCSUrl = xml.Attribute("VCSUrl")?.Value ?? string.Empty;
            this.GaldevioRegionKey = Convert.ToInt32(xml.Attribute("GaldevioRegionKey")?.Value ?? "0", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Compares the user with another models data.
        /// </summary>
        /// <param name="other">Other model data.</param>
        /// <returns>True if equal.</returns>
        public bool Equals(EngineerData other)
        {
            // Equality ignores names, keys and the URL; only ServerID counts. other must not be
            // null, because its ServerID is read directly.
            if (other.ServerID != this.ServerID)
            {
                return false;
            }

            return true;
        }
    }
}
