namespace Galdevio.Mobile.GTO.Data.Models.OtherTables
{
    using System;
    using System.Globalization;
    using System.Xml.Linq;
    using SQLite;

    /// <summary>
    /// Base for rows owned by the server. ServerID is the primary key and is not auto-incremented,
    /// so it always comes from the server XML.
    /// </summary>
    public class BaseOtherTable : BaseModel
    {
        private bool _deleted;

        public BaseOtherTable()
        {
        }

        /// <summary>
        /// Gets or sets the ServerID.
        /// </summary>
        [PrimaryKey]
        public int ServerID { get; set; }

        /// <summary>
        /// Gets or sets the Deleted.
        /// </summary>
        public bool Deleted { get => this._deleted; set => this.SetProperty(ref this._deleted, value); }

        /// <summary>
        /// value from the XML retreived from WebService.
        /// </summary>
        /// <param name="xml">XML containing data.</param>
        public virtual void SetDataFromXml(XElement xml)
        {
            // A missing ServerID becomes 0; a present but non-numeric value throws
            // FormatException.
            this.ServerID = Convert.ToInt32(xml.Attribute("ServerID")?.Value ?? "0");
            // Deleted arrives as a number. A missing value or "0" gives false, and any other Int16
            // value such as "1" or "-1" gives true. A value outside Int16, such as "40000", throws
            // OverflowException.
            this.Deleted = Convert.ToBoolean(Convert.ToInt16(xml.Attribute("Deleted")?.Value ?? "0", CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Is matching server ID.
        /// </summary>
        /// <param name="serverID">ServerID.</param>
        /// <returns>True if a match.</returns>
        public bool IsMatch(int serverID)
        {
            return this.ServerID.Equals(serverID);
        }
    }
}
