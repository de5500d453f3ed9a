/*
 * Wraps a VesselStockLocation row together with the Location it points to and that location's
 * LocationCore. InitAsync loads or creates the row, then loads the location and builds its core
 * only when the row names one; each property is set through BaseModel.SetProperty.
 */
using System;
using System.Threading.Tasks;
using Galdevio.Mobile.GTO.Data.Models;
using Galdevio.Mobile.GTO.Interfaces;

namespace Galdevio.Mobile.GTO.Models.Core
{
    /// <summary>
    /// A cylinder's location record, with the site (and its customer) it points to, if any.
    /// </summary>
    public class VesselStockLocationCore : BaseModel
    {
        private VesselStockLocation vesselStockLocation;
        private Location location;
        private LocationCore locationCore;

        /// <summary>
        /// Assigns through the property setters, so each value passes through SetProperty just as
        /// later assignments do.
        /// </summary>
        public VesselStockLocationCore(VesselStockLocation vesselStockLocation, Location location, LocationCore locationCore)
        {
            VesselStockLocation = vesselStockLocation;
            Location = location;
            LocationCore = locationCore;
        }

        public VesselStockLocation VesselStockLocation
        {
            get { return vesselStockLocation; }
            set { SetProperty(ref vesselStockLocation, value); }
        }

        /// <summary>
        /// The site the cylinder is at; null when it is with an engineer or in stock.
        /// </summary>
        public Location Location
        {
            get { return location; }
            set { SetProperty(ref location, value); }
        }

        public LocationCore LocationCore
        {
            get { return locationCore; }
            set { SetProperty(ref locationCore, value); }
        }

        public static async Task<VesselStockLocationCore> InitAsync(Guid vesselStockLocation_Guid, Guid vesselStock_Guid, IGTO gTO)
        {
            // An unknown GUID yields a new, unsaved row carrying both GUIDs and defaults
            // elsewhere, so InitAsync never returns a null row.
            var stockLocation = gTO.Database.Get<VesselStockLocation>($" SELECT * FROM VesselStockLocation WHERE LocalGuid = '{vesselStockLocation_Guid}' ")
                ?? new VesselStockLocation { LocalGuid = vesselStockLocation_Guid, VesselStock_Guid = vesselStock_Guid };

            Location location = null;
            LocationCore core = null;
            // An empty Location_Guid, or one with no matching Location row, leaves both Location
            // and LocationCore null.
            if (stockLocation.Location_Guid != Guid.Empty)
            {
                location = gTO.Database.Get<Location>($" SELECT * FROM Location WHERE LocalGuid = '{stockLocation.Location_Guid}' ");
                if (location != null)
                {
                    // The core is built from the location's GUID and its EndCustomer_Guid.
                    core = await LocationCore.InitAsync(location.LocalGuid, location.EndCustomer_Guid, gTO);
                }
            }

            return new VesselStockLocationCore(stockLocation, location, core);
        }
    }
}
