/*
 * Carries a cylinder lookup's outcome. Success is fixed by the constructor, while the cylinder's
 * details are filled in afterwards through public setters.
 */
namespace Galdevio.Mobile.GTO.Models.Stock
{
    public class CylinderLookupResult
    {
        public bool Success { get; private set; }
        public int SyncId { get; set; }
        public string CylinderNumber { get; set; }
        public string Product { get; set; }
        public double Weight { get; set; }
        public string CustomerNumber { get; set; }
        public int CylinderType { get; set; }

        public CylinderLookupResult(bool success)
        {
            Success = success;
        }
    }
}
