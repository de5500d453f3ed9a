namespace Galdevio.Mobile.GTO.Data.Models.OtherTables
{
    /// <summary>
    /// VesselStockLocationType keys of the locations the fleet view treats specially.
    /// </summary>
    public enum LocationType
    {
        FleetVessel = 18
    }
}
