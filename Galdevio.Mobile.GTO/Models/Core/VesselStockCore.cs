/*
 * Wraps one vessel stock record with its usages, locations and product, and supplies SQL text that
 * lists vessel stock for several screens. InitAsync builds each instance: it reads the stock row
 * by guid, creates a core object for every non-deleted usage and location, looks up the product
 * and passes all of it to the private constructor, which then sets the rental text and charge
 * colour. CheckOrReturnError validates against the latest loaded location, and Save writes the
 * stock row. Most static query members fill a shared template's {0} slot with extra WHERE
 * conditions; the job-based ones embed a job guid.
 */
using Galdevio.Mobile.GTO.Data.Models;
using Galdevio.Mobile.GTO.Helpers;
using Galdevio.Mobile.GTO.Interfaces;
using Galdevio.Mobile.GTO.Interfaces.ICore;
using Galdevio.Mobile.Locale;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using static Galdevio.Mobile.Locale.AppResources;

namespace Galdevio.Mobile.GTO.Models.Core
{
    public partial class VesselStockCore : BaseModel
    {
        /// <summary>
        /// Holds the loaded stock row through the stock field declared further down. InitAsync
        /// supplies it, and it is the only record that Save writes.
        /// </summary>
        public Data.Models.VesselStock VesselStock
        {
            get { return stock; }
            set
            {
                SetProperty(ref stock, value, nameof(VesselStock));
            }
        }

        /// <summary>
        /// Starts as an empty list rather than null, so CurrentWeight returns 0 on a fresh field.
        /// The constructor replaces it with the usages built by InitAsync.
        /// </summary>
        List<VesselUsageCore> usagesCore = new List<VesselUsageCore>();
        public List<VesselUsageCore> UsagesCore
        {
            get { return usagesCore; }
            set
            {
                SetProperty<List<VesselUsageCore>>(ref usagesCore, value, nameof(UsagesCore));
            }
        }

        /// <summary>
        /// Has no initializer and stays null until the constructor assigns it. InitAsync passes the
        /// locations already sorted by LocalID, and GetCurrentLocation sorts them again, so either
        /// order yields the same current location.
        /// </summary>
        List<VesselStockLocationCore> vessellocationsCore;
        public List<VesselStockLocationCore> VesselStockLocationsCore
        {
            get { return vessellocationsCore; }
            set
            {
                SetProperty(ref vessellocationsCore, value, nameof(VesselStockLocationsCore));
            }
        }

        /// <summary>
        /// Starts with the same no-data text that CalculateRental returns, so the value is the same
        /// before and after the constructor runs.
        /// </summary>
        string rentalDetail = AppResources.Rental_NoData;
        public string RentalDetail
        {
            get { return rentalDetail; }
            set
            {
                SetProperty(ref rentalDetail, value, nameof(RentalDetail));
            }
        }

        /// <summary>
        /// Evaluated while each instance is created. It reads the Color stored under
        /// SecondaryColorLightLight in the first merged dictionary of Application.Current and keeps
        /// its hex string. Construction therefore needs a running application with at least one
        /// merged dictionary holding that key: First throws on an empty collection, and the
        /// dictionary indexer throws on a missing key.
        /// </summary>
        string chargeColor = ((Color)Application.Current.Resources.MergedDictionaries.First()["SecondaryColorLightLight"]).GetHexString();
        public string ChargeColor
        {
            get { return chargeColor; }
            set
            {
                SetProperty(ref chargeColor, value, nameof(ChargeColor));
            }
        }

        /// <summary>
        /// Product whose ServerID equals the stock's ProductKey, as looked up in InitAsync.
        /// </summary>
        Data.Models.StaticTables.Product prod;
        public Data.Models.StaticTables.Product Product
        {
            get { return prod; }
            set
            {
                SetProperty(ref prod, value, nameof(Product));
            }
        }

        /// <summary>
        /// Database access for Save. It comes from the IGTO passed to InitAsync and is kept for the
        /// lifetime of the object.
        /// </summary>
        private IGTO GTO;

        /// <summary>
        /// Private, so instances come only from InitAsync. GTO is set first, and the four loaded
        /// values are assigned before RentalDetail and ChargeColor are calculated, so those two
        /// calls run against a fully populated object.
        /// </summary>
        private VesselStockCore(VesselStock stock, List<VesselUsageCore> usages, List<VesselStockLocationCore> locatins, Data.Models.StaticTables.Product product, IGTO gTO)
        {
            GTO = gTO;
           this.VesselStock = stock;
            this.UsagesCore = usages;
            this.VesselStockLocationsCore = locatins;
            this.Product = product;
            this.RentalDetail = this.CalculateRental();
            this.ChargeColor = this.CalculateCharge();
        }

        /// <summary>
        /// Returns false for a null item or for one without a VesselStockLocation. Otherwise it
        /// returns true unless the location's type key is 2, 10 or 14.
        /// </summary>
        public bool IsNotPermanentlyOutOfStock(VesselStockLocationCore item)
        {
            if (item == null || (item != null && item.VesselStockLocation == null))
                return false;

            // For example, a location with type key 10 gives false and one with type key 5 gives
            // true.
            int[] permanentLocationKeys = new int[] { 2, 10, 14 };
            return !permanentLocationKeys.Any(x => x.Equals(item.VesselStockLocation.VesselStockLocationTypeKey));
        }

        /// <summary>
        /// Sorts by LocalID and takes the last entry, so the location with the highest LocalID
        /// counts as current. For LocalIDs 4, 9 and 7, the location with 9 is returned. An empty
        /// list gives null. Every loaded location takes part, whatever its type key.
        /// </summary>
        public VesselStockLocationCore GetCurrentLocation()
        {
            //order by last record
            return VesselStockLocationsCore.OrderBy(x => x.VesselStockLocation.LocalID).LastOrDefault();
        }

        /// <summary>
        /// Adds the ActualAmount of every loaded usage as stored. For usages of 12.5 and 3 the
        /// result is 15.5, and an empty list gives 0.
        /// </summary>
        public double CurrentWeight()
        {
            return UsagesCore.Sum(x => x.VesselUsage.ActualAmount);
        }

        /// <summary>
        /// Returns the fixed no-data text, matching the field's starting value.
        /// </summary>
        string CalculateRental()
        {
            return AppResources.Rental_NoData;
        }

        /// <summary>
        /// Reads the same resource key as the chargeColor initializer, so the constructor leaves
        /// ChargeColor at the same hex string.
        /// </summary>
        string CalculateCharge()
        {
            return ((Color)Application.Current.Resources.MergedDictionaries.First()["SecondaryColorLightLight"]).GetHexString();
        }

        /// <summary>
        /// Backing field for VesselStock.
        /// </summary>
        VesselStock stock;

