namespace Galdevio.Mobile.GTO.Data.Models.StaticTables
{
    using System;
    using System.Xml.Linq;

    /// <summary>
    /// Vessel stock location type lookup row, compared by ServerID alone.
    /// </summary>
    public class VesselStockLocationType : BaseStaticTable, IEquatable<VesselStockLocationType>
    {
        private string vesselStockLocationTypeName = string.Empty;

        /// <summary>
        /// Gets or sets the VesselStockLocationTypeName.
        /// </summary>
        public string VesselStockLocationTypeName { get => this.vesselStockLocationTypeName; set => this.SetProperty(ref this.vesselStockLocationTypeName, value); }

        /// <summary>
        /// value from the XML retreived from WebService.
        /// </summary>
        /// <param name="xml">XML containing data.</param>
        public override void SetDataFromXml(XElement xml)
        {
            base.SetDataFromXml(xml);
            // The name comes from the "VesselStockLocationType" attribute; a missing value gives
            // an empty string.
            this.VesselStockLocationTypeName = xml.Attribute("VesselStockLocationType")?.Value ?? string.Empty;
        }

        /// <summary>
        /// Compares models.
        /// </summary>
        /// <param name="other">Other model.</param>
        /// <returns>True if same.</returns>
        public bool Equals(VesselStockLocationType other)
        {
            // Equal whenever ServerIDs match, whatever the names.
            if (other.ServerID != this.ServerID)
            {
                return false;
            }

            return true;
        }
    }
}
