using System;
using Galdevio.Mobile.GTO.Data.Models;

namespace Galdevio.Mobile.GTO.Models.Groups
{
    /// <summary>
    /// A gas usage row of a job's equipment (VesselUsageCore.ListOfGasUsageQuery).
    /// </summary>
    public class GasUsageGroup : BaseModel
    {
        public Guid VesselUsage_Guid { get; set; }

        public int LocalID { get; set; }

        public bool ModifiedLocally { get; set; }

        public string ProductName { get; set; }

        public string CylinderNumber { get; set; }

        public int InOutKey { get; set; }

        public double Amount { get; set; }

        public double Purity { get; set; }

        /// <summary>
        /// Gas in (recovered into the cylinder) fills the cylinder; gas out (charged into the equipment) empties it.
        /// </summary>
        public string Battery => InOutKey == 1 ? "\uF240" : "\uF243";

        /// <summary>
        /// Like Battery, only InOutKey 1 counts as gas in; every other key shows the down arrow.
        /// </summary>
        public string Arrow => InOutKey == 1 ? "\uF062" : "\uF063";

        /// <summary>
        /// Green for gas in, red for any other key.
        /// </summary>
        public string ArrowColorHex => InOutKey == 1 ? "#2E7D32" : "#C62828";

        /// <summary>
        /// A purity of zero or below hides the purity text.
        /// </summary>
        public bool PurityVisible => Purity > 0;
    }
}