        /// <summary>
        /// Builds a fully loaded instance for one stock guid. The steps run in order: stock row,
        /// usage cores, location cores, then product, because the product lookup reads ProductKey
        /// from the stock row. Each usage and location is awaited through its own InitAsync and
        /// receives the same gTO; usages also get equipmentCore.
        /// </summary>
        public static async Task<VesselStockCore> InitAsync(Guid vesselStockGuid, IGTO gTO, IEquipmentCore equipmentCore)
        {
            {
                // Finds the stock row by its LocalGuid. The guid is written into the SQL text in
                // its default string form.
                var stock = gTO.Database.Get<VesselStock>($" SELECT * FROM VesselStock WHERE LocalGuid = '{vesselStockGuid}' ");

                // When no row exists, a new in-memory VesselStock carrying the requested guid is
                // used instead. It is not written to the database here, so it persists only if
                // Save is called later.
                if (stock == null)
                {
                    stock = new VesselStock();
                    stock.LocalGuid = vesselStockGuid;
                }

                var stockItem = stock;

                // Reads only the LocalGuid and CylinderNumber of each non-deleted usage of this
                // stock and lets VesselUsageCore.InitAsync load the rest. Deleted rows never reach
                // UsagesCore or CurrentWeight.
                var usagesCore = await gTO.Database.GetList<VesselUsage>($" SELECT LocalGuid, CylinderNumber FROM VesselUsage WHERE VesselStock_Guid = '{vesselStockGuid}' AND Deleted = False ").SelectAsync(async x => await VesselUsageCore.InitAsync(x.LocalGuid, x.CylinderNumber, gTO, equipmentCore));

                // Loads only the non-deleted locations of this stock, each built by
                // VesselStockLocationCore.InitAsync with the stock guid.
                var locations = await gTO.Database.GetList<VesselStockLocation>($" SELECT LocalGuid FROM VesselStockLocation WHERE VesselStock_Guid = '{vesselStockGuid}' AND Deleted = False ").SelectAsync(async x => await VesselStockLocationCore.InitAsync(x.LocalGuid, vesselStockGuid, gTO));
                // Sorting by LocalID puts the newest location last, the same order
                // GetCurrentLocation relies on.
                var orederedlocations = locations.OrderBy(x => x.VesselStockLocation.LocalID);

                // Matches Product.ServerID against the stock's ProductKey. For a newly created
                // stock, this uses whatever ProductKey the new object holds.
                var product = gTO.Database.Get<Data.Models.StaticTables.Product>(x => x.ServerID.Equals(stockItem.ProductKey));

                // Both sequences are turned into lists here, so the object holds concrete lists
                // rather than deferred queries.
                return new VesselStockCore(stockItem, usagesCore.ToList(), orederedlocations.ToList(), product, gTO);
            }
        }

        /// <summary>
        /// Returns the message for the first failed check, or an empty string when all checks pass,
        /// so callers test the result for emptiness. The checks run in a fixed order: cylinder
        /// number, then product, then capacity. The last two read the latest location through
        /// GetCurrentLocation, which returns null when no location is loaded, so they need at least
        /// one location.
        /// </summary>
        public async Task<string> CheckOrReturnError()
        {
            // A null, empty or whitespace cylinder number fails before any location is read.
            if (string.IsNullOrWhiteSpace(this.VesselStock.CylinderNumber))
                return AppResources.Models_GasUsage_GasUsageCylinderNumberRequired;

            // Product Key is required
            if (this.GetCurrentLocation().VesselStockLocation.VesselStockLocationTypeKey == (int)Stock.CylinderLocation.VesselStockLocationTypeKey.Collected && this.VesselStock.VesselTypeKey == 3 && this.VesselStock.ProductKey == 0)
                return Pages_Stock_ProductRequired;

            // Applies to every vessel type once the current location is Collected. A capacity of
            // exactly 0 fails, and the message is the generic invalid-value text filled with the
            // stock weight label. A capacity such as 0.5 passes.
            if (this.GetCurrentLocation().VesselStockLocation.VesselStockLocationTypeKey == (int)Stock.CylinderLocation.VesselStockLocationTypeKey.Collected && this.VesselStock.Capacity == 0)
                return string.Format(AppResources.Pages_SomethingIsInvalid, Pages_Stock_StockWeightLabel);

            // An empty string means every check passed.
            return string.Empty;
        }

        /// <summary>
        /// Writes only the VesselStock row through the database kept in GTO. Usages, locations and
        /// the RentalDetail and ChargeColor properties are not written by this method.
        /// </summary>
        public void Save()
        {
            this.GTO.Database.Save(this.VesselStock);
        }

        /// <summary>
        /// Returns the non-deleted stock rows that have a non-deleted location linked to the job
        /// through a non-deleted JobLinkVessel row.
        /// </summary>
        public static List<VesselStock> GetStockLinkedToJob(Guid job_Guid, IGTO gTO)
        {
            // There is no DISTINCT, so a stock with two locations linked to the same job comes
            // back twice, once per joined row.
            var sQLQuery =
                "SELECT VS.* " +
                "FROM [VesselStock] VS " +
                "INNER JOIN [VesselStockLocation] VSL ON VS.LocalGuid = VSL.VesselStock_Guid AND VSL.Deleted = False " +
                "INNER JOIN [JobLinkVessel] JLV ON VSL.LocalGuid = JLV.VesselStockLocation_Guid AND JLV.Deleted = False " +
                "WHERE VS.Deleted = False " +
                $"AND JLV.ClientRefrigerantJob_Guid = '{job_Guid}'";

            // Rows are mapped straight to VesselStock, so only the VS columns selected by VS.* are
            // read.
            return gTO.Database.GetList<VesselStock>(sQLQuery);
        }

        #region Snap Shot Queries

        /// <summary>
        /// Builds the CFM group query for one cylinder number. Its excluded type keys are the
        /// in-stock list plus 16.
        /// </summary>
        public static string GetCFMGroup_InStock_Query(string cylinderNumber)
        {
            // Single quotes are doubled before the value goes into the SQL literal, and both sides
            // are upper-cased, so ab'c matches a stored AB'C. A null cylinder number leaves an
            // empty literal.
            return string.Format(ListOfCFMGroupsQuery, $"AND VSL.VesselStockLocationTypeKey NOT IN (2,7,9,10,14,15,16,17) AND upper(VS.CylinderNumber) = upper('{cylinderNumber?.Replace("'", "''")}')");
        }

        /// <summary>
        /// Fills the CFM group template's {0} slot. The condition starts with AND, so it extends
        /// the template's WHERE VS.Deleted = False clause, and it filters on the type key of the
        /// latest location, joined as VSL.
        /// </summary>
        public static string ListOfCFMGroups_InStock_Query
        {
            get
            {
                return string.Format(ListOfCFMGroupsQuery, $"AND VSL.VesselStockLocationTypeKey NOT IN (2,7,9,10,14,15,17) ");
            }
        }

        /// <summary>
        /// Fleet-view template narrowed to DIRECT purchase types, with type key 18 excluded on top
        /// of the in-stock list.
        /// </summary>
        public static string ListOfReturnViewGroups_InStock_Query
        {
            get
            {
                return string.Format(ListOfFleetViewGroupsQuery, $"AND VSL.VesselStockLocationTypeKey NOT IN (2,7,9,10,14,15,17,18) AND VSE.PurchaseType = 'DIRECT'");
            }
        }

