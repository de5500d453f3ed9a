namespace Galdevio.Mobile.GTO.Data.Models.StaticTables
{
    using System;
    using System.Globalization;
    using System.Xml.Linq;

    /// <summary>
    /// Job type lookup row, compared by ServerID alone.
    /// </summary>
    public class JobType : BaseStaticTable, IEquatable<JobType>
    {
        private string jobTypeName = string.Empty;

        private int allowWasteConsignment;

        /// <summary>
        /// Gets or sets the JobTypeName.
        /// </summary>
        public string JobTypeName { get => this.jobTypeName; set => this.SetProperty(ref this.jobTypeName, value); }

        /// <summary>
        /// Gets or sets the AllowWasteConsignment.
        /// </summary>
        public int AllowWasteConsignment { get => this.allowWasteConsignment; set => this.SetProperty(ref this.allowWasteConsignment, value); }

        /// <summary>
        /// value from the XML retreived from WebService.
        /// </summary>
        /// <param name="xml">XML containing data.</param>
        public override void SetDataFromXml(XElement xml)
        {
            base.SetDataFromXml(xml);
            this.JobTypeName = xml.Attribute("JobTypeName")?.Value ?? string.Empty;
            // AllowWasteConsignment is kept as the integer sent rather than reduced to a bool, so
            // values other than 0 and 1 are preserved. A missing value gives 0.
            this.AllowWasteConsignment = Convert.ToInt32(xml.Attribute("AllowWasteConsignment")?.Value ?? "0", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Compares models.
        /// </summary>
        /// <param name="other">Other model.</param>
        /// <returns>True if same.</returns>
        public bool Equals(JobType other)
        {
            // Only ServerID is compared; JobTypeName and AllowWasteConsignment are ignored.
            if (other.ServerID != this.ServerID)
            {
                return false;
            }

            return true;
        }
    }
}
