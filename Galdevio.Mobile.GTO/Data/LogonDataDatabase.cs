/*
 * Wraps one SQLite file in the app data folder with async access to logon, endpoint and favourite
 * tables. Table creation and seeding start in the constructor. Every query awaits that work first,
 * so callers may use the object at once. Saving a logon makes it the single active row. Favourites
 * are keyed by engineer, found through the IGTO's own database.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Galdevio.Mobile.GTO.Data.Models;
using Galdevio.Mobile.GTO.Data.Models.OtherTables;
using Galdevio.Mobile.GTO.Interfaces;
using SQLite;
using Xamarin.Essentials;

namespace Galdevio.Mobile.GTO.Data
{
    /// <summary>
    /// The logon database, beside the engineers' own databases: who logs on (the active user, the remembered password,
    /// the chosen endpoint and settings), the endpoints the app can sync with, and the favourite picker items.
    /// </summary>
    public class LogonDataDatabase : ILogonDataDatabase
    {
        private readonly SQLiteAsyncConnection database;
        /// <summary>
        /// The table-creation task is awaited by every public query. If creation fails, each later
        /// await rethrows that same exception.
        /// </summary>
        private readonly Task ready;

        public LogonDataDatabase()
        {
            database = new SQLiteAsyncConnection(Path.Combine(FileSystem.AppDataDirectory, "LogonDataSqlite.db3"));
            // Creation starts without being awaited, since a constructor cannot await.
            ready = CreateTables();
        }

        private async Task CreateTables()
        {
            await database.CreateTablesAsync(CreateFlags.None, typeof(LogonData), typeof(TargetEndpoint), typeof(FavouriteData));
            // With "OR IGNORE", an insert that breaks a constraint, such as an existing key, is
            // skipped. Reopening the database leaves the seeded endpoints as they are.
            await database.InsertAsync(new TargetEndpoint { TargetEndpointKey = 1, FriendlyName = "Production" }, "OR IGNORE");
            await database.InsertAsync(new TargetEndpoint { TargetEndpointKey = 2, FriendlyName = "Local", ServerName = "127.0.0.1:5080", IsSecure = false }, "OR IGNORE");
        }

        public string DatabasePath() => database.DatabasePath;

        public async Task<List<TargetEndpoint>> GetTargetsAsync()
        {
            await ready;
            return await database.Table<TargetEndpoint>().OrderBy(x => x.TargetEndpointKey).ToListAsync();
        }

        public async Task<List<LogonData>> GetItemsAsync()
        {
            await ready;
            return await database.Table<LogonData>().ToListAsync();
        }

        public async Task<LogonData> GetItemAsync(int id)
        {
            await ready;
            return await database.Table<LogonData>().Where(x => x.ID == id).FirstOrDefaultAsync();
        }

        public async Task<List<LogonData>> GetItemsNotDoneAsync()
        {
            await ready;
            // Returns every logon that is not the active one.
            return await database.Table<LogonData>().Where(x => !x.Active).ToListAsync();
        }

        public async Task<ILogonData> GetActiveItemAsync()
        {
            await ready;
            return await database.Table<LogonData>().Where(x => x.Active).FirstOrDefaultAsync();
        }

        public async Task<ILogonData> GetItemByUsernameAsync(string username)
        {
            await ready;
            return await database.Table<LogonData>().Where(x => x.UserName == username).FirstOrDefaultAsync();
        }

        public async Task<int> DeleteItemAsync(LogonData item)
        {
            await ready;
            return await database.DeleteAsync(item);
        }

        /// <summary>
        /// Saves the user's logon data and makes it the active user.
        /// </summary>
        public async Task<int> SaveItemAsync(ILogonData item)
        {
            await ready;
            item.Active = true;
            // Every other active row is cleared first. For a new item with ID 0 the filter x.ID !=
            // 0 matches all active rows, so none stays active beside it.
            foreach (var other in await database.Table<LogonData>().Where(x => x.Active && x.ID != item.ID).ToListAsync())
            {
                other.Active = false;
                await database.UpdateAsync(other);
            }

            // ID 0 means the row was never stored, so it is inserted. Otherwise it is updated. The
            // result is the affected row count.
            return item.ID != 0 ? await database.UpdateAsync(item) : await database.InsertAsync(item);
        }

        public async Task UpdateFavoriteItems(FavouriteData favouriteData, int engineerKey)
        {
            await ready;
            favouriteData.EngineerKey = engineerKey;
            // Only one favourite row is kept per engineer and favourite type.
            var existing = await database.Table<FavouriteData>()
                .Where(x => x.EngineerKey == engineerKey && x.FavouriteType == favouriteData.FavouriteType).FirstOrDefaultAsync();
            if (existing != null)
            {
                // Taking the existing row's ID makes the update overwrite that row instead of
                // adding a second.
                favouriteData.ID = existing.ID;
                await database.UpdateAsync(favouriteData);
            }
            else
            {
                await database.InsertAsync(favouriteData);
            }
        }

        public async Task<int> AddToFavourites(FavouriteData data)
        {
            await ready;
            return await database.InsertAsync(data);
        }

        public async Task<FavouriteData> GetFavoriteItems(Type type, IGTO gTO)
        {
            await ready;
            var engineerKey = EngineerKey(gTO);
            return await database.Table<FavouriteData>()
                .Where(x => x.EngineerKey == engineerKey && x.FavouriteType == type.Name).FirstOrDefaultAsync();
        }

        public async Task<List<FavouriteData>> GetAllFavoriteItems(IGTO gTO)
        {
            await ready;
            var engineerKey = EngineerKey(gTO);
            return await database.Table<FavouriteData>().Where(x => x.EngineerKey == engineerKey).ToListAsync();
        }

        /// <summary>
        /// Gives 0 when there is no database or no engineer row that is not deleted. Favourites are
        /// then read under key 0.
        /// </summary>
        private static int EngineerKey(IGTO gTO) => gTO.Database?.Get<EngineerData>(x => !x.Deleted)?.ServerID ?? 0;
    }
}