        /// <summary>
        /// Same excluded keys as ListOfCFMGroups_InStock_Query, applied to INDIRECT purchase types
        /// in the fleet-view template.
        /// </summary>
        public static string ListOfIndirectReturnViewGroups_InStock_Query
        {
            get
            {
                return string.Format(ListOfFleetViewGroupsQuery, $"AND VSL.VesselStockLocationTypeKey NOT IN (2,7,9,10,14,15,17) AND VSE.PurchaseType = 'INDIRECT'");
            }
        }

        /// <summary>
        /// Excludes fewer keys than the other in-stock lists: type key 2 is allowed here, and no
        /// purchase type filter is added.
        /// </summary>
        public static string ListOfFleetViewGroups_InStock_Query
        {
            get
            {
                return string.Format(ListOfFleetViewGroupsQuery, $"AND VSL.VesselStockLocationTypeKey NOT IN (7,9,10,14,15,17) ");
            }
        }

        /// <summary>
        /// Unlike the other properties, this condition uses OR. Because AND binds tighter than OR
        /// in SQL, the INDIRECT test stands as an alternative to the whole preceding WHERE
        /// condition, not just to the type key test for 2 or 18.
        /// </summary>
        public static string ListOfGalleryListView_Query
        {
            get
            {
                return string.Format(ListOfFleetViewGroupsQuery, $"AND VSL.VesselStockLocationTypeKey IN (2,18) OR VSE.PurchaseType = 'INDIRECT' ");
            }
        }

        /// <summary>
        /// Selects groups whose latest location has type key 14 or 17 only.
        /// </summary>
        public static string ListOfCFMGroups_QuickCollect_Query
        {
            get
            {
                return string.Format(ListOfCFMGroupsQuery, $"AND VSL.VesselStockLocationTypeKey IN (14,17) ");
            }
        }

        /// <summary>
        /// Snapshot list restricted to stocks whose latest location has type key 16.
        /// </summary>
        public static string ListOf_Snapshot_ReadyForPickup_Query
        {
            get
            {
                return string.Format(ListOfSnapShotQuery, $"AND VSL.VesselStockLocationTypeKey = 16 ");
            }
        }

        /// <summary>
        /// Same snapshot template, restricted to type key 2.
        /// </summary>
        public static string ListOf_Snapshot_History_Query
        {
            get
            {
                return string.Format(ListOfSnapShotQuery, $"AND VSL.VesselStockLocationTypeKey = 2 ");
            }
        }

        /// <summary>
        /// Template returning one row per non-deleted snapshot of a non-deleted stock;
        /// VesselSnapshot is an inner join, so stocks without snapshots never appear. The {0} slot
        /// is filled by string.Format, so any literal brace added to this text would have to be
        /// doubled.
        /// </summary>
        static string ListOfSnapShotQuery
        {
            get
            {
                // VU nets usages per stock: InOutKey 1 adds the amount and every other key
                // subtracts it, rounded to two places, so 10 in and 3 out give 7. VU2 nets each
                // product the same way, keeps only products with a positive net and lists their
                // names. LVSL picks the highest LocalID among non-deleted locations whose type key
                // is not 8, and VSL is that row. ModifiedLocally is 1 when the stock, that
                // location or the usage subquery is flagged.
                return
                    "SELECT  VS.CylinderNumber, " +
                    "    IFNULL(VU2.ProductName,'') AS ContainsProduct, " +
                    "    IFNULL(P.ProductName,'') AS Product, " +
                    "    ROUND(VS.Capacity,2) AS Capacity, " +
                    "    IFNULL(VU2.Purity,0) AS MinPurity, " +
                    "    IFNULL(VU.Amount,0) AS CurrentWeight, " +
                    "    VSH.SnapshotDateUTC AS VesselSnapshotDate, " +
                    "    IFNULL(P2.ProductName,'') AS VesselSnapshotProduct, " +
                    "    VSH.Weight AS VesselSnapshotWeight, " +
                    "    VSH.Purity AS VesselSnapshotPurity, " +
                    "    VSH.LocalGuid AS VesselSnapShotGuid, " +
                    "    VSL.VesselStockLocationTypeKey AS CurrentVesselStockLocationTypeKey, " +
                    "    VSL.CreatedDateUTC AS VesselStockLocationCreatedDate, " +
                    "    IFNULL(VSL.Reference,'') AS LocRef, " +
                    "    IFNULL(VSH.EngineerName,'') AS UserCompleted, " +
                    "    CASE WHEN VS.ModifiedLocally = 1 OR VSL.ModifiedLocally = 1 OR VU.ModifiedLocally = 1 THEN 1 ELSE 0 END AS ModifiedLocally, " +
                    "    VS.LocalGuid AS VesselStock_Guid, " +
                    "    VSL.LocalGuid AS LatestVesselStockLocation_Guid " +
                    "FROM [VesselStock] VS " +
                    "INNER JOIN [VesselSnapshot] VSH ON VSH.VesselStock_Guid = VS.LocalGuid " +
                    "LEFT JOIN [Product] P ON VS.ProductKey = P.ServerID " +
                    "LEFT JOIN (  " +
                    "    SELECT  ROUND(IFNULL(SUM(CASE WHEN IVU.InOutKey = 1 THEN IVU.Amount ELSE IVU.Amount * -1 END),0),2) AS Amount,\r\n" +
                    "        IVU.ModifiedLocally,\r\n\t    MAX(IVU.ModifiedLocally) AS ModifiedLocally,  \r\n        IVU.VesselStock_Guid  \r\n " +
                    "    FROM [VesselUsage] IVU \r\n " +
                    "    WHERE IVU.Deleted = False  \r\n" +
                    "    GROUP BY IVU.VesselStock_Guid\r\n" +
                    ") VU ON VU.VesselStock_Guid = VS.LocalGuid  \r\n" +
                    "LEFT JOIN (\r\n" +
                    "\tSELECT GROUP_CONCAT(DISTINCT ProductName) AS ProductName, VesselStock_Guid, Purity\r\n" +
                    "\tFROM (SELECT GROUP_CONCAT(DISTINCT IP.ProductName) AS ProductName, \r\n" +
                    "\t\t\t\tIVU3.ProductKey, \r\n" +
                    "\t\t\t\tROUND(IFNULL(SUM(CASE WHEN IVU3.InOutKey = 1 THEN IVU3.Amount ELSE IVU3.Amount * -1 END),0),2) AS 'PAmount', \r\n" +
                    "\t\t\t\tIVU3.VesselStock_Guid, \r\n" +
                    "\t\t\t\tIFNULL(MIN(IVU3.Purity),0) AS Purity\r\n" +
                    "\t\t\tFROM VesselUsage IVU3\r\n" +
                    "\t\t\tINNER JOIN Product IP ON IP.ServerID = IVU3.ProductKey\r\n" +
                    "\t\t\tWHERE IVU3.Deleted = False\r\n" +
                    "\t\t\tGROUP BY IVU3.ProductKey, IVU3.VesselStock_Guid\r\n" +
                    "\t\t\tHAVING PAmount > 0.0)\r\n" +
                    "\tGROUP BY VesselStock_Guid\r\n" +
                    ") VU2 ON VU2.VesselStock_Guid = VS.LocalGuid\r\n" +
                    "LEFT JOIN (\r\n" +
                    "    SELECT MAX(IVSL.LocalID) AS LastVesselStockLocationID, IVSL.VesselStock_Guid\r\n" +
                    "    FROM [VesselStockLocation] IVSL\r\n" +
                    "    WHERE IVSL.Deleted = False AND  IVSL.VesselStockLocationTypeKey <> 8\r\n" +
                    "    GROUP BY IVSL.VesselStock_Guid\r\n" +
                    ") LVSL ON LVSL.VesselStock_Guid = VS.LocalGuid\r\n" +
                    "LEFT JOIN [VesselStockLocation] VSL ON LVSL.LastVesselStockLocationID = VSL.LocalID\r\n" +
                    "LEFT JOIN [Product] P2 on P2.ServerID = VSH.ProductKey\r\n" +
                    "WHERE VS.Deleted = False\r\n" +
                    "AND VSH.Deleted = False\r\n" +
                    "{0} ";
            }
        }

