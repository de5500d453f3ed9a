using System;

namespace Galdevio.Mobile.GTO.Models.Stock
{
    /// <summary>
    /// A row of VesselStockCore.ListOfExchangeTransferQuery: one cylinder of a job's exchanges, before it is matched up.
    /// </summary>
    public partial class CylinderExchangeMatchup
    {
        /// <summary>
        /// These query columns share the class with the matched give and collect pair.
        /// </summary>
        public Guid VesselStock_Guid { get; set; }

        public int VesselStockLocationTypeKey { get; set; }

        public int OrderID { get; set; }
    }
}
