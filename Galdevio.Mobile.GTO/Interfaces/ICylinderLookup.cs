/*
 * Looks up a cylinder by its number and returns a CylinderLookupResult asynchronously.
 */
using System.Threading.Tasks;
using Galdevio.Mobile.GTO.Models.Stock;

namespace Galdevio.Mobile.GTO.Interfaces
{
    public interface ICylinderLookup
    {
        Task<CylinderLookupResult> Lookup(string cylNo);
    }
}