        #endregion

        /// <summary>
        /// Grouped list template. Stocks sharing cylinder number, product, capacity, rental detail,
        /// charge colour, disposable flag, latest location details and weights form one row.
        /// Quantity counts the distinct stocks in that row, and the CSV_ columns list their guids
        /// and wholesaler keys separated by commas.
        /// </summary>
        static string ListOfCFMGroupsQuery
        {
            get
            {
                // Location shows the engineer name when the latest location has one; otherwise it
                // shows customer name, a dash and location name, upper-cased, so NORTH and YARD
                // give NORTH - YARD. If either part is null, the concatenation is null and becomes
                // an empty string. Rows with a matching EngineerData record sort first, then
                // engineer rows, then rows with a non-empty name, then by cylinder number.
                return

                    "SELECT  VS.CylinderNumber,   \r\n" +
                    "    VS.ServerID,\r\n" +
                    "    GROUP_CONCAT(DISTINCT VS.WholesalerKey) AS CSV_WholesalerKey,  \r\n" +
                    "\tIFNULL(VU2.ProductName,'') AS ContainsProduct,  \r\n" +
                    "    IFNULL(VU2.ProductKeys, '') AS ContainsProductKeys,\t\r\n  " +
                    "    COUNT(DISTINCT VS.LocalGuid) AS Quantity,  \r\n" +
                    "    IFNULL(P.ProductName,'') AS Product,  \r\n" +
                    "    IFNULL(P.ServerID, 0) AS ProductKey,\r\n" +
                    "    ROUND(VS.Capacity,2) AS Capacity,  \r\n" +
                    "    VS.RentalDetail AS RentalDetail,   \r\n" +
                    "    VS.ChargeColour AS ChargeColour,  \r\n" +
                    "    IFNULL(VU2.Purity,0) AS MinPurity,  \r\n" +
                    "    IFNULL(VU.Amount,0) AS CurrentWeight,  \r\n" +
                    "    VS.IsDisposable,  \r\n" +
                    "    LENGTH(VSL.EngineerName) > 0 AS IsEngineer,\r\n" +
                    "    VSL.VesselStockLocationTypeKey AS CurrentVesselStockLocationTypeKey,\r\n" +
                    "    VSL.CreatedDateUTC AS VesselStockLocationCreatedDate,  \r\n" +
                    "    CASE WHEN LENGTH(VSL.EngineerName) > 0 THEN IFNULL(VSL.EngineerKey,0) ELSE 0 END AS EngineerKey,\r\n" +
                    "    UPPER(CASE WHEN LENGTH(VSL.EngineerName) > 0 THEN VSL.EngineerName ELSE IFNULL(EC.CustomerName || ' - ' || L.LocationName,'') END) AS Location,   \r\n" +
                    "    IFNULL(VSL.Reference,'') AS LocRef,  \r\n" +
                    "    CASE WHEN MAX(VS.ModifiedLocally) = 1 OR VSL.ModifiedLocally = 1 OR VU.ModifiedLocally = 1 THEN 1 ELSE 0 END AS ModifiedLocally,  \r\n" +
                    "    GROUP_CONCAT(DISTINCT VS.LocalGuid) AS CSV_VesselStock_Guid,  \r\n" +
                    "    GROUP_CONCAT(DISTINCT VSL.LocalGuid) AS CSV_LatestVesselStockLocation_Guid  \r\n" +
                    "FROM [VesselStock] VS   \r\n" +
                    "LEFT JOIN [Product] P ON VS.ProductKey = P.ServerID   \r\n" +
                    "LEFT JOIN (  \r\n" +
                    "    SELECT  ROUND(IFNULL(SUM(CASE WHEN IVU.InOutKey = 1 THEN IVU.Amount ELSE IVU.Amount * -1 END),0),2) AS Amount,\r\n" +
                    "        IVU.ModifiedLocally,\r\n\t    MAX(IVU.ModifiedLocally) AS ModifiedLocally,  \r\n        IVU.VesselStock_Guid  \r\n " +
                    "    FROM [VesselUsage] IVU \r\n " +
                    "    WHERE IVU.Deleted = False  \r\n" +
                    "    GROUP BY IVU.VesselStock_Guid\r\n" +
                    ") VU ON VU.VesselStock_Guid = VS.LocalGuid  \r\n" +
                    "LEFT JOIN (\r\n" +
                    "\tSELECT IFNULL(GROUP_CONCAT(DISTINCT ProductName),'') AS ProductName, IFNULL(GROUP_CONCAT(DISTINCT ProductKey), '') AS ProductKeys, VesselStock_Guid, Purity\r\n" +
                    "\tFROM (SELECT GROUP_CONCAT(DISTINCT IP.ProductName) AS ProductName, \r\n" +
                    "\t\t\t\tIVU3.ProductKey, \r\n" +
                    "\t\t\t\tROUND(IFNULL(SUM(CASE WHEN IVU3.InOutKey = 1 THEN IVU3.Amount ELSE IVU3.Amount * -1 END),0),2) AS 'PAmount', \r\n" +
                    "\t\t\t\tIVU3.VesselStock_Guid, \r\n" +
                    "\t\t\t\tIFNULL(MIN(IVU3.Purity),0) AS Purity\r\n" +
                    "\t\t\tFROM VesselUsage IVU3\r\n" +
                    "\t\t\tINNER JOIN Product IP ON IP.ServerID = IVU3.ProductKey\r\n" +
                    "\t\t\tWHERE IVU3.Deleted = False\r\n" +
                    "\t\t\tGROUP BY IVU3.ProductKey, IVU3.VesselStock_Guid\r\n" +
                    "\t\t\tHAVING PAmount > 0.0)\r\n" +
                    "\tGROUP BY VesselStock_Guid\r\n" +
                    ") VU2 ON VU2.VesselStock_Guid = VS.LocalGuid\r\n" +
                    "LEFT JOIN (  \r\n" +
                    "    SELECT MAX(IVSL.LocalID) AS LastVesselStockLocationID, IVSL.VesselStock_Guid  \r\n" +
                    "    FROM [VesselStockLocation] IVSL  \r\n" +
                    "    WHERE IVSL.Deleted = False  AND IVSL.VesselStockLocationTypeKey <> 8\r\n" +
                    "    GROUP BY IVSL.VesselStock_Guid  \r\n" +
                    ") LVSL ON LVSL.VesselStock_Guid = VS.LocalGuid  \r\n" +
                    "LEFT JOIN [VesselStockLocation] VSL ON LVSL.LastVesselStockLocationID = VSL.LocalID  \r\n" +
                    "LEFT JOIN [Location] L ON VSL.Location_Guid = L.LocalGuid  \r\n" +
                    "LEFT JOIN [EndCustomer] EC ON L.EndCustomer_Guid = EC.LocalGuid  \r\n" +
                    "LEFT JOIN [EngineerData] ED ON ED.ServerID = VSL.EngineerKey  \r\n" +
                    "WHERE VS.Deleted = False   \r\n" +
                    "{0}\r\nGROUP BY VS.CylinderNumber, P.ProductName, VS.Capacity, RentalDetail, ChargeColour, VS.IsDisposable, VSL.EngineerName, L.LocationName,   \r\n" +
                    "        VSL.Reference, VS.ModifiedLocally, VU2.Purity, VU.Amount , VU2.ProductName  \r\n" +
                    "ORDER BY ED.ServerID IS NULL,  \r\n" +
                    "        IsEngineer DESC,  \r\n" +
                    "        LENGTH(UPPER(CASE WHEN LENGTH(VSL.EngineerName) > 0 THEN VSL.EngineerName ELSE IFNULL(L.LocationName,'') END)) = 0,  \r\n" +
                    "        VS.CylinderNumber    ";
            }
        }

