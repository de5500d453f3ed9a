/*
 * Asynchronous store for logon records, target endpoints and favourites. List reads return
 * concrete LogonData and TargetEndpoint types, while active-item and username lookups return
 * ILogonData.
 */
using Galdevio.Mobile.GTO.Data.Models;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Galdevio.Mobile.GTO.Interfaces
{
    public interface ILogonDataDatabase
    {
        /// <summary>
        /// Synchronous, unlike every other member of this interface.
        /// </summary>
        string DatabasePath();
        Task<List<TargetEndpoint>> GetTargetsAsync();
        Task<List<LogonData>> GetItemsAsync();
        Task<LogonData> GetItemAsync(int id);
        Task<List<LogonData>> GetItemsNotDoneAsync();
        Task<ILogonData> GetActiveItemAsync();
        Task<ILogonData> GetItemByUsernameAsync(string username);
        Task<int> DeleteItemAsync(LogonData item);
        /// <summary>
        /// Accepts the interface type, whereas DeleteItemAsync needs the concrete LogonData.
        /// </summary>
        Task<int> SaveItemAsync(ILogonData item);
        Task UpdateFavoriteItems(FavouriteData favouriteData, int engineerKey);
        Task<int> AddToFavourites(FavouriteData data);
        /// <summary>
        /// Looks up favourites by a System.Type, with IGTO passed in by the caller.
        /// </summary>
        Task<FavouriteData> GetFavoriteItems(System.Type type, IGTO gTO);
        Task<List<FavouriteData>> GetAllFavoriteItems(IGTO gTO);
    }
}
