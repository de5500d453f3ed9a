namespace Galdevio.Mobile.GTO.Data.Models.OtherTables
{
    /// <summary>
    /// The engineer's region, EngineerData.GaldevioRegionKey. Key 4 is the region that weighs in pounds: every other page
    /// shows pounds for GaldevioRegionKey == 4, and the exchange page shows them for Australia, so Australia is that key
    /// and the engineer sees one unit throughout.
    /// </summary>
    public enum enumGaldevioRegion
    {
        Australia = 4,
    }
}