        /// <summary>
        /// Same grouping, columns and ordering as the CFM group template, plus VesselStockExtra
        /// project, order, store and product columns. The inner join drops any stock with no
        /// VesselStockExtra row. A null ProjectName is shown as INDIRECT ORDERS, and
        /// ReturnedDateUTC is the creation time of the latest location.
        /// </summary>
        static string ListOfFleetViewGroupsQuery
        {
            get
            {
                // The {0} slot sits between the WHERE clause and GROUP BY, so the filters passed
                // in by the properties above are applied before grouping.
                return
                    "SELECT  VS.CylinderNumber,   \r\n" +
                    "    VS.ServerID,\r\n" +
                    "    GROUP_CONCAT(DISTINCT VS.WholesalerKey) AS CSV_WholesalerKey,  \r\n" +
                    "\tIFNULL(VU2.ProductName,'') AS ContainsProduct,  \r\n" +
                    "    IFNULL(VU2.ProductKeys, '') AS ContainsProductKeys,\t\r\n  " +
                    "    COUNT(DISTINCT VS.LocalGuid) AS Quantity,  \r\n" +
                    "    IFNULL(P.ProductName,'') AS Product,  \r\n" +
                    "    IFNULL(P.ServerID, 0) AS ProductKey,\r\n" +
                    "    ROUND(VS.Capacity,2) AS Capacity,  \r\n" +
                    "    VS.RentalDetail AS RentalDetail,   \r\n" +
                    "    VS.ChargeColour AS ChargeColour,  \r\n" +
                    "    IFNULL(VU2.Purity,0) AS MinPurity,  \r\n" +
                    "    IFNULL(VU.Amount,0) AS CurrentWeight,  \r\n" +
                    "    VS.IsDisposable,  \r\n" +
                    "    LENGTH(VSL.EngineerName) > 0 AS IsEngineer,\r\n" +
                    "    VSL.VesselStockLocationTypeKey AS CurrentVesselStockLocationTypeKey,\r\n" +
                    "    VSL.CreatedDateUTC AS VesselStockLocationCreatedDate,  \r\n" +
                    "    CASE WHEN LENGTH(VSL.EngineerName) > 0 THEN IFNULL(VSL.EngineerKey,0) ELSE 0 END AS EngineerKey,\r\n" +
                    "    UPPER(CASE WHEN LENGTH(VSL.EngineerName) > 0 THEN VSL.EngineerName ELSE IFNULL(EC.CustomerName || ' - ' || L.LocationName,'') END) AS Location,   \r\n" +
                    "    IFNULL(VSL.Reference,'') AS LocRef,  \r\n" +
                    "    VSE.ProjectNumber,\r\n" +
                    "    IFNULL(VSE.ProjectName,'INDIRECT ORDERS') as ProjectName,\r\n" +
                    "    VSE.CustomerOrder,\r\n" +
                    "    VSE.PurchaseType,\r\n" +
                    "    VSE.Invoice,\r\n" +
                    "    VSE.OrderType,\r\n" +
                    "    VSE.WWCollectedDateUTC,\r\n" +
                    "    VSL.CreatedDateUTC As ReturnedDateUTC,\r\n" +
                    "    VSE.StoreNo,\r\n" +
                    "    VSE.StoreName,\r\n" +
                    "    VSE.ProductCode,\r\n" +
                    "    VSE.ProductDescription,\r\n" +
                    "    CASE WHEN MAX(VS.ModifiedLocally) = 1 OR VSL.ModifiedLocally = 1 OR VU.ModifiedLocally = 1 THEN 1 ELSE 0 END AS ModifiedLocally,  \r\n" +
                    "    GROUP_CONCAT(DISTINCT VS.LocalGuid) AS CSV_VesselStock_Guid,  \r\n" +
                    "    GROUP_CONCAT(DISTINCT VSL.LocalGuid) AS CSV_LatestVesselStockLocation_Guid  \r\n" +
                    "FROM [VesselStock] VS   \r\n" +
                    "INNER JOIN VesselStockExtra VSE ON VSE.VesselStock_Guid = VS.LocalGuid\r\n" +
                    "LEFT JOIN [Product] P ON VS.ProductKey = P.ServerID   \r\n" +
                    "LEFT JOIN (  \r\n" +
                    "    SELECT  ROUND(IFNULL(SUM(CASE WHEN IVU.InOutKey = 1 THEN IVU.Amount ELSE IVU.Amount * -1 END),0),2) AS Amount,\r\n" +
                    "        IVU.ModifiedLocally,\r\n\t    MAX(IVU.ModifiedLocally) AS ModifiedLocally,  \r\n        IVU.VesselStock_Guid  \r\n " +
                    "    FROM [VesselUsage] IVU \r\n " +
                    "    WHERE IVU.Deleted = False  \r\n" +
                    "    GROUP BY IVU.VesselStock_Guid\r\n" +
                    ") VU ON VU.VesselStock_Guid = VS.LocalGuid  \r\n" +
                    "LEFT JOIN (\r\n" +
                    "\tSELECT IFNULL(GROUP_CONCAT(DISTINCT ProductName),'') AS ProductName, IFNULL(GROUP_CONCAT(DISTINCT ProductKey), '') AS ProductKeys, VesselStock_Guid, Purity\r\n" +
                    "\tFROM (SELECT GROUP_CONCAT(DISTINCT IP.ProductName) AS ProductName, \r\n" +
                    "\t\t\t\tIVU3.ProductKey, \r\n" +
                    "\t\t\t\tROUND(IFNULL(SUM(CASE WHEN IVU3.InOutKey = 1 THEN IVU3.Amount ELSE IVU3.Amount * -1 END),0),2) AS 'PAmount', \r\n" +
                    "\t\t\t\tIVU3.VesselStock_Guid, \r\n" +
                    "\t\t\t\tIFNULL(MIN(IVU3.Purity),0) AS Purity\r\n" +
                    "\t\t\tFROM VesselUsage IVU3\r\n" +
                    "\t\t\tINNER JOIN Product IP ON IP.ServerID = IVU3.ProductKey\r\n" +
                    "\t\t\tWHERE IVU3.Deleted = False\r\n" +
                    "\t\t\tGROUP BY IVU3.ProductKey, IVU3.VesselStock_Guid\r\n" +
                    "\t\t\tHAVING PAmount > 0.0)\r\n" +
                    "\tGROUP BY VesselStock_Guid\r\n" +
                    ") VU2 ON VU2.VesselStock_Guid = VS.LocalGuid\r\n" +
                    "LEFT JOIN (  \r\n" +
                    "    SELECT MAX(IVSL.LocalID) AS LastVesselStockLocationID, IVSL.VesselStock_Guid  \r\n" +
                    "    FROM [VesselStockLocation] IVSL  \r\n" +
                    "    WHERE IVSL.Deleted = False AND  IVSL.VesselStockLocationTypeKey <> 8\r\n" +
                    "    GROUP BY IVSL.VesselStock_Guid  \r\n" +
                    ") LVSL ON LVSL.VesselStock_Guid = VS.LocalGuid  \r\n" +
                    "LEFT JOIN [VesselStockLocation] VSL ON LVSL.LastVesselStockLocationID = VSL.LocalID  \r\n" +
                    "LEFT JOIN [Location] L ON VSL.Location_Guid = L.LocalGuid  \r\n" +
                    "LEFT JOIN [EndCustomer] EC ON L.EndCustomer_Guid = EC.LocalGuid  \r\n" +
                    "LEFT JOIN [EngineerData] ED ON ED.ServerID = VSL.EngineerKey  \r\n" +
                    "WHERE VS.Deleted = False   \r\n" +
                    "{0}\r\nGROUP BY VS.CylinderNumber, P.ProductName, VS.Capacity, RentalDetail, ChargeColour, VS.IsDisposable, VSL.EngineerName, L.LocationName,   \r\n" +
                    "        VSL.Reference, VS.ModifiedLocally, VU2.Purity, VU.Amount , VU2.ProductName  \r\n" +
                    "ORDER BY ED.ServerID IS NULL,  \r\n" +
                    "        IsEngineer DESC,  \r\n" +
                    "        LENGTH(UPPER(CASE WHEN LENGTH(VSL.EngineerName) > 0 THEN VSL.EngineerName ELSE IFNULL(L.LocationName,'') END)) = 0,  \r\n" +
                    "        VS.CylinderNumber    ";
            }
        }

