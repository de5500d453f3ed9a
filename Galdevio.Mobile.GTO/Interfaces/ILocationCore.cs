/*
 * Saves a location asynchronously and resolves its address to a Xamarin.Forms.Maps Position.
 */
using Xamarin.Forms.Maps;
using System.Threading.Tasks;

namespace Galdevio.Mobile.GTO.Interfaces
{
    public interface ILocationCore
    {
        Task<string> SaveOrReturnErrorMessage();
        Task<Position> AddressPosition();
    }
}
