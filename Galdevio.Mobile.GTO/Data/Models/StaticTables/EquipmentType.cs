namespace Galdevio.Mobile.GTO.Data.Models.StaticTables
{
    using System;
    using System.Xml.Linq;
    using Galdevio.Mobile.GTO.Interfaces;
    using SQLite;

    /// <summary>
    /// Equipment type lookup row, compared by ServerID alone.
    /// </summary>
    public class EquipmentType : BaseStaticTable, IEquatable<EquipmentType>, IEquipmentType
    {
        private string equipmentTypeName = string.Empty;

        /// <summary>
        /// Gets or sets the EquipmentTypeName.
        /// </summary>
        public string EquipmentTypeName { get => this.equipmentTypeName; set => this.SetProperty(ref this.equipmentTypeName, value); }
        
        /// <summary>
        /// Gets the Initial (for Groupings).
        /// </summary>
        [Ignore]
        public string Initial
        {
            get
            {
                // The first character is used as written, with no case change, so "Pump" groups
                // under "P" and "pump" under "p". An empty name groups under "#".
                return !string.IsNullOrEmpty(this.EquipmentTypeName) ? this.EquipmentTypeName[0].ToString() : "#";
            }
        }

        /// <summary>
        /// value from the XML retreived from WebService.
        /// </summary>
        /// <param name="xml">XML containing data.</param>
        public override void SetDataFromXml(XElement xml)
        {
            base.SetDataFromXml(xml);
            // The name comes from the "EquipmentType" attribute, not "EquipmentTypeName".
            this.EquipmentTypeName = xml.Attribute("EquipmentType")?.Value ?? string.Empty;
        }

        /// <summary>
        /// Compares models.
        /// </summary>
        /// <param name="other">Other model.</param>
        /// <returns>True if same.</returns>
        public bool Equals(EquipmentType other)
        {
            // Rows with the same ServerID are equal even when their names differ.
            if (other.ServerID != this.ServerID)
            {
                return false;
            }

            return true;
        }
    }
}