        /// <summary>
        /// Unlike the templates, this query joins every non-deleted location linked to the job
        /// through JobLinkVessel, not only the latest one, and excludes type keys 12, 14 and 17.
        /// Rows are grouped and ordered as in the CFM group template.
        /// </summary>
        public static string ListOfCFMGroups_SellTransfer_Query(System.Guid jobGuid)
        {
            // The job guid fills {0} in its default string form, inside quotes.
            return string.Format(
                "\r\n                SELECT  VS.CylinderNumber,   \r\n\t\t                GROUP_CONCAT(DISTINCT VS.WholesalerKey) AS CSV_WholesalerKey,  \r\n\t\t                IFNULL(VU2.ProductName,'') AS ContainsProduct,   \r\n\t\t                COUNT(DISTINCT VS.LocalGuid) AS Quantity,  \r\n\t\t                IFNULL(P.ProductName,'') AS Product,  \r\n\t\t                ROUND(VS.Capacity,2) AS Capacity,  \r\n\t\t                VS.RentalDetail AS RentalDetail,   \r\n\t\t                VS.ChargeColour AS ChargeColour,  \r\n\t\t                IFNULL(VU2.Purity,0) AS MinPurity,  \r\n\t\t                IFNULL(VU.Amount,0) AS CurrentWeight,  \r\n\t\t                VS.IsDisposable,  \r\n\t\t                LENGTH(VSL.EngineerName) > 0 AS IsEngineer,  \r\n\t\t                UPPER(CASE WHEN LENGTH(VSL.EngineerName) > 0 THEN VSL.EngineerName ELSE IFNULL(EC.CustomerName || ' - ' || L.LocationName,'') END) AS Location,  \r\n\t\t                IFNULL(VSL.Reference,'') AS LocRef,  \r\n\t\t                CASE WHEN MAX(VS.ModifiedLocally) = 1 OR VSL.ModifiedLocally = 1 OR VU.ModifiedLocally = 1 THEN 1 ELSE 0 END AS ModifiedLocally,  \r\n\t\t                GROUP_CONCAT(DISTINCT VS.LocalGuid) AS CSV_VesselStock_Guid,  \r\n\t\t                GROUP_CONCAT(DISTINCT VSL.LocalGuid) AS CSV_LatestVesselStockLocation_Guid,\r\n\t\t                VSL.VesselStockLocationTypeKey AS CurrentVesselStockLocationTypeKey\r\n                FROM [VesselStock] VS   \r\n                INNER JOIN [VesselStockLocation] VSL ON VS.LocalGuid = VSL.VesselStock_Guid AND VSL.Deleted = False \r\n                INNER JOIN [JobLinkVessel] JLV ON VSL.LocalGuid = JLV.VesselStockLocation_Guid AND JLV.Deleted = False\r\n                LEFT JOIN [Product] P ON VS.ProductKey = P.ServerID   \r\n                LEFT JOIN (  \r\n\t                SELECT  ROUND(IFNULL(SUM(CASE WHEN IVU.InOutKey = 1 THEN IVU.Amount ELSE IVU.Amount * -1 END),0),2) AS Amount,\r\n\t\t                IVU.ModifiedLocally,\r\n\t\t                MAX(IVU.ModifiedLocally) AS ModifiedLocally,  \r\n\t\t                IVU.VesselStock_Guid  \r\n\t                FROM [VesselUsage] IVU \r\n\t                WHERE IVU.Deleted = False  \r\n\t                GROUP BY IVU.VesselStock_Guid\r\n                ) VU ON VU.VesselStock_Guid = VS.LocalGuid  \r\n                LEFT JOIN (\r\n\t                SELECT GROUP_CONCAT(DISTINCT ProductName) AS ProductName, VesselStock_Guid, Purity\r\n\t                FROM (SELECT GROUP_CONCAT(DISTINCT IP.ProductName) AS ProductName, \r\n\t\t\t\t                IVU3.ProductKey, \r\n\t\t\t\t                ROUND(IFNULL(SUM(CASE WHEN IVU3.InOutKey = 1 THEN IVU3.Amount ELSE IVU3.Amount * -1 END),0),2) AS 'PAmount', \r\n\t\t\t\t                IVU3.VesselStock_Guid, \r\n\t\t\t\t                IFNULL(MIN(IVU3.Purity),0) AS Purity\r\n\t\t\t                FROM VesselUsage IVU3\r\n\t\t\t                INNER JOIN Product IP ON IP.ServerID = IVU3.ProductKey\r\n\t\t\t                WHERE IVU3.Deleted = False\r\n\t\t\t                GROUP BY IVU3.ProductKey, IVU3.VesselStock_Guid\r\n\t\t\t                HAVING PAmount > 0.0)\r\n\t                GROUP BY VesselStock_Guid\r\n                ) VU2 ON VU2.VesselStock_Guid = VS.LocalGuid\r\n                LEFT JOIN [Location] L ON VSL.Location_Guid = L.LocalGuid  \r\n                LEFT JOIN [EndCustomer] EC ON L.EndCustomer_Guid = EC.LocalGuid  \r\n                LEFT JOIN [EngineerData] ED ON ED.ServerID = VSL.EngineerKey  \r\n                WHERE   VS.Deleted = False   \r\n\t\t                AND VSL.VesselStockLocationTypeKey NOT IN (12,14,17) AND JLV.ClientRefrigerantJob_Guid = '{0}'\r\n                GROUP BY VS.CylinderNumber, P.ProductName, VS.Capacity, RentalDetail, ChargeColour, VS.IsDisposable, VSL.EngineerName, L.LocationName, VSL.Reference, VS.ModifiedLocally, VU2.Purity, VU.Amount , VU2.ProductName  \r\n                ORDER BY ED.ServerID IS NULL, IsEngineer DESC, LENGTH(UPPER(CASE WHEN LENGTH(VSL.EngineerName) > 0 THEN VSL.EngineerName ELSE IFNULL(L.LocationName,'') END)) = 0, VS.CylinderNumber \r\n                ", jobGuid);
        }

