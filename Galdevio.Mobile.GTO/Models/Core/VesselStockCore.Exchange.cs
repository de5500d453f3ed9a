using System;
using System.Linq;
using Galdevio.Mobile.GTO.Data.Models;

namespace Galdevio.Mobile.GTO.Models.Core
{
    /// <summary>
    /// A cylinder as one side of an exchange on a job: given to the customer (exchanged, or left as a deposit)
    /// or collected from them, with what it held when collected.
    /// </summary>
    public partial class VesselStockCore
    {
        /// <summary>
        /// Location types under which the cylinder counts as given to the customer. Any other
        /// current type counts as collected, and so does having no location at all, because it
        /// reads as 0.
        /// </summary>
        private static readonly int[] GivenLocationKeys = { 14, 17 };

        public string CylinderNumber => VesselStock.CylinderNumber;

        public double Capacity => VesselStock.Capacity;

        public Guid VesselStock_Guid => VesselStock.LocalGuid;

        public string Reference => GetCurrentLocation()?.VesselStockLocation.Reference ?? string.Empty;

        public bool ShowDropped => IsGiven;

        public bool ShowCollected => !IsGiven;

        private bool IsGiven => GivenLocationKeys.Contains(GetCurrentLocation()?.VesselStockLocation.VesselStockLocationTypeKey ?? 0);

        /// <summary>
        /// Takes the earliest usage by LocalID as what the cylinder held when collected. It is null
        /// when the cylinder is given or has no usages, so every Collect value below reads 0.
        /// </summary>
        private VesselUsage CollectUsage => IsGiven ? null : UsagesCore.Select(x => x.VesselUsage).OrderBy(x => x.LocalID).FirstOrDefault();

        public double CollectAmount => CollectUsage?.Amount ?? 0;

        public int CollectInOutKey => CollectUsage?.InOutKey ?? 0;

        public double CollectPurity => CollectUsage?.Purity ?? 0;

        public int CollectProductKey => CollectUsage?.ProductKey ?? 0;

        public int CollectLocalID => CollectUsage?.LocalID ?? 0;

        /// <summary>
        /// Where the cylinder was before it came to this job (system adjustments aside).
        /// </summary>
        public int PreviousVesselStockLocationTypeKey => VesselStockLocationsCore
            .Where(x => x.VesselStockLocation.VesselStockLocationTypeKey != 8)
            .OrderBy(x => x.VesselStockLocation.LocalID)
            .Select(x => x.VesselStockLocation.VesselStockLocationTypeKey)
            .Reverse().Skip(1).FirstOrDefault();
    }
}
