namespace Galdevio.Mobile.GTO.Data.Models.StaticTables
{
    using System;
    using System.Xml.Linq;

    /// <summary>
    /// In/out lookup row, compared by ServerID alone.
    /// </summary>
    public class InOut : BaseStaticTable, IEquatable<InOut>
    {
        private string inOutName = string.Empty;

        /// <summary>
        /// Gets or sets the InOutName.
        /// </summary>
        public string InOutName { get => this.inOutName; set => this.SetProperty(ref this.inOutName, value); }

        /// <summary>
        /// value from the XML retreived from WebService.
        /// </summary>
        /// <param name="xml">XML containing data.</param>
        public override void SetDataFromXml(XElement xml)
        {
            base.SetDataFromXml(xml);
            // The name is read from the "InOutText" attribute; if it is missing, the name is an
            // empty string.
            this.InOutName = xml.Attribute("InOutText")?.Value ?? string.Empty;
        }

        /// <summary>
        /// Compares models.
        /// </summary>
        /// <param name="other">Other model.</param>
        /// <returns>True if same.</returns>
        public bool Equals(InOut other)
        {
            // Only ServerID is compared; the name plays no part.
            if (other.ServerID != this.ServerID)
            {
                return false;
            }

            return true;
        }
    }
}
