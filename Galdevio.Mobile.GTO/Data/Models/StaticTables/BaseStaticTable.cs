namespace Galdevio.Mobile.GTO.Data.Models.StaticTables
{
    using System;
    using System.Xml.Linq;
    using Galdevio.Mobile.GTO.Interfaces;
    using SQLite;

    /// <summary>
    /// Base for lookup tables keyed by the server ID. IsFavourite is not a column, so it lives only
    /// in memory and is lost when a row is read back from the database.
    /// </summary>
    public class BaseStaticTable : BaseModel, IBaseStaticTable
    {
        private bool _isFavourite;

        /// <summary>
        /// Gets or sets the ServerID.
        /// </summary>
        [PrimaryKey]
        public int ServerID { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether gets or sets the IsFavourite flag.
        /// </summary>
        [Ignore]
        public bool IsFavourite { get => this._isFavourite; set => this.SetProperty(ref this._isFavourite, value); }

        /// <summary>
        /// value from the XML retreived from WebService.
        /// </summary>
        /// <param name="xml">XML containing data.</param>
        public virtual void SetDataFromXml(XElement xml)
        {
            // A missing ServerID becomes 0; a present but non-numeric value throws
            // FormatException.
            this.ServerID = Convert.ToInt32(xml.Attribute("ServerID")?.Value ?? "0");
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
