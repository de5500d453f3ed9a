using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using CommonServiceLocator;
using Galdevio.Mobile.GTO.Interfaces;
using Galdevio.Mobile.GTO.Models.Core;
using Galdevio.Mobile.Locale;

namespace Galdevio.Mobile.GTO.Models.Stock
{
    /// <summary>
    /// What a cylinder holds, from the gas moved in and out of it: the net amount and lowest purity of each product.
    /// </summary>
    public static class VesselContentsHelper
    {
        public class VesselContent
        {
            public int ProductKey { get; set; }

            public string ProductName { get; set; }

            public double Amount { get; set; }

            public double Purity { get; set; }
        }

        /// <summary>
        /// Contents are the same product.
        /// </summary>
        public class VesselContentComparer : IEqualityComparer<VesselContent>
        {
            /// <summary>
            /// Two nulls count as equal and a null never equals a content. GetHashCode throws on
            /// null.
            /// </summary>
            public bool Equals(VesselContent x, VesselContent y) => x?.ProductKey == y?.ProductKey;

            public int GetHashCode(VesselContent obj) => obj.ProductKey.GetHashCode();
        }

        /// <summary>
        /// The contents of a cylinder, leaving out one usage (the one being edited); products that net to nothing are
        /// left out, and so are negative ones unless asked for.
        /// </summary>
        public static List<VesselContent> CylinderContents(Guid vesselStock_Guid, Guid excludedVesselUsage_Guid, IGTO gTO = null, bool includeNegative = false)
        {
            // Falls back to the service locator when no instance is passed.
            gTO = gTO ?? ServiceLocator.Current.GetInstance<IGTO>();
            // Gas in adds and every other key subtracts, rounded to four places per product.
            // Deleted rows and the excluded usage are skipped, and a product missing from Product
            // gets an empty name. Purity is the lowest over all rows, in or out.
            var contents = gTO.Database.GetList<VesselContent>(
                " SELECT VU.ProductKey, IFNULL(P.ProductName, '') AS ProductName, " +
                " ROUND(SUM(CASE WHEN VU.InOutKey = 1 THEN VU.Amount ELSE VU.Amount * -1 END), 4) AS Amount, " +
                " IFNULL(MIN(VU.Purity), 0) AS Purity " +
                " FROM VesselUsage VU LEFT JOIN Product P ON P.ServerID = VU.ProductKey " +
                " WHERE VU.Deleted = False AND VU.VesselStock_Guid = ? AND VU.LocalGuid <> ? " +
                " GROUP BY VU.ProductKey ORDER BY VU.ProductKey ",
                new List<object> { vesselStock_Guid, excludedVesselUsage_Guid });
            // Amounts round to two places before the test, so 0.004 counts as empty and is
            // dropped. A value of -0.5 is kept only with includeNegative.
            return contents.Where(x => includeNegative ? Math.Round(x.Amount, 2) != 0 : Math.Round(x.Amount, 2) > 0).ToList();
        }

        /// <summary>
        /// Adding the product would mix it with another product already in the cylinder.
        /// </summary>
        public static bool IsMixedGas(Guid vesselUsage_Guid, Guid vesselStock_Guid, int productKey)
        {
            // A cylinder holding nothing, or only the same product, is never mixed.
            return CylinderContents(vesselStock_Guid, vesselUsage_Guid).Any(x => x.ProductKey != productKey);
        }

        public static string MixList(Guid vesselUsage_Guid, Guid vesselStock_Guid, int productKey)
        {
            var others = CylinderContents(vesselStock_Guid, vesselUsage_Guid).Where(x => x.ProductKey != productKey).Select(x => x.ProductName);
            return $"{AppResources.Gas_ContaminationWarning} {AppResources.Gas_Contains}: {string.Join(", ", others)}";
        }

        public static string MixListInline(Guid vesselStock_Guid)
        {
            return string.Join(",", CylinderContents(vesselStock_Guid, Guid.Empty).Select(x => x.ProductName));
        }

        public static string MixListInline(List<VesselUsageCore> usages)
        {
            // Works on usages in memory and sums ActualAmount instead of querying. The name comes
            // from the first usage with a product loaded, else empty.
            return string.Join(",", usages.Where(x => !x.VesselUsage.Deleted)
                .GroupBy(x => x.VesselUsage.ProductKey)
                .Where(g => Math.Round(g.Sum(x => x.VesselUsage.ActualAmount), 2) > 0)
                .Select(g => g.FirstOrDefault(x => x.Product != null)?.Product.ProductName ?? string.Empty));
        }

        public static string MinPurityInline(Guid vesselStock_Guid)
        {
            var contents = CylinderContents(vesselStock_Guid, Guid.Empty);
            // Gives the lowest purity of what remains, or 0 for an empty cylinder. Invariant
            // culture keeps a dot as the decimal sign, e.g. "99.5".
            return (contents.Count == 0 ? 0 : Math.Round(contents.Min(x => x.Purity), 2)).ToString(CultureInfo.InvariantCulture);
        }
    }
}
