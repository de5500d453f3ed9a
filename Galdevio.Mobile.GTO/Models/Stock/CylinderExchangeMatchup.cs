/*
 * Pairs a cylinder handed over in an exchange with one collected in return. It reports whether
 * either side has local edits not yet synced and builds a display line for each side. For a single
 * side, the edit check covers the stock record, its location records and its usage records. Either
 * cylinder may be null for a one-sided exchange. Each detail string joins a localized action
 * label, the product name (or an "unknown" label), and the current weight over the capacity.
 */
using System;
using System.Linq;
using Galdevio.Mobile.GTO.Data.Models;
using Galdevio.Mobile.GTO.Models.Core;
using Galdevio.Mobile.Locale;

namespace Galdevio.Mobile.GTO.Models.Stock
{
    public partial class CylinderExchangeMatchup : BaseModel
    {
        public VesselStockCore GiveCylinder { get; set; }

        public VesselStockCore CollectCylinder { get; set; }

        public bool ModifiedLocally
        {
            get
            {
                // With exactly one side set, `??` picks that side and only its stock, location and
                // usage records are checked.
                if ((GiveCylinder ?? CollectCylinder) is VesselStockCore single && (GiveCylinder == null || CollectCylinder == null)) return single.VesselStock.ModifiedLocally || single.VesselStockLocationsCore.Any(x => x.VesselStockLocation.ModifiedLocally) || single.UsagesCore.Any(x => x.VesselUsage.ModifiedLocally);
                // With both sides set, each nested check must find no modification before the next
                // runs, so the result is false only when no record on either side is modified.
                if (GiveCylinder.VesselStock.ModifiedLocally == false &&
                    CollectCylinder.VesselStock.ModifiedLocally == false)
                {

                    if (GiveCylinder
                        .VesselStockLocationsCore.Select(x => x.VesselStockLocation)
                        .Any(x => x.ModifiedLocally) == false)
                    {

                        if (CollectCylinder
                            .VesselStockLocationsCore.Select(x => x.VesselStockLocation)
                            .Any(x => x.ModifiedLocally) == false)
                        {

                            if (GiveCylinder
                                .UsagesCore.Select(x => x.VesselUsage)
                                .Any(x => x.ModifiedLocally) == false)
                            {

                                // Once every earlier check passed, the collected cylinder's usage
                                // records alone decide the result.
                                return CollectCylinder
                                    .UsagesCore.Select(x => x.VesselUsage)
                                    .Any(x => x.ModifiedLocally);
                            }

                        }
                    }

                }

                // Reached as soon as any earlier check found a local modification.
                return true;
            }
        }

        /// <summary>
        /// Empty when no give cylinder is set. Example: current weight 12.345 and capacity 47 give
        /// "Product (12.35/47)" on the line below the label. Trim applies only to the interpolated
        /// part.
        /// </summary>
        public string GiveCylinderDetails => GiveCylinder == null ? string.Empty :
            AppResources.App_Exchange + Environment.NewLine + $"{GiveCylinder.Product?.ProductName ?? AppResources.App_Unknown} ({Math.Round(GiveCylinder.CurrentWeight(), 2) + "/" + Math.Round(GiveCylinder.VesselStock.Capacity, 2)})".Trim();

        /// <summary>
        /// Built the same way as GiveCylinderDetails, but with the collect label and
        /// CollectCylinder's values.
        /// </summary>
        public string CollectCylinderDetails => CollectCylinder == null ? string.Empty :
            AppResources.App_ActionSheet_Collect + Environment.NewLine + $"{CollectCylinder.Product?.ProductName ?? AppResources.App_Unknown} ({Math.Round(CollectCylinder.CurrentWeight(), 2) + "/" + Math.Round(CollectCylinder.VesselStock.Capacity, 2)})".Trim();
    }
}
