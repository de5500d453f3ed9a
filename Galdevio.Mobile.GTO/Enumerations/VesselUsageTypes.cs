/*
 * Vessel usage type key 10 marks a transfill.
 */
namespace Galdevio.Mobile.GTO.Enumerations
{
    public enum VesselUsageTypes
    {
        Transfill = 10
    }
}
