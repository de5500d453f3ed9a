namespace Galdevio.Mobile.GTO.Data.Models.StaticTables
{
    using System;
    using System.Globalization;
    using System.Xml.Linq;
    using SQLite;

    /// <summary>
    /// Wholesaler lookup row, compared by ServerID alone.
    /// </summary>
    public class Wholesaler : BaseStaticTable, IEquatable<Wholesaler>
    {
        private string wholesalerName = string.Empty;

        private int preferredOrder;

        /// <summary>
        /// Gets or sets the WholesalerName.
        /// </summary>
        public string WholesalerName { get => this.wholesalerName; set => this.SetProperty(ref this.wholesalerName, value); }

        /// <summary>
        /// Gets or sets the PreferredOrder.
        /// </summary>
        public int PreferredOrder { get => this.preferredOrder; set => this.SetProperty(ref this.preferredOrder, value); }

        /// <summary>
        /// Gets the Initial (for Groupings).
        /// </summary>
        [Ignore]
        public string Initial
        {
            get
            {
                // The first character is kept as written, so "acme" and "Acme" group apart. An
                // empty name falls under "#".
                return !string.IsNullOrEmpty(this.WholesalerName) ? this.WholesalerName[0].ToString() : "#";
            }
        }

        /// <summary>
        /// value from the XML retreived from WebService.
        /// </summary>
        /// <param name="xml">XML containing data.</param>
        public override void SetDataFromXml(XElement xml)
        {
            base.SetDataFromXml(xml);
            this.WholesalerName = xml.Attribute("Wholesaler")?.Value ?? string.Empty;
            // Rows without PreferredOrder all get 0; a non-numeric value throws FormatException.
            this.PreferredOrder = Convert.ToInt32(xml.Attribute("PreferredOrder")?.Value ?? "0", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Compares models.
        /// </summary>
        /// <param name="other">Other model.</param>
        /// <returns>True if same.</returns>
        public bool Equals(Wholesaler other)
        {
            // Equal whenever ServerIDs match, regardless of name or PreferredOrder.
            if (other.ServerID != this.ServerID)
            {
                return false;
            }

            return true;
        }
    }
}
