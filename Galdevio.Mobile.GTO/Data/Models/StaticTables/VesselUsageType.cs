namespace Galdevio.Mobile.GTO.Data.Models.StaticTables
{
    using System;
    using System.Xml.Linq;

    /// <summary>
    /// Vessel usage type lookup row, compared by ServerID alone.
    /// </summary>
    public class VesselUsageType : BaseStaticTable, IEquatable<VesselUsageType>
    {
        private string vesselUsageTypeName = string.Empty;

        private string vesselUsageTypeDescription = string.Empty;

        /// <summary>
        /// Gets or sets the VesselUsageTypeName.
        /// </summary>
        public string VesselUsageTypeName { get => this.vesselUsageTypeName; set => this.SetProperty(ref this.vesselUsageTypeName, value); }

        /// <summary>
        /// Gets or sets the VesselUsageTypeDescription.
        /// </summary>
        public string VesselUsageTypeDescription { get => this.vesselUsageTypeDescription; set => this.SetProperty(ref this.vesselUsageTypeDescription, value); }

        /// <summary>
        /// value from the XML retreived from WebService.
        /// </summary>
        /// <param name="xml">XML containing data.</param>
        public override void SetDataFromXml(XElement xml)
        {
            base.SetDataFromXml(xml);
            // The name comes from the "VesselUsageTypeText" attribute, while the description uses
            // its own name as the attribute. Either one becomes an empty string when missing.
            this.VesselUsageTypeName = xml.Attribute("VesselUsageTypeText")?.Value ?? string.Empty;
            this.VesselUsageTypeDescription = xml.Attribute("VesselUsageTypeDescription")?.Value ?? string.Empty;
        }

        /// <summary>
        /// Compares models.
        /// </summary>
        /// <param name="other">Other model.</param>
        /// <returns>True if same.</returns>
        public bool Equals(VesselUsageType other)
        {
            // Name and description play no part in equality; only ServerID does.
            if (other.ServerID != this.ServerID)
            {
                return false;
            }

            return true;
        }
    }
}
