namespace Galdevio.Mobile.GTO.Data.Models.StaticTables
{
    using System;
    using System.Xml.Linq;

    /// <summary>
    /// Vessel type lookup row, compared by ServerID alone.
    /// </summary>
    public class VesselType : BaseStaticTable, IEquatable<VesselType>
    {
        private string vesselTypeName = string.Empty;

        /// <summary>
        /// Gets or sets the VesselTypeName.
        /// </summary>
        public string VesselTypeName { get => this.vesselTypeName; set => this.SetProperty(ref this.vesselTypeName, value); }

        /// <summary>
        /// value from the XML retreived from WebService.
        /// </summary>
        /// <param name="xml">XML containing data.</param>
        public override void SetDataFromXml(XElement xml)
        {
            base.SetDataFromXml(xml);
            // The name is read from the "VesselType" attribute; a missing value gives an empty
            // string.
            this.VesselTypeName = xml.Attribute("VesselType")?.Value ?? string.Empty;
        }

        /// <summary>
        /// Compares models.
        /// </summary>
        /// <param name="other">Other model.</param>
        /// <returns>True if same.</returns>
        public bool Equals(VesselType other)
        {
            // Only ServerID is compared.
            if (other.ServerID != this.ServerID)
            {
                return false;
            }

            return true;
        }
    }
}
