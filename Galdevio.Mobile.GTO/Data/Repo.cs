using Galdevio.Mobile.GTO.Data.Models.StaticTables;
using Galdevio.Mobile.GTO.Interfaces;
using Galdevio.Mobile.GTO.Data.Models;
using Galdevio.Mobile.GTO.Data.Models.OtherTables;
using Galdevio.Mobile.GTO.Helpers;
using CommonServiceLocator;
using SQLite;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace Galdevio.Mobile.GTO.Data
{
    /// <summary>
    /// Every query and write takes the same lock on one SQLite connection, so calls from Task.Run
    /// and UI threads run one at a time. The transaction methods below do not take this lock.
    /// </summary>
    public class Repo : IRepo
    {
        #region DB and Globals


        private SQLiteConnection database { get; set; }
        readonly object obj = new object();

        public Repo()
        {
        }

        public async Task<Repo> InitAsync(string userName, string targetEndpointName)
        {
            // One database file per user and endpoint. For example, user "jo" (already a valid
            // file name) on endpoint "Test" gives "joTestSqliteDatabase.db3".
            var dbName = userName.MakeValidFileName() + targetEndpointName + "SqliteDatabase.db3";
            String path = System.IO.Path.Combine(FileSystem.AppDataDirectory, dbName);
            // FullMutex opens the connection in serialized mode. The final true stores DateTime
            // values as ticks, so max(ModifiedAt) in GetMaxModifiedAt compares them numerically.
            database = new SQLiteConnection(path, SQLiteOpenFlags.ReadWrite | SQLiteOpenFlags.Create | SQLiteOpenFlags.FullMutex, true);
            // Tables must exist before InitializeExtra writes its row.
            await InitializeDatabase();

            InitializeExtra();

            return this;
        }

        public String DatabasePath()
        {
            return database.DatabasePath;
        }

        public bool IsClosed()
        {
            // Before InitAsync the connection is null, and this reports it as closed.
            return database?.Handle == null || database.Handle.IsClosed;
        }

        public void Close()
        {
            database.Close();
        }

        public async Task InitializeDatabase()
        {
            await Task.Run(() =>
            {
                lock (obj)
                {
                    // CreateTables creates missing tables and adds new columns to existing ones.
                    // It never drops tables or columns, so existing rows survive a model change.
                    database.CreateTables(CreateFlags.None,
                    typeof(EndCustomer),
                    typeof(Location),
                    typeof(Equipment),
                    typeof(ClientRefrigerantJob),
                    typeof(JobEquipmentLink),
                    typeof(EquipmentLeakDetected),
                    typeof(VesselStock),
                    typeof(VesselStockExtra),
                    typeof(VesselStockLocation),
                    typeof(VesselUsage),
                    typeof(JobLinkVessel),
                    typeof(Voucher),
                    typeof(PayloadData),
                    typeof(VesselSnapshot),
                    typeof(ProjectImageData),
                    typeof(ReturnOrderForm),
                    typeof(Product),
                    typeof(EquipmentType),
                    typeof(InOut),
                    typeof(Supplier),
                    typeof(Wholesaler),
                    typeof(VesselType),
                    typeof(VesselStockLocationType),
                    typeof(VesselUsageType),
                    typeof(JobType),
                    typeof(LinkedDistributor),
                    typeof(EngineerData),
                    typeof(EngineerPermission),
                    typeof(ExternalCommsAuth),
                    typeof(ExternalCommsModel)
                        );
                }
            });
        }


        #endregion


        /// <summary>
        ///     Sets-up non-Sync fields that need an initial value.
        /// </summary>
        public void InitializeExtra()
        {
            //Non-Sync
            Save(new LinkedDistributor
            {
                ServerID = 1,
                LinkedDistributorName = "A-Gas",
                LinkedWholesalerKey = 0,
                Deleted = false
            }, keepClean: false);
        }



        #region Query Methods

        /// <summary>
        /// Returns the first item of a table which needs syncing.
        /// All new items or logically modified items with the modified flag set.
        /// </summary>
        public object GetPendingSyncItem(Type type)
        {
            try
            {
                lock (obj)
                {
                    // type.Name is used as the table name, so this only works where the mapped
                    // table name equals the class name. Pending means never sent (ServerID 0) or
                    // edited locally. The lowest LocalID, the oldest row, comes first.
                    return database.FindWithQuery(
                        database.GetMapping(type),
                        " SELECT * FROM " + type.Name + " WHERE ServerID = 0 OR ModifiedLocally = True ORDER BY LocalID LIMIT 1 "
                    );
                }
            }
            catch { return null; }
        }

        /// <summary>
        /// Returns the sync pending list GUIDs by type.
        /// All new items or logically modified items with the modified flag set.
        /// </summary>
        public List<Guid> GetPendingSyncGuidItems(Type type)
        {
            // Any failure returns null. In SyncRoutine the "is List<Guid>" test then ends the
            // upload loop for that table.
            try
            {
                lock (obj)
                {
                    // LocalID order sends rows in creation order, so a row created earlier in the
                    // same table goes first.
                    return database.QueryScalars<Guid>(
                        " SELECT LocalGuid FROM " + type.Name + " WHERE ServerID = 0 OR ModifiedLocally = True ORDER BY LocalID "
                    );
                }
            }
            catch { return null; }
        }

        /// <summary>
        ///     The <T> of <type> (supports query re. navigation properties) with GUID <localguid>, or null if <T> does not exist.
        /// </summary>
        public object Get(Type type, Guid localGuid)
        {
            try
            {
                lock (obj)
                {
                    // sqlite-net stores Guid columns as text by default, so the quoted default
                    // GUID format matches the stored value.
                    return database.FindWithQuery(
                        database.GetMapping(type),
                        $" SELECT * FROM {type.Name} WHERE LocalGuid = '{localGuid}' "
                    );
                }
            }
            catch { return null; }
        }

        /// <summary>
        ///     The first <T> (supports query re. navigation properties) with ID <id>, or null if <T> does not exist.
        /// </summary>
        public T Get<T>(int id) where T : new()
        {
            try
            {
                lock (obj)
                {
                    // sqlite-net's Get throws when no row matches; the catch turns that into
                    // default.
                    return database.Get<T>(id);
                }
            }
            catch { return default; }
        }

        /// <summary>
        ///     The first <T> (supports query re. navigation properties) match that satisfies the query <predicate>, or null if no match exists.
        /// </summary>
        public T Get<T>(Expression<Func<T, bool>> predicate) where T : new()
        {
            try
            {
                lock (obj)
                {
                    return database.Get(predicate);
                }
            }
            catch { return default; }
        }

        /// <summary>
        ///     The first <T> (supports query re. navigation properties) match for the string <query> (e.g. "SELECT * FROM JobLinkVessel WHERE JobId = ?"), with <params> as an optional list of parameters (e.g. 1233), or null if no match exists.
        /// </summary>
        public T Get<T>(string query, List<object> parameters = null) where T : new()
        {
            lock (obj)
            {
                // Unlike the other Get overloads, exceptions propagate here. FindWithQuery returns
                // null when no row matches. An empty array is passed when there are no parameters.
                return database.FindWithQuery<T>(query, parameters != null && parameters.Count() > 0 ? parameters.ToArray() : new string[] { });
            }
        }

        /// <summary>
        ///     A List of <T> (supports query re. faster primary-key queries).
        /// </summary>
        public List<T> GetList<T>() where T : new()
        {
            lock (obj)
            {
                return database.Table<T>().ToList();
            }
        }

        /// <summary>
        ///     A List of <T> (supports query re. faster primary-key queries).
        /// </summary>
        public IQueryable<T> GetListQueryable<T>() where T : new()
        {
            lock (obj)
            {
                // The lock only covers building the query. Enumeration runs later on the caller's
                // thread, outside the lock.
                return database.Table<T>().AsQueryable();
            }
        }

        /// <summary>
        ///     A List of <T> (supports query re. navigation properties) match that satisfies the query <predicate>, or null if no match exists.
        /// </summary>
        public List<T> GetList<T>(Expression<Func<T, bool>> predicate) where T : new()
        {
            lock (obj)
            {
                return database.Table<T>().Where(predicate).ToList();
            }
        }

        /// <summary>
        ///     A List of <T> (supports query re. faster primary-key queries) for the string <query> (e.g. "SELECT * FROM JobLinkVessel WHERE JobId = ?"), with <params> as an optional list of parameters (e.g. 1233), or null if no match exists.
        /// </summary>
        public List<T> GetList<T>(string query, List<object> parameters = null) where T : new()
        {
            lock (obj)
            {
                return database.Query<T>(query, parameters != null && parameters.Count() > 0 ? parameters.ToArray() : new string[] { });
            }
        }

        /// <summary>
        ///     The count of table <T>, that satisfy the query <predicate>.
        /// </summary>
        public int GetCount<T>(Expression<Func<T, bool>> predicate) where T : new()
        {
            lock (obj)
            {
                return database.Table<T>().Count(predicate);
            }
        }

        /// <summary>
        ///     The highest ModifiedAt date of the <type>.
        /// </summary>
        public DateTime GetMaxModifiedAt(Type type)
        {
            lock (obj)
            {
                // Only rows received from the server (ModifiedLocally false) count, so local edits
                // never move the sync watermark. With no such rows, max() is NULL and reads back
                // as DateTime.MinValue. SyncRoutine treats that as a request for a full download.
                return database.ExecuteScalar<DateTime>(
                        " SELECT max(ModifiedAt) FROM " + type.Name + " WHERE ModifiedLocally = False "
                );
            }
        }
        #endregion Query methods

        #region Save, Delete and Other DB templates

        /// <summary>
        ///     Saves <entity> to the repo database; sets the supported item's ModifiedLocally flag.
        /// </summary>
        public int Save(object entity, bool keepClean = false, bool isExistingObject = true)
        {
            #region Galdevio_Backup
            //Update Modified Locally Flag
            if (!keepClean && entity is BaseTableModel) { (entity as BaseTableModel).SetModified(); }

            var retVal = 0;


            lock (obj)
            {
                // A LocalID above 0 means the row was already inserted. Passing isExistingObject
                // false forces an INSERT even then.
                if (entity is BaseTableModel && isExistingObject && (entity as dynamic).LocalID > 0)
                    //If entity exists, perform an UPDATE
                    retVal = database.Update(entity);
                else if (entity is BaseTableModel)
                    //If entity does not exists, perform an INSERT
                    retVal = database.Insert(entity);
                else
                {
                    // For types outside BaseTableModel this is an upsert by primary key. Update
                    // affects 0 rows when the key is absent, so the row is then inserted.
                    retVal = database.Update(entity);
                    if (retVal == 0) retVal = database.Insert(entity);
                }
            }

            #endregion


            #region GTO

            // Sync writes pass keepClean true and skip this recount; SyncRoutine refreshes the
            // count in its finally block. The count queries take the lock again, one table at a
            // time.
            if (!keepClean && entity is BaseTableModel)
            {
                // Update the pending syncs count
                var gto = CommonServiceLocator.ServiceLocator.Current.GetInstance<IGTO>();

                gto.Sync.Status.SetItemCount(gto.Sync.FetchLocallyModifiedItemCount());
            }

            #endregion

            // Row count reported by sqlite-net: 1 on success, 0 if nothing changed.
            return retVal;
        }

        public int Delete(object entity)
        {
            lock (obj)
                return database.Delete(entity);
        }

        public int DeleteAll<T>()
        {
            lock (obj)
                return database.DeleteAll<T>();
        }

        #endregion       

        #region Transaction Methods

        public bool IsInTrans()
        {
            return database.IsInTransaction;
        }

        public void BeginTransaction()
        {
            // sqlite-net throws if a transaction is already open, so each Begin must be paired
            // with a Commit or Rollback. Because the connection is shared, writes from any thread
            // go into an open transaction.
            database.BeginTransaction();
        }

        public void Rollback()
        {
            database.Rollback();
        }

        public void Commit()
        {
            database.Commit();
        }
        #endregion Transaction Methods
    }
}
