/*
 * Static holder for the cylinder location enum, whose members carry explicit integer keys.
 */
namespace Galdevio.Mobile.GTO.Models.Stock
{
    public static class CylinderLocation
    {
        /// <summary>
        /// Where the cylinder is located
        /// </summary>
        public enum VesselStockLocationTypeKey
        {
            /// <summary>
            /// Zero, so default(VesselStockLocationTypeKey) is Unknown.
            /// </summary>
            Unknown = 0,
            Collected = 1,
            Returned = 2,
            SiteTransfer = 3,
            EngineerTransfer = 4,
            /// <summary>
            /// Keys are not contiguous: 5 and 7 to 9 have no member, so casting those ints gives an
            /// unnamed value.
            /// </summary>
            Reassign = 6,
            SellToCustomer = 10,
            ReturnSale = 11,
            CollectOnsite = 12,
            PickupOnsite = 13,
            Exchange = 14,
            Lost = 15,
            ReadyForPickup = 16,
            ExchangeDeposit = 17,
            AwaitingReturn = 18,
        }
    }
}
