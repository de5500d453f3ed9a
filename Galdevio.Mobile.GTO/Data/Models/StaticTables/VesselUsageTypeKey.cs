/*
 * Vessel usage type keys for the collection kinds: 3, 8 and 9.
 */
namespace Galdevio.Mobile.GTO.Data.Models.StaticTables
{
    public enum VesselUsageTypeKey
    {
        Collected = 3,
        CollectOnsite = 8,
        QuickCollect = 9
    }
}