        /// <summary>
        /// Returns one row per stock linked to the job through a location with type key 12, 14 or
        /// 17. Grouping by VS.LocalGuid collapses several such locations into one row.
        /// </summary>
        public static string ListOfQuickExchangeTransferQuery(System.Guid jobGuid)
        {
            // FVU takes the highest LocalID among non-deleted usages, so FVU2 is the latest usage
            // row. With usages 4 (10 in) and 6 (2 out), a type-14 row reports the net total 8 and
            // Collect columns of 0, while other keys report CurrentWeight 2 from usage 6. PVSL is
            // the previous location: the highest smaller LocalID for the same stock, not deleted
            // and not type 8. ModifiedLocally is 1 when FVU or the link is flagged; otherwise it
            // is the link's own value.
            return string.Format(
                     "\r\n                SELECT\tVS.LocalGuid AS 'VesselStock_Guid',\r\n                        VS.CylinderNumber,\r\n\t\t                VS.ServerID,\r\n\t\t                VS.Capacity,\r\n\t\t                IFNULL(P.ProductName, '') AS 'Product',\r\n\t\t\t\t\t\tIFNULL(VSL.Reference, '') AS 'Reference', -- will give reference linked to JobLinkVessel action\r\n\t\t                VSL.VesselStockLocationTypeKey,\r\n\t\t                CASE WHEN VSL.VesselStockLocationTypeKey = 14 THEN IFNULL(VU.Amount, 0) ELSE IFNULL(FVU2.Amount, 0) END AS 'CurrentWeight', -- either give full current weight (with history), or Initial fill weight (when collected)\r\n\t\t\t\t\t\tCASE WHEN VSL.VesselStockLocationTypeKey = 14 THEN 0 ELSE IFNULL(FVU2.Amount, 0) END AS 'CollectAmount', \r\n\t\t\t\t\t\tCASE WHEN VSL.VesselStockLocationTypeKey = 14 THEN 0 ELSE IFNULL(FVU2.InOutKey, 0) END AS 'CollectInOutKey', \r\n\t\t\t\t\t\tCASE WHEN VSL.VesselStockLocationTypeKey = 14 THEN 0 ELSE IFNULL(FVU2.Purity, 0) END AS 'CollectPurity', \r\n\t\t\t\t\t\tCASE WHEN VSL.VesselStockLocationTypeKey = 14 THEN 0 ELSE IFNULL(FVU2.ProductKey, 0) END AS 'CollectProductKey', \r\n\t\t\t\t\t\tCASE WHEN VSL.VesselStockLocationTypeKey = 14 THEN 0 ELSE IFNULL(FVU2.LocalID, 0) END AS 'CollectLocalID', \r\n\t\t                CASE WHEN IFNULL(FVU.ModifiedLocally, 0) = 1 THEN 1 ELSE CASE WHEN IFNULL(JLV.ModifiedLocally, 0) = 1 THEN 1 ELSE JLV.ModifiedLocally END END AS 'ModifiedLocally',\r\n\t\t\t\t\t\tVSL.LocalID AS OrderID,\r\n                        VSL.LocalGuid AS VesselStockLocation_Guid,\r\n                        PVSL.VesselStockLocationTypeKey AS PreviousVesselStockLocationTypeKey\r\n                FROM [VesselStock] VS \r\n                INNER JOIN [VesselStockLocation] VSL ON VS.LocalGuid = VSL.VesselStock_Guid AND VSL.Deleted = False \r\n                INNER JOIN [JobLinkVessel] JLV ON VSL.LocalGuid = JLV.VesselStockLocation_Guid AND JLV.Deleted = False\r\n                LEFT JOIN [Product] P ON P.ServerID = VS.ProductKey\r\n\t\t\t\tLEFT JOIN (\r\n\t\t\t\t\tSELECT MAX(VU2.LocalID) as FirstID, VU2.VesselStock_Guid, ModifiedLocally\r\n\t\t\t\t\tFROM VesselUsage VU2\r\n\t\t\t\t\tWHERE VU2.Deleted = False\r\n\t\t\t\t\tGROUP BY VU2.VesselStock_Guid\r\n\t\t\t\t) FVU ON FVU.VesselStock_Guid = VS.LocalGuid\r\n\t\t\t\tLEFT JOIN VesselUsage FVU2 on FVU.FirstID = FVU2.LocalID\r\n                LEFT JOIN (\r\n\t                SELECT ROUND(IFNULL(SUM(CASE WHEN InOutKey = 1 THEN Amount ELSE Amount * -1 END),0),2) AS Amount, VesselStock_Guid, max(ModifiedLocally) AS 'ModifiedLocally'\r\n\t                FROM VesselUsage\r\n\t                WHERE Deleted = False\r\n\t                GROUP BY VesselStock_Guid\r\n                ) VU ON VU.VesselStock_Guid = VS.LocalGuid\r\n                LEFT JOIN (\r\n\t\t\t\t\tSELECT MAX(VU3.LocalID) as LastID, VU3.VesselStock_Guid\r\n\t\t\t\t\tFROM VesselUsage VU3\r\n\t\t\t\t\tWHERE VU3.Deleted = False\r\n\t\t\t\t\tGROUP BY VU3.VesselStock_Guid\r\n\t\t\t\t) LVU ON LVU.VesselStock_Guid = VS.LocalGuid\r\n\t\t\t\tLEFT JOIN VesselUsage LVU2 on LVU.LastID = LVU2.LocalID\r\n                LEFT JOIN VesselStockLocation PVSL ON PVSL.LocalID = (\r\n                    SELECT MAX(IV.LocalID) AS LocalID\r\n                    FROM VesselStockLocation IV\r\n                    WHERE IV.VesselStockLocationTypeKey <> 8\r\n                    AND IV.Deleted = False\r\n                    AND IV.VesselStock_Guid = VS.localGuid\r\n                    AND IV.LocalID < VSL.LocalID\r\n                )\r\n                WHERE VS.Deleted = False \r\n\t\t                AND VSL.VesselStockLocationTypeKey IN (12, 14, 17)\r\n\t\t                AND JLV.ClientRefrigerantJob_Guid = '{0}'\r\n                GROUP BY VS.LocalGuid                          \r\n            ", jobGuid);
        }

