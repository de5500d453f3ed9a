/*
 * Builds JSON request bodies, returned as strings, that describe refrigerant cylinder and job work
 * for the external system behind IExternalPayload. Each method first stores the passed IGTO in the
 * shared GTO field. It then reads the active logon, the non-deleted engineer record and job or
 * stock data through GTO, and assembles Newtonsoft.Json objects. The two job methods build
 * separate arrays of order items (disposals, recoveries, removals, deposits, LOS, pickups,
 * exchanges) and concatenate them into one OrderItem array under a header of job, customer and
 * technician fields. A failure inside a builder is wrapped, published on MessagingCenter as
 * "OnError", and the method returns the text of an empty JSON object instead of throwing.
 */
namespace Galdevio.Mobile.GTO.Models.ExternalComms
{
    using Galdevio.Mobile.GTO.Data.Models;
    using Galdevio.Mobile.GTO.Data.Models.OtherTables;
    using Galdevio.Mobile.GTO.Helpers;
    using Galdevio.Mobile.GTO.Interfaces;
    using Galdevio.Mobile.GTO.Interfaces.ICore;
    using Galdevio.Mobile.GTO.Models.Core;
    using Galdevio.Mobile.GTO.Models.Groups;
    using Galdevio.Mobile.GTO.Models.Stock;
    using Galdevio.Mobile.GTO.ViewModels;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Linq.Expressions;
    using System.Threading.Tasks;
    using Xamarin.Forms;

    /// <summary>
    /// Each public method returns a JSON string and reports its own errors instead of throwing, so
    /// callers must treat "{}" as the failure result.
    /// </summary>
    public class ExternalCommsSolmeTecPayload : IExternalPayload
    {
        /// <summary>
        /// Set from the gTO argument at the start of every public method and read by the database
        /// calls and helpers later in that same call; a second call on the same instance replaces
        /// it.
        /// </summary>
        IGTO GTO;

        /// <summary>
        /// Builds the body for a single cylinder pickup. The customer account and store code come
        /// from the location the cylinder held just before its current one, so the cylinder needs
        /// at least two location records and the earlier one must carry a Location.
        /// </summary>
        public async Task<string> CylinderPayload(VesselStockCore data, IExternalAuth auth, IGTO gTO)
        {
            // Stored before anything else because the database lookups below go through the field.
            GTO = gTO;
            // Starts empty so that if anything in the try fails, the method still returns the text
            // of an empty object.
            JObject Payload = new JObject();

            try
            {
                // The previous location is the entry one place before the current location in the
                // list. Example: with records [A, B, C] and C current, IndexOf returns 2 and B at
                // index 1 is taken. With a single record the count test fails and previousLocation
                // is null.
                var previousLocation = data.VesselStockLocationsCore.Count > 1 ? data.VesselStockLocationsCore[data.VesselStockLocationsCore.IndexOf(data.GetCurrentLocation()) - 1] : null;

                // A missing earlier record and one without a Location both end here. The exception
                // is caught below, so the caller receives "{}" and an OnError message rather than
                // an exception.
                if (previousLocation == null || previousLocation.Location == null)
                {
                    throw new InvalidDataException("Attempting to Create Cylinder Payload when the Cyliner didn't originate from Customer JobSite");
                }

                // The active logon supplies the user name that auth turns into the Technician id.
                var logon = await GTO.LogonDatabase.GetActiveItemAsync();
                // Takes the engineer record that Get returns for the non-deleted filter; its FGas
                // value becomes LocationId.
                var engineer = GTO.Database.Get<EngineerData>(x => !x.Deleted);
                // The customer is the end customer of the earlier location, not of the current
                // one, matched by local GUID.
                var customer = GTO.Database.Get<EndCustomer>(x => x.LocalGuid.Equals(previousLocation.Location.EndCustomer_Guid));
                // CompletedDate is today's date in UTC, formatted yyyy-MM-dd. AccountId falls back
                // to "Unknown" and SiteId to an empty string when missing. WorkOrder is always
                // empty, and OrderItem holds exactly one Pickup entry with this cylinder's serial
                // number and capacity.
                Payload = new JObject(
                    new JProperty("LocationId", engineer.FGas),
                    new JProperty("CompletedDate", DateTime.UtcNow.ToString("yyyy-MM-dd")),
                    new JProperty("AccountId", customer.AccountCode ?? "Unknown"),
                    new JProperty("SiteId", previousLocation?.Location?.StoreCode ?? ""),
                    new JProperty("Technician", await auth.GetUserId(logon.UserName)),
                    new JProperty("WorkOrder", string.Empty),
                    new JProperty("OrderItem", new JArray(new JObject(
                        new JProperty("Service", "Pickup"),
                        new JProperty("SerialNumber", data.VesselStock.CylinderNumber),
                        new JProperty("Capacity", data.VesselStock.Capacity)
                        )))
                    );
            }
            catch (Exception ex)
            {
                // The original exception is kept as the inner exception for whatever listens for
                // "OnError". Payload is still the empty object because the assignment above never
                // completed.
                MessagingCenter.Send<object, Exception>(this, "OnError", new Exception("Payload JSON Creator - SolmeTec Cylinder", ex));
            }

            // Returns either the full payload or "{}"; the caller can tell them apart only by
            // content.
            return Payload.ToString();
        }

