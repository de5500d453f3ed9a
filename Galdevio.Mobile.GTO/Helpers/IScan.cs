using System.Threading.Tasks;

namespace Galdevio.Mobile.GTO.Helpers
{
    /// <summary>
    /// The platform's barcode scanner: returns the scanned text, or empty when cancelled.
    /// </summary>
    public interface IScan
    {
        /// <summary>
        /// Treat an empty result as no scan.
        /// </summary>
        Task<string> Scan();
    }
}
