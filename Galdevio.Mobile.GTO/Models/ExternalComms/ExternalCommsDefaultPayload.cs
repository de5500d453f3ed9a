/*
 * Builds JSON text for an external system: CylinderPayload describes one cylinder with its weight
 * and its previous and current location names, and JobPayload describes a job with the logged-on
 * user, customer and site codes, linked equipment with gas usage, and the job's cylinders merged
 * into counted entries. Both methods store the passed IGTO in a shared field and build the JSON
 * inside a try block. On any exception they publish an "OnError" message through MessagingCenter
 * and return the text of an empty object, "{}".
 */
using Galdevio.Mobile.GTO.Data.Models;
using Galdevio.Mobile.GTO.Helpers;
using Galdevio.Mobile.GTO.Interfaces;
using Galdevio.Mobile.GTO.Interfaces.ICore;
using Galdevio.Mobile.GTO.Models.Core;
using Galdevio.Mobile.GTO.Models.Stock;
using Galdevio.Mobile.Locale;
using Newtonsoft.Json.Linq;
using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Galdevio.Mobile.GTO.Models.ExternalComms
{
    [Serializable]
    public class ExternalCommsDefaultPayload : IExternalPayload
    {
        /// <summary>
        /// Overwritten from the gTO argument at the start of each call, so it holds whichever IGTO
        /// was passed last; JobPayload reads the logon database and loads stock through it.
        /// </summary>
        IGTO GTO;

        /// <summary>
        /// Treats VesselStockLocationsCore as ordered history: the previous location is the entry
        /// just before the one GetCurrentLocation returns.
        /// </summary>
        public async Task<string> CylinderPayload(VesselStockCore data, IExternalAuth auth, IGTO gTO)
        {
            GTO = gTO;
            JObject payload = new JObject();

            try
            {
                VesselStockLocationCore currentLocation = data.GetCurrentLocation();
                // Names are chosen in this order: the Location's LocationName, else a non-empty
                // EngineerName, else the CFM title resource; a Location whose LocationName is null
                // also falls through to the engineer name. The previous name below follows the
                // same order, and a missing previous entry gets the CFM title.
                string currentLocationName = currentLocation.Location?.LocationName ?? (!string.IsNullOrEmpty(currentLocation.VesselStockLocation.EngineerName) ? currentLocation.VesselStockLocation.EngineerName : AppResources.Pages_Stock_CFMTitle);
                // With fewer than two entries there is no previous entry and null is used;
                // otherwise it takes the current entry's index minus one, so a current entry at
                // index 2 gives index 1.
                VesselStockLocationCore previousStockLocation = data.VesselStockLocationsCore.Count > 1 ? data.VesselStockLocationsCore[(data.VesselStockLocationsCore.IndexOf(data.GetCurrentLocation()) - 1)] : null;
                string previousStockLocationName = previousStockLocation == null ? AppResources.Pages_Stock_CFMTitle : previousStockLocation.Location?.LocationName ?? (!string.IsNullOrEmpty(previousStockLocation.VesselStockLocation.EngineerName) ? previousStockLocation.VesselStockLocation.EngineerName : AppResources.Pages_Stock_CFMTitle);

                // DateTimeUTC is added as a DateTime value, so its text comes from Json.NET's date
                // handling rather than the hand-built string format JobPayload uses.
                payload = new JObject
                {
                    new JProperty("SerialNumber", data.VesselStock.CylinderNumber),
                    new JProperty("Capacity", data.VesselStock.Capacity),
                    new JProperty("Weight", data.CurrentWeight()),
                    new JProperty("PreviousLocation", previousStockLocationName),
                    new JProperty("CurrentLocation", currentLocationName),
                    new JProperty("DateTimeUTC", DateTime.UtcNow)
                };
            }
            catch (Exception ex)
            {
                // The error is wrapped with a label naming this builder and published as
                // "OnError". Because the payload assignment is the last step of the try, a failure
                // leaves the empty object created before the try, and the method returns "{}".
                MessagingCenter.Send<object, Exception>(this, "OnError", new Exception("Payload JSON Creator - Default Cylinder", ex));
            }

            return payload.ToString();
        }

        public async Task<string> JobPayload(JobCore data, IExternalAuth auth, IEquipmentCore equipmentCore, IGTO gTO, IExternalCommsAccess externalCommsAccess)
        {
            GTO = gTO;
            JObject payload = new JObject();

            try
            {
                // The active logon supplies Username; a null result throws when UserName is read
                // and ends in the catch below.
                ILogonData logon = await GTO.LogonDatabase.GetActiveItemAsync();

                // Each stock item linked to the job's LocalGuid is reloaded in full through
                // InitAsync with equipmentCore. In the Cylinder section these items are grouped by
                // an anonymous key whose members are each compared with their own Equals, so items
                // merge only when all ten members match, and Quantity is the group size; three
                // items alike in every member give one entry with Quantity 3.
                var assetsList = await VesselStockCore.GetStockLinkedToJob(data.Job.LocalGuid, GTO).SelectAsync(async x => await VesselStockCore.InitAsync(x.LocalGuid, GTO, equipmentCore));
                
                // Both date fields use the current UTC time: format "u" gives "yyyy-MM-dd
                // HH:mm:ssZ", and replacing the space yields "yyyy-MM-ddTHH:mm:ssZ". GasUsage
                // lists only usages whose Deleted is false. In each Cylinder entry, Type is 0 for
                // a disposable cylinder and 1 otherwise, while IsDisposable is 1 or 0. Product is
                // turned into a string for the group key and then parsed back by Convert.ToInt32
                // for the JSON.
                payload = new JObject()
                {
                    new JProperty("Username", logon.UserName),
                    new JProperty("JobNumber", data.Job.ClientWorkOrderNumber),
                    new JProperty("JobType", data.Job.JobTypeKey.ToString()),
                    new JProperty("DateOnline", DateTime.UtcNow.ToString("u").Replace(" ", "T")),
                    new JProperty("AccountCode", data.Location.Customer.Customer.AccountCode),
                    new JProperty("SiteId", data.Location.Location.StoreCode),
                    new JProperty("JobDescription", data.Job.JobDescription),
                    new JProperty("JobComments", data.Job.Comments),
                    new JProperty("JobCompletionDate", DateTime.UtcNow.ToString("u").Replace(" ", "T")),
                    new JProperty("Signature", data.Job.SignatureBase64),
                    new JProperty("Equipment", new JArray(data.JobEquipmentLinks.Select(l => new JObject()
                    {
                        new JProperty("EquipmentId", l.Equipment.Equipment.EquipmentName),
                        new JProperty("SerialNumber", l.Equipment.Equipment.SerialNumber),
                        new JProperty("EquipmentType", l.Equipment.Equipment.EquipmentTypeKey),
                        new JProperty("Make", l.Equipment.Equipment.Make),
                        new JProperty("Model", l.Equipment.Equipment.Model),
                        new JProperty("Product", l.Equipment.Equipment.ProductKey),
                        new JProperty("Charge", l.Equipment.Equipment.Charge),
                        new JProperty("Area", l.Equipment.Equipment.Area),
                        new JProperty("LeakDetected", Convert.ToInt32(l.LeakDetected)),
                        new JProperty("GasUsage", new JArray(l.VesselUsages
                        .Where(x => x.Deleted == false)
                        .Select(g => new JObject()
                        {
                            new JProperty("CylinderNumber", g.CylinderNumber),
                            new JProperty("Product", g.ProductKey),
                            new JProperty("Weight", g.ActualAmount),
                            new JProperty("Purity", g.Purity),
                            new JProperty("WasteConsignment", g.WasteConsignmentNotes)
                        }))) 
                    }))),
                    new JProperty("Cylinder", new JArray(assetsList
                                            .GroupBy(g => new
                                            {
                                                g.VesselStock.CylinderNumber,
                                                g.VesselStock.ProductKey,
                                                g.VesselStock.Capacity,
                                                CurrentWeight = g.CurrentWeight(),
                                                EngineerName = g.GetCurrentLocation().VesselStockLocation.EngineerName,
                                                IsEngineer = !string.IsNullOrEmpty(g.GetCurrentLocation().VesselStockLocation.EngineerName),
                                                LocationCore = g.GetCurrentLocation().LocationCore,
                                                g.VesselStock.IsDisposable,
                                                g.RentalDetail,
                                                g.ChargeColor
                                            })
                                            .Select(z => new CylinderGroup
                                            {
                                                CoreCylinders = z.Select(w => w).ToList(),
                                                CylinderNumber = z.Key.CylinderNumber,
                                                Product = z.Key.ProductKey.ToString(),
                                                Capacity = z.Key.Capacity,
                                                CurrentWeight = z.Key.CurrentWeight,
                                                Location = z.Key.IsEngineer ? z.Key.EngineerName : z.Key.LocationCore != null ? z.Key.LocationCore.Customer.Customer.CustomerName + ": " + z.Key.LocationCore.Location.LocationName : string.Empty,
                                                IsEngineer = z.Key.IsEngineer,
                                                IsDisposable = z.Key.IsDisposable,
                                                Quantity = z.Count(),
                                                RentalDetail = z.Key.RentalDetail,
                                                ChargeColour = z.Key.ChargeColor
                                            })
                                            .Select(v => new JObject()
                                            {
                                                new JProperty("CylinderNumber", v.CylinderNumber),
                                                new JProperty("Type", v.IsDisposable ? 0 : 1),
                                                new JProperty("IsDisposable", Convert.ToInt32(v.IsDisposable)),
                                                new JProperty("Product", Convert.ToInt32(v.Product)),
                                                new JProperty("Size", v.Capacity),
                                                new JProperty("Quantity", v.Quantity)
                                            })
                                        ))
                };
            }
            catch (Exception ex)
            {
                // Reported the same way as in CylinderPayload, with a label naming the job
                // builder; the empty object is returned.
                MessagingCenter.Send<object, Exception>(this, "OnError", new Exception("Payload JSON Creator - Default Job", ex));
            }

            return payload.ToString();
        }
    }
}
