namespace Galdevio.Mobile.GTO.Data.Models.StaticTables
{
    using System;
    using System.Globalization;
    using System.Xml.Linq;
    using Galdevio.Mobile.GTO.Interfaces;

    /// <summary>
    /// Product lookup row, compared by ServerID alone.
    /// </summary>
    public class Product : BaseStaticTable, IEquatable<Product>, IProduct
    {
        private string productName = string.Empty;

        private string productDescription = string.Empty;

        private int gwp;

        private string category = string.Empty;

        /// <summary>
        /// Gets or sets the ProductName.
        /// </summary>
        public string ProductName { get => this.productName; set => this.SetProperty(ref this.productName, value); }

        /// <summary>
        /// Gets or sets the ProductDescription.
        /// </summary>
        public string ProductDescription { get => this.productDescription; set => this.SetProperty(ref this.productDescription, value); }

        /// <summary>
        /// Gets or sets the GWP.
        /// </summary>
        public int GWP { get => this.gwp; set => this.SetProperty(ref this.gwp, value); }

        /// <summary>
        /// Gets or sets the Category.
        /// </summary>
        public string Category { get => this.category; set => this.SetProperty(ref this.category, value); }

        /// <summary>
        /// value from the XML retreived from WebService.
        /// </summary>
        /// <param name="xml">XML containing data.</param>
        public override void SetDataFromXml(XElement xml)
        {
            // ServerID is set by the base before the product fields are read.
            base.SetDataFromXml(xml);
            this.ProductName = xml.Attribute("ProductName")?.Value ?? string.Empty;
            this.ProductDescription = xml.Attribute("ProductDescription")?.Value ?? string.Empty;
            // GWP must be a whole number: "1430" parses, but "1430.5" throws FormatException,
            // because string conversion to Int32 does not round. A missing value gives 0.
            this.GWP = Convert.ToInt32(xml.Attribute("GWP")?.Value ?? "0", CultureInfo.InvariantCulture);
            this.Category = xml.Attribute("Category")?.Value ?? string.Empty;
        }

        /// <summary>
        /// Compares models.
        /// </summary>
        /// <param name="other">Other model.</param>
        /// <returns>True if same.</returns>
        public bool Equals(Product other)
        {
            // Products with the same ServerID are equal even if name, GWP or category differ.
            if (other.ServerID != this.ServerID)
            {
                return false;
            }

            return true;
        }
    }
}