        /// <summary>
        /// Builds the full job body in this order: header lookups, linked stock cores, the Disposal
        /// and Recovery arrays, per-cylinder usages split into LOS and REMOVE groups, Deposit,
        /// Pickup and Exchange items, and finally the header object wrapping all order items. Each
        /// section that can fail wraps its exception with a stage label and rethrows it to the
        /// single outer catch, so one failing section makes the whole method return "{}".
        /// </summary>
        public async Task<string> JobPayload(JobCore data, IExternalAuth auth, IEquipmentCore equipmentCore, IGTO gTO, IExternalCommsAccess externalCommsAccess)
        {
            GTO = gTO;
            JObject Payload = new JObject();

            try
            {
                // Logon, technician id and engineer are read once and used only in the header at
                // the end.
                var logon = await GTO.LogonDatabase.GetActiveItemAsync();
                var userId = await auth.GetUserId(logon.UserName);
                var engineer = GTO.Database.Get<EngineerData>(x => !x.Deleted);

                // Stock records linked to this job; they feed Disposal, Deposits, Pickup and the
                // customer-location test in losData.
                var stock = VesselStockCore.GetStockLinkedToJob(data.Job.LocalGuid, GTO);

                // Cylinder numbers currently in the fleet stock groups; losData treats any usage
                // cylinder outside this list as LOS.
                List<CylinderGroup> currentFleetCylinderNumbers = GTO.Database.GetList<CylinderGroup>(VesselStockCore.ListOfCFMGroups_InStock_Query);

                // Each linked stock record is loaded into a full VesselStockCore through InitAsync
                // and the results are awaited. This lets every later filter call
                // GetCurrentLocation and read VesselStock and Product.
                var s = await stock.SelectAsync(async x => { return await VesselStockCore.InitAsync(x.LocalGuid, GTO, equipmentCore); });
                var JLVCore = s;

                // Each array starts empty and is replaced wholesale by its section; a section that
                // throws propagates out, so no partly built array reaches OrderItem.
                var Disposal = new JArray();
                var Recovery = new JArray();
                var Deposits = new JArray();
                var Pickup = new JArray();

                #region Disposal
                try
                {
                    // Only disposable cylinders whose current location type key equals 10 are
                    // counted. They are grouped by product name (empty when Product is null) and
                    // capacity, and each group becomes one Disposable item whose Quantity is the
                    // group size. Example: three cylinders of one product with capacity 9 and one
                    // with capacity 12 give two items, with Quantity 3 and 1. Refrigerant is the
                    // ProductKey of the group's first cylinder.
                    Disposal = new JArray(JLVCore.Where(x => x.VesselStock.IsDisposable).Where(x => x.GetCurrentLocation().VesselStockLocation.VesselStockLocationTypeKey.Equals(10)).GroupBy(g => new { ProductName = g.Product?.ProductName ?? string.Empty,
                                                                                                                                                                                g.VesselStock.Capacity})
                        .Select(z => new CylinderGroup { Product = z.Key.ProductName,
                                                         Quantity = z.Count(),
                                                         Capacity = z.Key.Capacity,
                                                         CoreCylinders = z.Select(w => w).ToList() })
                        .Select(x => new JObject(
                             new JProperty("Service", "Disposable"),
                             new JProperty("Refrigerant", x.CoreCylinders.First().VesselStock.ProductKey),
                             new JProperty("Quantity", x.Quantity),
                             new JProperty("Capacity", x.Capacity),
                             new JProperty("Price", 0))));
                }
                catch (Exception e)
                {
                    // Stage label for the Disposal section; the inner exception carries the actual
                    // failure.
                    throw new Exception("Sales JArray", e);
                }

                #endregion

                #region Recovery & Tank Service
                // The Union below appends one item for each non-Cylinder link that has no
                // non-deleted usage, so such links are still reported. These items have no Weight,
                // Purity or Cylinders, and carry Refrigerant only when the equipment's own
                // ProductKey is non-zero. The two halves cover disjoint sets of links, since one
                // needs at least one non-deleted usage and the other none.
                try
                {
                    // Covers every equipment link whose type is not Cylinder; the one-element All
                    // test equals a not-equal check. Non-deleted usages within a link are grouped
                    // by ProductKey, so one link can yield several items. Example: usages of
                    // product 7 with ActualAmount 2.5 and 1.5, plus one of product 9 with 3, give
                    // two items with Weight 4 and 3. Each item carries its group's highest Purity
                    // and lists its usages under Cylinders. TankToReUseServ equipment is labelled
                    // Tank Service and all other types Recovery.
                    Recovery = new JArray(data.JobEquipmentLinks.Where(l => ((new int[] { (int)Enums.EquipmentType.Cylinder }).All(z => z != l.Equipment.Equipment.EquipmentTypeKey)))
                                                                .SelectMany(link => link.VesselUsages.Where(x => !x.Deleted)
                                                                                                     .GroupBy(u => u.ProductKey)
                                                                                                     .Select(u => new { ProductKey = u.Key,
                                                                                                                        Weight = u.Sum(i => i.ActualAmount),
                                                                                                                        Purity = u.Max(i => i.Purity),
                                                                                                                        Cylinders = u.Select(x => x)
                                                                                                                        }),
                                                        (link, usage) => new { Equipment = link.Equipment,
                                                                               Usages = usage
                                                                             })
                    .Select(x => new JObject(
                             new JProperty("Service", (x.Equipment.Equipment.EquipmentTypeKey == (int)Enums.EquipmentType.TankToReUseServ) ? "Tank Service" : "Recovery"),
                             new JProperty("Refrigerant", x.Usages.ProductKey),
                             new JProperty("Weight", x.Usages.Weight),
                             new JProperty("SerialNumber", x.Equipment.Equipment.SerialNumber),
                             new JProperty("UnitId", x.Equipment.Equipment.DecommissionId),
                             new JProperty("Description", x.Equipment.Equipment.Area),
                             new JProperty("Make", x.Equipment.Equipment.Make),
                             new JProperty("Model", x.Equipment.Equipment.Model),
                             new JProperty("EquipmentType", x.Equipment.EquipmentType.EquipmentTypeName),
                             new JProperty("Purity", x.Usages.Purity),
                             new JProperty("Quantity", 1),
                             new JProperty("Price", 0),
                             new JProperty("Capacity", x.Equipment.Equipment.Charge),
                             new JProperty("Name", x.Equipment.Equipment.EquipmentName),
                             new JProperty("EquipmentID", x.Equipment.Equipment.ServerID),
                             new JProperty("Cylinders", new JArray(x.Usages.Cylinders.Select(c => new JObject(
                                                                                                 new JProperty("CylinderNumber", c.CylinderNumber),
                                                                                                 new JProperty("Refrigerant", c.ProductKey),
                                                                                                 new JProperty("Weight", c.ActualAmount),
                                                                                                 new JProperty("Purity", c.Purity),
                                                                                                 new JProperty("InCylinderStock", !c.VesselStock_Guid.Equals(Guid.Empty))))))
                             ))
                        .Union(data.JobEquipmentLinks.Where(jel => ((new int[] { (int)Enums.EquipmentType.Cylinder }).All(z => z != jel.Equipment.Equipment.EquipmentTypeKey)))
                        .Where(jel => jel.VesselUsages.Count(x => !x.Deleted) == 0)
                        .Select(x => new JObject(new[]
                        {
                             new JProperty("Service", (x.Equipment.Equipment.EquipmentTypeKey == (int)Enums.EquipmentType.TankToReUseServ) ? "Tank Service" : "Recovery"),
                             new JProperty("SerialNumber", x.Equipment.Equipment.SerialNumber),
                             new JProperty("UnitId", x.Equipment.Equipment.DecommissionId),
                             new JProperty("Description", x.Equipment.Equipment.Area),
                             new JProperty("Make", x.Equipment.Equipment.Make),
                             new JProperty("Model", x.Equipment.Equipment.Model),
                             new JProperty("EquipmentType", x.Equipment.EquipmentType.EquipmentTypeName),
                             new JProperty("Capacity", x.Equipment.Equipment.Charge),
                             new JProperty("Name", x.Equipment.Equipment.EquipmentName),
                             new JProperty("EquipmentID", x.Equipment.Equipment.ServerID),
                             new JProperty("Quantity", 1),
                             new JProperty("Price", 0) }.Concat(x.Equipment.Equipment.ProductKey != 0 ? new object[] { new JProperty("Refrigerant", x.Equipment.Equipment.ProductKey) } : new object[0]))))
                        );
                }
                catch (Exception e)
                {
                    // Stage label for the Recovery and Tank Service section.
                    throw new Exception("Grouped Recoveries", e);
                }

                #endregion

                // Unlike Recovery, this takes usages from every link, Cylinder type included.
                // Non-deleted usages within a link are grouped by cylinder number, and each usage
                // is rebuilt as its own single-usage copy of the link through InitCopy. The
                // rebuilt usage keeps its own Amount, InOutKey and VesselStock_Guid but takes the
                // group's ProductKey (from its last usage) and highest Purity. Example: cylinder
                // C1 used twice on one link at purity 95 and 98 yields two copies, both with
                // Purity 98. The query is deferred, so InitCopy runs again on each enumeration.
                var usages = data.JobEquipmentLinks.SelectMany(link => link.VesselUsages.Where(x => !x.Deleted)
                                                                                         .GroupBy(u => u.CylinderNumber)
                                                                                         .Select(u => new
                                                                                         {
                                                                                             ProductKey = u.Last()?.ProductKey ?? 0,
                                                                                             Purity = u.Max(i => i.Purity),
                                                                                             WeightCylinderDirection = u.Select(x => new { x.CylinderNumber, x.Amount, x.InOutKey, x.VesselStock_Guid })
                                                                                         }),
                                                    (link, usage) => new
                                                    {
                                                        JobEquipmentLinkCore = link,
                                                        Usages = usage
                                                    })
                                                .SelectMany(x => x.Usages.WeightCylinderDirection,
                                                            (x, y) => JobEquipmentLinkCore.InitCopy(x.JobEquipmentLinkCore.JobEquipmentLink.ClientRefrigerantJob_Guid,
                                                                                                    x.JobEquipmentLinkCore.JobEquipmentLink,
                                                                                                    x.JobEquipmentLinkCore.LeakDetected,
                                                                                                    x.JobEquipmentLinkCore.Equipment,
                                                                                                    new List<VesselUsage> { new VesselUsage { CylinderNumber = y.CylinderNumber,
                                                                                                                                              ProductKey = x.Usages.ProductKey,
                                                                                                                                              Purity = x.Usages.Purity,
                                                                                                                                              Amount = y.Amount,
                                                                                                                                              InOutKey = y.InOutKey,
                                                                                                                                              VesselStock_Guid = y.VesselStock_Guid
                                                                                                    }},
                                                                                                    engineer,
                                                                                                    GTO));

                // A usage counts as LOS when its cylinder number matches, ignoring case, a linked
                // stock cylinder currently at a Customer location, or when its upper-cased number
                // is absent from the fleet list. Only the usage side is upper-cased in the fleet
                // test, so a fleet entry matches only if it is stored in upper case. This query is
                // deferred and is re-evaluated each time it is enumerated.
                var losData = usages.SelectMany(x => x.VesselUsages).Where(x => JLVCore.Where(v => v.GetCurrentLocation().VesselStockLocation.VesselStockLocationTypeKey.Equals((int)Enums.VesselStockLocationType.Customer))
                                                                                       .Any(v => v.VesselStock.CylinderNumber.ToUpper().Equals(x.CylinderNumber.ToUpper())) ||
                                                                           currentFleetCylinderNumbers.All(z => z.CylinderNumber != x.CylinderNumber.ToUpper()));

                // The complement of losData: every rebuilt usage whose cylinder number, ignoring
                // case, appears in no LOS usage. Because losData is deferred, the All check
                // re-evaluates it for each usage tested.
                var EquipmentUW = usages.SelectMany(x => x.VesselUsages).Where(x => losData.All(d => d.CylinderNumber.ToUpper() != x.CylinderNumber.ToUpper()));

                // A usage's purity band is the first ceiling of 89.9, 96.9 and 100 that is at
                // least its purity rounded to one decimal. For example, 89.94 gives "<90", 96.94
                // gives "90-96.9" and 96.96, rounding to 97.0, gives "97+". A purity above 100
                // finds no ceiling, so FirstOrDefault returns 0 and the label is "<90". Each
                // product-and-band group sums its ActualAmount, and groups totalling zero or less
                // are dropped before becoming LOS items with that total as Quantity.
                var losDataGroup = new JArray(losData.GroupBy(x => new { x.ProductKey,
                                                                         PurityRange = new double[] { 89.9, 96.9, 100 }
                                                                                        .FirstOrDefault(ceiling => ceiling >= Math.Round(x.Purity, 1))
                                                                })
                                                     .Select(x => new { x.Key.ProductKey,
                                                                        Weight = x.Sum(u => u.ActualAmount),
                                                                        PurityRange = x.Key.PurityRange == 100 ? "97+" : x.Key.PurityRange == 96.9 ? "90-96.9" : "<90",
                                                                        Cylinders = x.Select(c => c)
                                                     }).Where(x => x.Weight > 0)
                                                     .Select(x => new JObject(new[]
                                                     {
                                                         new JProperty("Service", "LOS"),
                                                         new JProperty("Refrigerant", x.ProductKey),
                                                         new JProperty("Quantity", x.Weight),
                                                         new JProperty("Purity", x.PurityRange),
                                                         new JProperty("Description", string.Empty),
                                                         new JProperty("Cylinders", new JArray(x.Cylinders.Select(c => new JObject(
                                                                                                                     new JProperty("CylinderNumber", c.CylinderNumber),
                                                                                                                     new JProperty("Refrigerant", c.ProductKey),
                                                                                                                     new JProperty("Weight", c.ActualAmount),
                                                                                                                     new JProperty("Purity", c.Purity),
                                                                                                                     new JProperty("InCylinderStock", !c.VesselStock_Guid.Equals(Guid.Empty))))))
                                                     })));

                // The same product-and-band grouping for the non-LOS usages, kept as plain objects
                // so they can merge with the exchange collections before any JSON is built. The
                // Weight filter applies to each group before that merge.
                var UW = EquipmentUW.GroupBy(x => new { x.ProductKey,
                                                        PurityRange = new double[] { 89.9, 96.9, 100 }
                                                                      .FirstOrDefault(ceiling => ceiling >= Math.Round(x.Purity, 1))
                                             })
                                    .Select(x => new { x.Key.ProductKey,
                                                       Weight = x.Sum(u => u.ActualAmount),
                                                       PurityRange = x.Key.PurityRange == 100 ? "97+" : x.Key.PurityRange == 96.9 ? "90-96.9" : "<90",
                                                       Cylinders = x.Select(c => c)
                                    }).Where(x => x.Weight > 0);

                // Exchange matchups for this job are read from the database and paired by the
                // static matcher; each pair may have a give cylinder, a collect cylinder or both.
                var exchanges = SellTransferListViewModel.MatchExchangeCylinders(GTO.Database.GetList<CylinderExchangeMatchup>(VesselStockCore.ListOfExchangeTransferQuery(data.Job.LocalGuid)));

                // Collected cylinders are grouped by collect product and the same purity bands,
                // summing CollectAmount. A collect with CollectLocalID of zero or less still adds
                // to Weight but is left out of Cylinders. Example: two collects of product 5 at
                // purity 98 with amounts 4 and 6, one having CollectLocalID 0, give Weight 10 with
                // one listed cylinder. Complete pairs and collect-only pairs are both counted
                // here.
                var URP = exchanges.Where(x => x.CollectCylinder != null).GroupBy(x => new { ProductKey = x.CollectCylinder.CollectProductKey,
                                                                                            PurityRange = new double[] { 89.9, 96.9, 100 }
                                                                                                          .FirstOrDefault(ceiling => ceiling >= Math.Round(x.CollectCylinder.CollectPurity, 1))
                                                                                })
                                   .Select(x => new { x.Key.ProductKey,
                                                      Weight = x.Sum(u => u.CollectCylinder.CollectAmount),
                                                      PurityRange = x.Key.PurityRange == 100 ? "97+" : x.Key.PurityRange == 96.9 ? "90-96.9" : "<90",
                                                      Cylinders = x.Select(u => u.CollectCylinder.CollectLocalID > 0 ? new VesselUsage { CylinderNumber = u.CollectCylinder.CylinderNumber,
                                                                                                                                         ProductKey = u.CollectCylinder.CollectProductKey,
                                                                                                                                         Amount = u.CollectCylinder.CollectAmount,
                                                                                                                                         InOutKey = u.CollectCylinder.CollectInOutKey,
                                                                                                                                         Purity = u.CollectCylinder.CollectPurity,
                                                                                                                                         VesselStock_Guid = u.CollectCylinder.VesselStock_Guid
                                                                                                                   } : null).Where(c => c != null)
                                   }).Where(x => x.Weight > 0);

                // UW and URP share the same anonymous shape, so Union accepts them, and the
                // GroupBy then merges any product and band present in both. Example: UW product 5
                // "97+" weight 3 and URP product 5 "97+" weight 2 become one REMOVE item with
                // Quantity 5, with both cylinder lists concatenated.
                var usagesRemove = new JArray(UW.Union(URP).GroupBy(x => new { x.ProductKey, x.PurityRange })
                                                           .Select(x => new { x.Key.ProductKey,
                                                                              x.Key.PurityRange,
                                                                              Weight = x.Sum(u => u.Weight),
                                                                              Cylinders = x.SelectMany(c => c.Cylinders)
                                                           })
                                                           .Select(x => new JObject(new[]
                                                           {
                                                               new JProperty("Service", "REMOVE"),
                                                               new JProperty("Refrigerant", x.ProductKey),
                                                               new JProperty("Quantity", x.Weight),
                                                               new JProperty("Purity", x.PurityRange),
                                                               new JProperty("Description", string.Empty),
                                                               new JProperty("Cylinders", new JArray(x.Cylinders.Select(c => new JObject(
                                                                                                                   new JProperty("CylinderNumber", c.CylinderNumber),
                                                                                                                   new JProperty("Refrigerant", c.ProductKey),
                                                                                                                   new JProperty("Weight", c.ActualAmount),
                                                                                                                   new JProperty("Purity", c.Purity),
                                                                                                                   new JProperty("InCylinderStock", !c.VesselStock_Guid.Equals(Guid.Empty))))))
                                                           })));

                #region Deposits
                try
                {
                    // Every linked stock cylinder now at a Customer location becomes a Deposit
                    // item with its serial number and capacity. The same location test feeds
                    // losData, so usages on these cylinders are reported as LOS.
                    Deposits = new JArray(JLVCore.Where(x => x.GetCurrentLocation().VesselStockLocation.VesselStockLocationTypeKey.Equals((int)Enums.VesselStockLocationType.Customer))
                                                 .Select(x => new JObject(
                                                     new JProperty("Service", "Deposit"),
                                                     new JProperty("SerialNumber", x.VesselStock.CylinderNumber),
                                                     new JProperty("Description", string.Empty),
                                                     new JProperty("Capacity", x.VesselStock.Capacity))
                                                 ));
                }
                catch (Exception e)
                {
                    // Stage label for the Deposits section.
                    throw new Exception("Deposits", e);
                }
                #endregion
                #region Pickup
                try
                {
                    // Linked stock cylinders whose current location type is InTransitMatchUp
                    // become Pickup items.
                    Pickup = new JArray(JLVCore.Where(x => x.GetCurrentLocation().VesselStockLocation.VesselStockLocationTypeKey.Equals((int)Enums.VesselStockLocationType.InTransitMatchUp))
                                               .Select(x => new JObject(
                                                                new JProperty("Service", "Pickup"),
                                                                new JProperty("SerialNumber", x.VesselStock.CylinderNumber),
                                                                new JProperty("Capacity", x.VesselStock.Capacity)))
                    );
                }
                catch (Exception e)
                {
                    throw new Exception("Pickup", e);
                }

                #endregion
                // Only pairs with both a give and a collect cylinder become Exchange items.
                // Product, weight and purity come from the collect side, and the description from
                // the give cylinder's reference, or empty. Give-only pairs produce no item in this
                // method.
                var Exchanges = new JArray(exchanges.Where(x => x.GiveCylinder != null && x.CollectCylinder != null).Select(x => new JObject(
                    new JProperty("Service", "Exchange"),
                    new JProperty("SerialDeposit", x.GiveCylinder.CylinderNumber),
                    new JProperty("SerialPickup", x.CollectCylinder.CylinderNumber),
                    new JProperty("Capacity", x.CollectCylinder.Capacity),
                    new JProperty("Refrigerant", x.CollectCylinder.CollectProductKey),
                    new JProperty("Weight", x.CollectCylinder.CollectAmount),
                    new JProperty("Purity", x.CollectCylinder.CollectPurity),
                    new JProperty("Description", x.GiveCylinder.Reference ?? string.Empty)
                )));


                // The constructor copies the Disposal items into a new array, and each Merge
                // appends a later array using Newtonsoft's default concatenation. This fixes the
                // item order as Disposal, Recovery, REMOVE, Deposit, LOS, Pickup, Exchange.
                var OrderItem = new JArray(Disposal);
                OrderItem.Merge(Recovery);
                OrderItem.Merge(usagesRemove);
                OrderItem.Merge(Deposits);
                OrderItem.Merge(losDataGroup);
                OrderItem.Merge(Pickup);
                OrderItem.Merge(Exchanges);

                // WorkOrder joins the server id with the part of ClientWorkOrderNumber after its
                // first hyphen. Example: ServerID 123 and "AB-4567" give "123-4567". With no
                // hyphen, IndexOf returns -1, the substring starts at 0, and the whole number is
                // used.
                try
                {
                    // StartDate and CompletedDate are the stored UTC times converted to local
                    // dates as yyyy-MM-dd. When a time was never set (DateTime.MinValue), the
                    // current local time is used in the sortable "s" format, which includes the
                    // time of day. AccountId and SiteId come from the job's own location and
                    // customer.
                    Payload = new JObject(
                        new JProperty("FSID", data.Job.ClientWorkOrderNumber),
                        new JProperty("StartDate", data.Job.DateOnSiteUTC != DateTime.MinValue ? data.Job.DateOnSiteUTC.ToLocalTime().ToString("yyyy-MM-dd") : DateTime.Now.ToString("s")),
                        new JProperty("CompletedDate", data.Job.DateCompletedUTC != DateTime.MinValue ? data.Job.DateCompletedUTC.ToLocalTime().ToString("yyyy-MM-dd") : DateTime.Now.ToString("s")),
                        new JProperty("AccountId", data.Location.Customer.Customer.AccountCode),
                        new JProperty("SiteId", data.Location.Location.StoreCode),
                        new JProperty("LocationId", engineer.FGas),
                        new JProperty("Technician", userId),
                        new JProperty("Notes", data.Job.Comments ?? string.Empty),
                        new JProperty("WorkOrder", $"{data.Job.ServerID}-{data.Job.ClientWorkOrderNumber.Substring(data.Job.ClientWorkOrderNumber.IndexOf("-") + 1)}"),
                        new JProperty("OrderItem", OrderItem)
                        );
                }
                catch (Exception e)
                {
                    // Stage label for the header; a null reference among the header fields is
                    // wrapped here.
                    throw new Exception("JObject culmination grouping", e);
                }
                // Success path; the outer catch below is the only other exit.
                return Payload.ToString();
            }
            catch (Exception ex)
            {
                // Every stage wrapper ends here, nested one level inside this message. Payload is
                // assigned only as the last step, so it is still empty and the caller receives
                // "{}".
                MessagingCenter.Send<object, Exception>(this, "OnError", new Exception("Payload JSON Creator - SolmeTec Job", ex));
                return Payload.ToString();
            }
        }

