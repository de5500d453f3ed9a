/*
 * Holds one cylinder row that is ready for pickup, with the cylinder's current stock values beside
 * those of its last snapshot, and formats them for display. ContainsProduct stores the raw
 * comma-separated product list and returns it behind a localized label. DetailByProduct and
 * DetailByProductSnapshot show a weight against the capacity, rounded to two places.
 */
using System;
using Galdevio.Mobile.GTO.Data.Models;
using Galdevio.Mobile.Locale;

namespace Galdevio.Mobile.GTO.Models.Groups
{
    /// <summary>
    /// A ready-for-pickup snapshot row (VesselStockCore.ListOf_Snapshot_..._Query).
    /// </summary>
    public class SnapshotGroup : BaseModel
    {
        /// <summary>
        /// Raw value behind ContainsProduct. It starts empty and the setter turns null into empty,
        /// so the getter's Replace always has a string.
        /// </summary>
        private string containsProduct = string.Empty;

        public string CylinderNumber { get; set; }

        public string ContainsProduct
        {
            // Reading is not the inverse of writing: setting "A,B" reads back as the label, ": ",
            // then "A, B".
            get => $"{AppResources.Gas_Contains}: {containsProduct.Replace(",", ", ")}";
            set => SetProperty(ref containsProduct, value ?? string.Empty);
        }

        public string Product { get; set; }

        public double Capacity { get; set; }

        public double MinPurity { get; set; }

        public double CurrentWeight { get; set; }

        public DateTime VesselSnapshotDate { get; set; }

        public string VesselSnapshotProduct { get; set; }

        public double VesselSnapshotWeight { get; set; }

        public double VesselSnapshotPurity { get; set; }

        public Guid VesselSnapShotGuid { get; set; }

        public int CurrentVesselStockLocationTypeKey { get; set; }

        public DateTime VesselStockLocationCreatedDate { get; set; }

        public string LocRef { get; set; }

        /// <summary>
        /// True for any non-empty LocRef, including one made only of spaces.
        /// </summary>
        public bool LocRefAvailable => !string.IsNullOrEmpty(LocRef);

        public string UserCompleted { get; set; }

        public bool ModifiedLocally { get; set; }

        public Guid VesselStock_Guid { get; set; }

        public Guid LatestVesselStockLocation_Guid { get; set; }

        /// <summary>
        /// Product "R32", weight 3.456 and capacity 10 give "R32 (3.46/10)". With a null Product,
        /// Trim drops the leading space, leaving "(3.46/10)".
        /// </summary>
        public string DetailByProduct => $"{Product} ({Math.Round(CurrentWeight, 2)}/{Math.Round(Capacity, 2)})".Trim();

        /// <summary>
        /// Same shape from the snapshot's product and weight, still set against the current
        /// Capacity.
        /// </summary>
        public string DetailByProductSnapshot => $"{VesselSnapshotProduct} ({Math.Round(VesselSnapshotWeight, 2)}/{Math.Round(Capacity, 2)})".Trim();
    }
}