        /// <summary>
        /// Same shape as ListOfQuickExchangeTransferQuery, but limited to type keys 12 and 14 and
        /// without the previous-location column.
        /// </summary>
        public static string ListOfExchangeTransferQuery(System.Guid jobGuid)
        {
            // Here FVU takes the lowest LocalID, so FVU2 is the earliest non-deleted usage. With
            // usages 4 (10 in) and 6 (2 out), a type-12 row reports CurrentWeight and
            // CollectAmount 10, while a type-14 row reports the net 8. ModifiedLocally comes from
            // the JobLinkVessel row alone.
            return string.Format(
                     "\r\n                SELECT\tVS.LocalGuid AS 'VesselStock_Guid',\r\n                        VS.CylinderNumber,\r\n\t\t                VS.ServerID,\r\n\t\t                VS.Capacity,\r\n\t\t                IFNULL(P.ProductName, '') AS 'Product',\r\n\t\t\t\t\t\tIFNULL(VSL.Reference, '') AS 'Reference', -- will give reference linked to JobLinkVessel action\r\n\t\t                VSL.VesselStockLocationTypeKey,\r\n\t\t                CASE WHEN VSL.VesselStockLocationTypeKey = 14 THEN IFNULL(VU.Amount, 0) ELSE IFNULL(FVU2.Amount, 0) END AS 'CurrentWeight', -- either give full current weight (with history), or Initial fill weight (when collected)\r\n\t\t\t\t\t\tCASE WHEN VSL.VesselStockLocationTypeKey = 14 THEN 0 ELSE IFNULL(FVU2.Amount, 0) END AS 'CollectAmount', \r\n\t\t\t\t\t\tCASE WHEN VSL.VesselStockLocationTypeKey = 14 THEN 0 ELSE IFNULL(FVU2.InOutKey, 0) END AS 'CollectInOutKey', \r\n\t\t\t\t\t\tCASE WHEN VSL.VesselStockLocationTypeKey = 14 THEN 0 ELSE IFNULL(FVU2.Purity, 0) END AS 'CollectPurity', \r\n\t\t\t\t\t\tCASE WHEN VSL.VesselStockLocationTypeKey = 14 THEN 0 ELSE IFNULL(FVU2.ProductKey, 0) END AS 'CollectProductKey', \r\n\t\t\t\t\t\tCASE WHEN VSL.VesselStockLocationTypeKey = 14 THEN 0 ELSE IFNULL(FVU2.LocalID, 0) END AS 'CollectLocalID', \r\n\t\t                JLV.ModifiedLocally,\r\n\t\t\t\t\t\tVSL.LocalID AS OrderID\r\n                FROM [VesselStock] VS \r\n                INNER JOIN [VesselStockLocation] VSL ON VS.LocalGuid = VSL.VesselStock_Guid AND VSL.Deleted = False \r\n                INNER JOIN [JobLinkVessel] JLV ON VSL.LocalGuid = JLV.VesselStockLocation_Guid AND JLV.Deleted = False\r\n                LEFT JOIN [Product] P ON P.ServerID = VS.ProductKey\r\n\t\t\t\tLEFT JOIN (\r\n\t\t\t\t\tSELECT MIN(VU2.LocalID) as FirstID, VU2.VesselStock_Guid\r\n\t\t\t\t\tFROM VesselUsage VU2\r\n\t\t\t\t\tWHERE VU2.Deleted = False\r\n\t\t\t\t\tGROUP BY VU2.VesselStock_Guid\r\n\t\t\t\t) FVU ON FVU.VesselStock_Guid = VS.LocalGuid\r\n\t\t\t\tLEFT JOIN VesselUsage FVU2 on FVU.FirstID = FVU2.LocalID\r\n                LEFT JOIN (\r\n\t                SELECT ROUND(IFNULL(SUM(CASE WHEN InOutKey = 1 THEN Amount ELSE Amount * -1 END),0),2) AS Amount, VesselStock_Guid, max(ModifiedLocally) AS 'ModifiedLocally'\r\n\t                FROM VesselUsage\r\n\t                WHERE Deleted = False\r\n\t                GROUP BY VesselStock_Guid\r\n                ) VU ON VU.VesselStock_Guid = VS.LocalGuid\r\n                LEFT JOIN (\r\n\t\t\t\t\tSELECT MAX(VU3.LocalID) as LastID, VU3.VesselStock_Guid\r\n\t\t\t\t\tFROM VesselUsage VU3\r\n\t\t\t\t\tWHERE VU3.Deleted = False\r\n\t\t\t\t\tGROUP BY VU3.VesselStock_Guid\r\n\t\t\t\t) LVU ON LVU.VesselStock_Guid = VS.LocalGuid\r\n\t\t\t\tLEFT JOIN VesselUsage LVU2 on LVU.LastID = LVU2.LocalID\r\n                WHERE VS.Deleted = False \r\n\t\t                AND VSL.VesselStockLocationTypeKey IN (12, 14)\r\n\t\t                AND JLV.ClientRefrigerantJob_Guid = '{0}'\r\n                GROUP BY VS.LocalGuid                          \r\n            ", jobGuid);
        }



    }
}
