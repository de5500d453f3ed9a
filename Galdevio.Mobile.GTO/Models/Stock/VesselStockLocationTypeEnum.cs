/*
 * Named location type keys; 16 marks a cylinder ready for pickup.
 */
namespace Galdevio.Mobile.GTO.Models.Stock
{
    public enum VesselStockLocationTypeEnum
    {
        ReadyForPickup = 16
    }
}
