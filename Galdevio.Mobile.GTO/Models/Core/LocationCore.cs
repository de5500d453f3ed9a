/*
 * Wraps one location record together with its customer wrapper and loads both from the local
 * database by guid. When no stored row matches, it builds a new unsaved location tied to the given
 * end customer. It saves the location only after validation passes, and otherwise hands back the
 * validation message. It also geocodes the location's map address and builds the query text for a
 * customer's location list.
 */
using Galdevio.Mobile.GTO.Data.Models;
using Galdevio.Mobile.GTO.Interfaces;
using Galdevio.Mobile.GTO.Interfaces.ICore;
using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms.Maps;

namespace Galdevio.Mobile.GTO.Models.Core
{
    public class LocationCore : BaseModel, ILocationCore
    {
        #region Fields
        private IGTO GTO;
        private ILocation location;
        private ICustomerCore customer;
        #endregion Fields

        #region Interface
        /// <summary>
        /// Assigns through the properties rather than the fields, so SetProperty handles both
        /// values as it does for later changes.
        /// </summary>
        public LocationCore(ILocation location, ICustomerCore customer, IGTO gTO)
        {
            this.GTO = gTO;
            Location = location;
            Customer = customer;
        }

        public ILocation Location
        {
            get { return location; }
            set { SetProperty(ref location, value); }
        }

        public ICustomerCore Customer
        {
            get { return customer; }
            set { SetProperty(ref customer, value); }
        }

        /// <summary>
        /// Loads the customer wrapper first, then the location row. When no row matches the guid, a
        /// new Location with that guid and end customer is built but not saved, so the first
        /// successful SaveOrReturnErrorMessage writes it.
        /// </summary>
        public static async Task<LocationCore> InitAsync(Guid location_Guid, Guid endCustomer_Guid, IGTO gTO)
        {
            var customerCore = await CustomerCore.InitAsync(endCustomer_Guid, gTO);
            var location = gTO.Database.Get<Location>($" SELECT * FROM Location WHERE LocalGuid = '{location_Guid}' ");
            if (location == null)
            {
                location = new Location()
                {
                    LocalGuid = location_Guid
                    ,
                    EndCustomer_Guid = endCustomer_Guid
                };
            }
            return new LocationCore(location, customerCore, gTO);
        }

        /// <summary>
        /// Returns the message from IsValid. An empty or whitespace result means the location is
        /// valid and gets saved; any other text means nothing is saved and the caller receives the
        /// text.
        /// </summary>
        public async Task<string> SaveOrReturnErrorMessage()
        {
            var errorMessage = await this.Location.IsValid();
            if (string.IsNullOrWhiteSpace(errorMessage))
            {
                GTO.Database.Save(this.Location, false);
            }
            return errorMessage;
        }

        public async Task<Position> AddressPosition()
        {
            var locations = await (new Geocoder()).GetPositionsForAddressAsync(Location.GetMapAddress());
            // Position is a struct, so when the geocoder finds nothing this returns
            // default(Position), with latitude and longitude both zero.
            return locations.DefaultIfEmpty().FirstOrDefault();
        }

        #endregion Interface

        #region Helper Class
        /// <summary>
        /// Selects only the columns a list needs and leaves out rows whose Deleted flag is set.
        /// </summary>
        public static string ListOfLocationsQuery(Guid customerGuid) =>
            $@"
                SELECT 	LocationName,
		                StoreCode,
		                LocalGuid,
		                LocalID,
		                ModifiedLocally
                FROM Location
                WHERE Deleted = False
		                AND EndCustomer_Guid = '{customerGuid}'
                ORDER BY LocationName
            ";
        #endregion Helper Class
    }
}
