/*
 * Vessel type keys. Cylinder is key 1.
 */
namespace Galdevio.Mobile.GTO.Data.Models.StaticTables
{
    public enum VesselTypeKey
    {
        Cylinder = 1
    }
}
