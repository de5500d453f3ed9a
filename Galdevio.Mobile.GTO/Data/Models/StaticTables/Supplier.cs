namespace Galdevio.Mobile.GTO.Data.Models.StaticTables
{
    using System;
    using System.Xml.Linq;
    using SQLite;

    /// <summary>
    /// Supplier lookup row, compared by ServerID alone.
    /// </summary>
    public class Supplier : BaseStaticTable, IEquatable<Supplier>
    {
        private string supplierName = string.Empty;

        /// <summary>
        /// Gets or sets the SupplierName.
        /// </summary>
        public string SupplierName { get => this.supplierName; set => this.SetProperty(ref this.supplierName, value); }

        /// <summary>
        /// Gets the Initial (for Groupings).
        /// </summary>
        [Ignore]
        public string Initial
        {
            get
            {
                // The first character is kept as written, so case matters for grouping. An empty
                // name falls under "#".
                return !string.IsNullOrEmpty(this.SupplierName) ? this.SupplierName[0].ToString() : "#";
            }
        }

        /// <summary>
        /// value from the XML retreived from WebService.
        /// </summary>
        /// <param name="xml">XML containing data.</param>
        public override void SetDataFromXml(XElement xml)
        {
            base.SetDataFromXml(xml);
            // The name is read from the "Supplier" attribute.
            this.SupplierName = xml.Attribute("Supplier")?.Value ?? string.Empty;
        }

        /// <summary>
        /// Compares models.
        /// </summary>
        /// <param name="other">Other model.</param>
        /// <returns>True if same.</returns>
        public bool Equals(Supplier other)
        {
            // Only ServerID decides equality; SupplierName is ignored.
            if (other.ServerID != this.ServerID)
            {
                return false;
            }

            return true;
        }
    }
}
