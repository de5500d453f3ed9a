/*
 * Local data repository. It looks items up by GUID, id, predicate or raw query, reads lists and
 * counts, saves and deletes, and runs explicit transactions. It also answers pending-sync queries
 * per table type.
 */
using Galdevio.Mobile.GTO.Data;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace Galdevio.Mobile.GTO.Interfaces
{
    public interface IRepo
    {
        /// <summary>
        /// Returns the concrete Repo rather than IRepo.
        /// </summary>
        Task<Repo> InitAsync(string userName, string targetEndpointName);
        /// <summary>
        /// Untyped lookup by Type and GUID; the caller must cast the returned object.
        /// </summary>
        object Get(Type type, Guid localGuid);
        object GetPendingSyncItem(Type type);
        T Get<T>(int id) where T : new();
        T Get<T>(Expression<Func<T, bool>> predicate) where T : new();
        /// <summary>
        /// Raw query overload; the parameter list defaults to null.
        /// </summary>
        T Get<T>(string query, List<object> parameters = null) where T : new();
        IQueryable<T> GetListQueryable<T>() where T : new();
        List<T> GetList<T>() where T : new();
        List<T> GetList<T>(Expression<Func<T, bool>> predicate) where T : new();
        int Delete(object entity);
        int DeleteAll<T>();
        /// <summary>
        /// Transactions are explicit calls, not scoped, so each BeginTransaction needs its own
        /// Commit or Rollback call.
        /// </summary>
        void BeginTransaction();
        void Rollback();
        void Commit();
        List<T> GetList<T>(string query, List<object> parameters = null) where T : new();
        int GetCount<T>(Expression<Func<T, bool>> predicate) where T : new();
        DateTime GetMaxModifiedAt(Type type);
        /// <summary>
        /// keepClean defaults to false and isExistingObject to true, so a bare Save(entity) uses
        /// both defaults; returns an int.
        /// </summary>
        int Save(object entity, bool keepClean = false, bool isExistingObject = true);
        string DatabasePath();
        bool IsClosed();
        void Close();
        List<Guid> GetPendingSyncGuidItems(Type table);
        bool IsInTrans();
        void InitializeExtra();
    }
}