        /// <summary>
        /// Builds the same job body as JobPayload, but exchange pairs come from the quick-exchange
        /// view model and are reported in finer detail. Give-only pairs become Deposits, and
        /// collect-only pairs become Pickup or NewPickup items depending on where the collected
        /// cylinder was before. OrderItem gains a NewPickup block. The LOS test checks each usage's
        /// stock GUID instead of the fleet list.
        /// </summary>
        public async Task<string> JobPayloadWithQuickExchange(JobCore data, IExternalAuth auth, IEquipmentCore equipmentCore, IGTO gTO, IExternalCommsAccess externalCommsAccess)
        {
            // Set first; the view model built below receives the same instance directly.
            GTO = gTO;
            JObject Payload = new JObject();

            try
            {
                var logon = await GTO.LogonDatabase.GetActiveItemAsync();
                var userId = await auth.GetUserId(logon.UserName);
                var engineer = GTO.Database.Get<EngineerData>(x => !x.Deleted);

                var stock = VesselStockCore.GetStockLinkedToJob(data.Job.LocalGuid, GTO);

                // Linked stock is loaded into cores exactly as in JobPayload.
                var s = await stock.SelectAsync(async x => { return await VesselStockCore.InitAsync(x.LocalGuid, GTO, equipmentCore); });
                var JLVCore = s;

                var Disposal = new JArray();
                var Recovery = new JArray();
                var Deposits = new JArray();
                // Holds the NewPickup items, which only this method produces.
                var RPs = new JArray();
                var Pickup = new JArray();

                #region Disposal
                try
                {
                    // Same Disposal grouping as JobPayload: disposable cylinders at location type
                    // key 10, one item per product name and capacity.
                    Disposal = new JArray(JLVCore.Where(x => x.VesselStock.IsDisposable).Where(x => x.GetCurrentLocation().VesselStockLocation.VesselStockLocationTypeKey.Equals(10)).GroupBy(g => new { ProductName = g.Product?.ProductName ?? string.Empty,
                                                                                                                                                                                        g.VesselStock.Capacity })
                        .Select(z => new CylinderGroup { Product = z.Key.ProductName,
                                                         Quantity = z.Count(),
                                                         Capacity = z.Key.Capacity,
                                                         CoreCylinders = z.Select(w => w).ToList()
                        })
                        .Select(x => new JObject(
                             new JProperty("Service", "Disposable"),
                             new JProperty("Refrigerant", x.CoreCylinders.First().VesselStock.ProductKey),
                             new JProperty("Quantity", x.Quantity),
                             new JProperty("Capacity", x.Capacity),
                             new JProperty("Price", 0))));
                }
                catch (Exception e)
                {
                    throw new Exception("Sales JArray", e);
                }

                #endregion

                #region Recovery & Tank Service
                try
                {
                    // Same Recovery and Tank Service items as JobPayload, with usage-less links
                    // appended by the Union.
                    Recovery = new JArray(data.JobEquipmentLinks.Where(l => ((new int[] { (int)Enums.EquipmentType.Cylinder }).All(z => z != l.Equipment.Equipment.EquipmentTypeKey)))
                                                                .SelectMany(link => link.VesselUsages.Where(x => !x.Deleted)
                                                                                                     .GroupBy(u => u.ProductKey)
                                                                                                     .Select(u => new { ProductKey = u.Key,
                                                                                                                        Weight = u.Sum(i => i.ActualAmount),
                                                                                                                        Purity = u.Max(i => i.Purity),
                                                                                                                        Cylinders = u.Select(x => x)
                                                                                                     }),
                                                        (link, usage) => new { Equipment = link.Equipment,
                                                                               Usages = usage
                                                                             })
                    .Select(x => new JObject(
                             new JProperty("Service", (x.Equipment.Equipment.EquipmentTypeKey == (int)Enums.EquipmentType.TankToReUseServ) ? "Tank Service" : "Recovery"),
                             new JProperty("Refrigerant", x.Usages.ProductKey),
                             new JProperty("Weight", x.Usages.Weight),
                             new JProperty("SerialNumber", x.Equipment.Equipment.SerialNumber),
                             new JProperty("UnitId", x.Equipment.Equipment.DecommissionId),
                             new JProperty("Description", x.Equipment.Equipment.Area),
                             new JProperty("Make", x.Equipment.Equipment.Make),
                             new JProperty("Model", x.Equipment.Equipment.Model),
                             new JProperty("EquipmentType", x.Equipment.EquipmentType.EquipmentTypeName),
                             new JProperty("Purity", x.Usages.Purity),
                             new JProperty("Quantity", 1),
                             new JProperty("Price", 0),
                             new JProperty("Capacity", x.Equipment.Equipment.Charge),
                             new JProperty("Name", x.Equipment.Equipment.EquipmentName),
                             new JProperty("EquipmentID", x.Equipment.Equipment.ServerID),
                             new JProperty("Cylinders", new JArray(x.Usages.Cylinders.Select(c => new JObject(
                                                                                                 new JProperty("CylinderNumber", c.CylinderNumber),
                                                                                                 new JProperty("Refrigerant", c.ProductKey),
                                                                                                 new JProperty("Weight", c.ActualAmount),
                                                                                                 new JProperty("Purity", c.Purity),
                                                                                                 new JProperty("InCylinderStock", !c.VesselStock_Guid.Equals(Guid.Empty))))))
                             ))
                        .Union(data.JobEquipmentLinks.Where(jel => ((new int[] { (int)Enums.EquipmentType.Cylinder }).All(z => z != jel.Equipment.Equipment.EquipmentTypeKey)))
                        .Where(jel => jel.VesselUsages.Count(x => !x.Deleted) == 0)
                        .Select(x => new JObject(new[]
                        {
                             new JProperty("Service", (x.Equipment.Equipment.EquipmentTypeKey == (int)Enums.EquipmentType.TankToReUseServ) ? "Tank Service" : "Recovery"),
                             new JProperty("SerialNumber", x.Equipment.Equipment.SerialNumber),
                             new JProperty("UnitId", x.Equipment.Equipment.DecommissionId),
                             new JProperty("Description", x.Equipment.Equipment.Area),
                             new JProperty("Make", x.Equipment.Equipment.Make),
                             new JProperty("Model", x.Equipment.Equipment.Model),
                             new JProperty("EquipmentType", x.Equipment.EquipmentType.EquipmentTypeName),
                             new JProperty("Capacity", x.Equipment.Equipment.Charge),
                             new JProperty("Name", x.Equipment.Equipment.EquipmentName),
                             new JProperty("EquipmentID", x.Equipment.Equipment.ServerID),
                             new JProperty("Quantity", 1),
                             new JProperty("Price", 0) }.Concat(x.Equipment.Equipment.ProductKey != 0 ? new object[] { new JProperty("Refrigerant", x.Equipment.Equipment.ProductKey) } : new object[0]))))
                        );
                }
                catch (Exception e)
                {
                    throw new Exception("Grouped Recoveries", e);
                }

                #endregion

                // Per-cylinder usage copies built as in JobPayload; this query is also deferred
                // and rebuilt on each enumeration.
                var usages = data.JobEquipmentLinks.SelectMany(link => link.VesselUsages.Where(x => !x.Deleted)
                                                                                         .GroupBy(u => u.CylinderNumber)
                                                                                         .Select(u => new
                                                                                         {
                                                                                             ProductKey = u.Last()?.ProductKey ?? 0,
                                                                                             Purity = u.Max(i => i.Purity),
                                                                                             WeightCylinderDirection = u.Select(x => new { x.CylinderNumber, x.Amount, x.InOutKey, x.VesselStock_Guid })
                                                                                         }),
                                                                                   (link, usage) => new
                                                                                   {
                                                                                       JobEquipmentLinkCore = link,
                                                                                       Usages = usage
                                                                                   })
                                                .SelectMany(x => x.Usages.WeightCylinderDirection,
                                                           (x, y) => JobEquipmentLinkCore.InitCopy(x.JobEquipmentLinkCore.JobEquipmentLink.ClientRefrigerantJob_Guid,
                                                                                                   x.JobEquipmentLinkCore.JobEquipmentLink,
                                                                                                   x.JobEquipmentLinkCore.LeakDetected,
                                                                                                   x.JobEquipmentLinkCore.Equipment,
                                                                                                   new List<VesselUsage> { new VesselUsage { CylinderNumber = y.CylinderNumber,
                                                                                                                                             ProductKey = x.Usages.ProductKey,
                                                                                                                                             Purity = x.Usages.Purity,
                                                                                                                                             Amount = y.Amount,
                                                                                                                                             InOutKey = y.InOutKey,
                                                                                                                                             VesselStock_Guid = y.VesselStock_Guid
                                                                                                    }},
                                                                                                    engineer,
                                                                                                    GTO));

                // A usage counts as LOS when its cylinder matches, ignoring case, a linked stock
                // cylinder at a Customer location, or when its VesselStock_Guid is empty, the same
                // test that sets InCylinderStock to false. The fleet list is not consulted, so a
                // usage on a fleet cylinder with an empty stock GUID still goes to LOS.
                var losData = usages.SelectMany(x => x.VesselUsages).Where(x => JLVCore.Where(v => v.GetCurrentLocation().VesselStockLocation.VesselStockLocationTypeKey.Equals((int)Enums.VesselStockLocationType.Customer))
                                                .Any(v => v.VesselStock.CylinderNumber.ToUpper().Equals(x.CylinderNumber.ToUpper())) ||
                                                x.VesselStock_Guid == Guid.Empty);

                // Complement of losData by cylinder number, as in JobPayload.
                var EquipmentUW = usages.SelectMany(x => x.VesselUsages).Where(x => losData.All(d => d.CylinderNumber.ToUpper() != x.CylinderNumber.ToUpper()));

                // LOS items grouped by product and purity band exactly as in JobPayload, including
                // the "<90" label for purities above 100.
                var losDataGroup = new JArray(losData.GroupBy(x => new { x.ProductKey,
                                                                         PurityRange = new double[] { 89.9, 96.9, 100 }
                                                                                        .FirstOrDefault(ceiling => ceiling >= Math.Round(x.Purity, 1))
                                                                })
                                                     .Select(x => new { x.Key.ProductKey,
                                                                        Weight = x.Sum(u => u.ActualAmount),
                                                                        PurityRange = x.Key.PurityRange == 100 ? "97+" : x.Key.PurityRange == 96.9 ? "90-96.9" : "<90",
                                                                        Cylinders = x.Select(c => c)
                                                     }).Where(x => x.Weight > 0)
                                                     .Select(x => new JObject(new[]
                                                     {
                                                         new JProperty("Service", "LOS"),
                                                         new JProperty("Refrigerant", x.ProductKey),
                                                         new JProperty("Quantity", x.Weight),
                                                         new JProperty("Purity", x.PurityRange),
                                                         new JProperty("Description", string.Empty),
                                                         new JProperty("Cylinders", new JArray(x.Cylinders.Select(c => new JObject(
                                                                                                                     new JProperty("CylinderNumber", c.CylinderNumber),
                                                                                                                     new JProperty("Refrigerant", c.ProductKey),
                                                                                                                     new JProperty("Weight", c.ActualAmount),
                                                                                                                     new JProperty("Purity", c.Purity),
                                                                                                                     new JProperty("InCylinderStock", !c.VesselStock_Guid.Equals(Guid.Empty))))))
                                                     })));

                // Non-LOS usage groups, kept unbuilt so they can merge with the quick-exchange
                // collections.
                var UW = EquipmentUW.GroupBy(x => new { x.ProductKey,
                                                        PurityRange = new double[] { 89.9, 96.9, 100 }
                                                                      .FirstOrDefault(ceiling => ceiling >= Math.Round(x.Purity, 1))
                                             })
                                    .Select(x => new { x.Key.ProductKey,
                                                       Weight = x.Sum(u => u.ActualAmount),
                                                       PurityRange = x.Key.PurityRange == 100 ? "97+" : x.Key.PurityRange == 96.9 ? "90-96.9" : "<90",
                                                       Cylinders = x.Select(c => c)
                                    }).Where(x => x.Weight > 0);
                #region QuickExchange

                // Raw exchange matchups for this job, read with the same query JobPayload uses.
                var data1 = GTO.Database.GetList<CylinderExchangeMatchup>(VesselStockCore.ListOfExchangeTransferQuery(data.Job.LocalGuid));
                // Built with the job and location GUIDs and the services passed in; its instance
                // matcher pairs the raw rows instead of the static matcher used by JobPayload.
                SellTransferQuickExchangeListViewModel vm = new SellTransferQuickExchangeListViewModel(data.Job.LocalGuid, data.Job.Location_Guid, gTO, externalCommsAccess, equipmentCore);
                var exchanges = vm.MatchExchangeCylinders(data1);

                // Collected cylinders summed into product and purity-band groups as in JobPayload;
                // a CollectLocalID of zero or less still counts toward Weight but is not listed.
                var URP = exchanges.Where(x => x.CollectCylinder != null).GroupBy(x => new { ProductKey = x.CollectCylinder.CollectProductKey,
                                                                                            PurityRange = new double[] { 89.9, 96.9, 100 }
                                                                                                          .FirstOrDefault(ceiling => ceiling >= Math.Round(x.CollectCylinder.CollectPurity, 1)) 
                                                                                })
                                                            .Select(x => new { x.Key.ProductKey,
                                                                               Weight = x.Sum(u => u.CollectCylinder.CollectAmount),
                                                                               PurityRange = x.Key.PurityRange == 100 ? "97+" : x.Key.PurityRange == 96.9 ? "90-96.9" : "<90",
                                                                               Cylinders = x.Select(u => u.CollectCylinder.CollectLocalID > 0 ? new VesselUsage { CylinderNumber = u.CollectCylinder.CylinderNumber,
                                                                                                                                                                  ProductKey = u.CollectCylinder.CollectProductKey, 
                                                                                                                                                                  Amount = u.CollectCylinder.CollectAmount, 
                                                                                                                                                                  InOutKey = u.CollectCylinder.CollectInOutKey,                    
                                                                                                                                                                  Purity = u.CollectCylinder.CollectPurity, 
                                                                                                                                                                  VesselStock_Guid = u.CollectCylinder.VesselStock_Guid 
                                                                                                                            } : null).Where(c => c != null)
                                                            }).Where(x => x.Weight > 0);

                // Merges UW and URP groups that share product and band into REMOVE items. Listing
                // Weight before PurityRange here does not change the JSON, which names each
                // property explicitly.
                var usagesRemove = new JArray(UW.Union(URP).GroupBy(x => new { x.ProductKey, x.PurityRange })
                                                          .Select(x => new { x.Key.ProductKey, 
                                                                             Weight = x.Sum(u => u.Weight), 
                                                                             x.Key.PurityRange, 
                                                                             Cylinders = x.SelectMany(c => c.Cylinders) 
                                                          })
                                                          .Select(x => new JObject(new[]
                                                          {
                                                              new JProperty("Service", "REMOVE"),
                                                              new JProperty("Refrigerant", x.ProductKey),
                                                              new JProperty("Quantity", x.Weight),
                                                              new JProperty("Purity", x.PurityRange),
                                                              new JProperty("Description", string.Empty),
                                                              new JProperty("Cylinders", new JArray(x.Cylinders.Select(c => new JObject(
                                                                                                                  new JProperty("CylinderNumber", c.CylinderNumber),
                                                                                                                  new JProperty("Refrigerant", c.ProductKey),
                                                                                                                  new JProperty("Weight", c.ActualAmount),
                                                                                                                  new JProperty("Purity", c.Purity),
                                                                                                                  new JProperty("InCylinderStock", !c.VesselStock_Guid.Equals(Guid.Empty))))))
                                                          })));
                #endregion
                #region Deposits
                try
                {
                    // Deposit items come from linked stock at a Customer location plus every pair
                    // with a give cylinder but no collect cylinder, using the give cylinder's
                    // serial number and capacity.
                    Deposits = new JArray(JLVCore.Where(x => x.GetCurrentLocation().VesselStockLocation.VesselStockLocationTypeKey.Equals((int)Enums.VesselStockLocationType.Customer))
                                                 .Select(x => new JObject(
                                                     new JProperty("Service", "Deposit"),
                                                     new JProperty("SerialNumber", x.VesselStock.CylinderNumber),
                                                     new JProperty("Description", string.Empty),
                                                     new JProperty("Capacity", x.VesselStock.Capacity)))
                                                 .Union(exchanges.Where(x => x.GiveCylinder != null && x.CollectCylinder == null)
                                                                 .Select(x => new JObject(
                                                                     new JProperty("Service", "Deposit"),
                                                                     new JProperty("SerialNumber", x.GiveCylinder.CylinderNumber),
                                                                     new JProperty("Description", string.Empty),
                                                                     new JProperty("Capacity", x.GiveCylinder.Capacity)))));
                }
                catch (Exception e)
                {
                    throw new Exception("Deposits", e);
                }
                #endregion
                #region Pickup

                try
                {
                    // Matches JobPayload's Pickup: linked stock currently at an InTransitMatchUp
                    // location.
                    var Pickup_1 = new JArray(
                        JLVCore.Where(x => x.GetCurrentLocation().VesselStockLocation.VesselStockLocationTypeKey.Equals((int)Enums.VesselStockLocationType.InTransitMatchUp))
                            .Select(x => new JObject(
                            new JProperty("Service", "Pickup"),
                            new JProperty("SerialNumber", x.VesselStock.CylinderNumber),
                            new JProperty("Capacity", x.VesselStock.Capacity)
                            )));
                    // Adds collect-only pairs whose collected cylinder was previously at a Fleet
                    // location.
                    var Pickup_2 = new JArray(
                        exchanges.Where(x => x.GiveCylinder == null && x.CollectCylinder != null && x.CollectCylinder.PreviousVesselStockLocationTypeKey == (int)Enums.VesselStockLocationType.Fleet)
                            .Select(x => new JObject(
                            new JProperty("Service", "Pickup"),
                            new JProperty("SerialNumber", x.CollectCylinder.CylinderNumber),
                            new JProperty("Capacity", x.CollectCylinder.Capacity)
                            )));

                    // Both pickup sources are combined into one array.
                    Pickup = new JArray(Pickup_1.Union(Pickup_2));
                }
                catch (Exception e)
                {
                    throw new Exception("Pickup", e);
                }
                #endregion

                #region NewPickup
                try
                {
                    // Covers the remaining collect-only pairs, those whose previous location type
                    // is anything other than Fleet. Together with Pickup_2, each collect-only pair
                    // yields exactly one pickup-style item, and these pairs also count toward the
                    // REMOVE totals through URP.
                    RPs = new JArray(
                            exchanges.Where(x => x.GiveCylinder == null && x.CollectCylinder != null && x.CollectCylinder.PreviousVesselStockLocationTypeKey != (int)Enums.VesselStockLocationType.Fleet)
                            .Select(x => new JObject(
                            new JProperty("Service", "NewPickup"),
                            new JProperty("SerialNumber", x.CollectCylinder.CylinderNumber),
                            new JProperty("Capacity", x.CollectCylinder.Capacity))
                        ));
                }
                catch (Exception e)
                {
                    // Wrapped under the same "Pickup" label as the section above, so only the
                    // inner exception tells the two apart.
                    throw new Exception("Pickup", e);
                }
                #endregion

                // Complete pairs become Exchange items exactly as in JobPayload.
                var Exchanges_ = new JArray(exchanges.Where(x => x.GiveCylinder != null && x.CollectCylinder != null)
                                                .Select(x => new JObject(
                                                    new JProperty("Service", "Exchange"),
                                                    new JProperty("SerialDeposit", x.GiveCylinder.CylinderNumber),
                                                    new JProperty("SerialPickup", x.CollectCylinder.CylinderNumber),
                                                    new JProperty("Capacity", x.CollectCylinder.Capacity),
                                                    new JProperty("Refrigerant", x.CollectCylinder.CollectProductKey),
                                                    new JProperty("Weight", x.CollectCylinder.CollectAmount),
                                                    new JProperty("Purity", x.CollectCylinder.CollectPurity),
                                                    new JProperty("Description", x.GiveCylinder.Reference ?? string.Empty)
                                                )));


                // Item order is Disposal, Recovery, REMOVE, Deposit, LOS, Pickup, NewPickup,
                // Exchange.
                var OrderItem = new JArray(Disposal);
                OrderItem.Merge(Recovery);
                OrderItem.Merge(usagesRemove);
                OrderItem.Merge(Deposits);
                OrderItem.Merge(losDataGroup);
                OrderItem.Merge(Pickup);
                // RPs is placed between the pickups and the exchanges.
                OrderItem.Merge(RPs);
                OrderItem.Merge(Exchanges_);

                try
                {
                    // Header built exactly as in JobPayload, including the MinValue date fallback
                    // and the WorkOrder suffix taken after the first hyphen.
                    Payload = new JObject(
                        new JProperty("FSID", data.Job.ClientWorkOrderNumber),
                        new JProperty("StartDate", data.Job.DateOnSiteUTC != DateTime.MinValue ? data.Job.DateOnSiteUTC.ToLocalTime().ToString("yyyy-MM-dd") : DateTime.Now.ToString("s")),
                        new JProperty("CompletedDate", data.Job.DateCompletedUTC != DateTime.MinValue ? data.Job.DateCompletedUTC.ToLocalTime().ToString("yyyy-MM-dd") : DateTime.Now.ToString("s")),
                        new JProperty("AccountId", data.Location.Customer.Customer.AccountCode),
                        new JProperty("SiteId", data.Location.Location.StoreCode),
                        new JProperty("LocationId", engineer.FGas),
                        new JProperty("Technician", userId),
                        new JProperty("Notes", data.Job.Comments ?? string.Empty),
                        new JProperty("WorkOrder", $"{data.Job.ServerID}-{data.Job.ClientWorkOrderNumber.Substring(data.Job.ClientWorkOrderNumber.IndexOf("-") + 1)}"),
                        new JProperty("OrderItem", OrderItem)
                        );
                }
                catch (Exception e)
                {
                    throw new Exception("JObject culmination grouping", e);
                }
                return Payload.ToString();
            }
            catch (Exception ex)
            {
                // Same error path as JobPayload with the same message text, so an OnError message
                // alone does not show which job method produced it; "{}" is returned.
                MessagingCenter.Send<object, Exception>(this, "OnError", new Exception("Payload JSON Creator - SolmeTec Job", ex));
                return Payload.ToString();
            }                         
        }
    }
}
