/*
 * Sync service exposing a status object, background sync and collected app errors. It offers async
 * sync, full load, ping, server email and permission calls.
 */
using Galdevio.Mobile.GTO.Data.Models;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Galdevio.Mobile.GTO.Interfaces
{
    public interface ISyncService
    {
        ISyncStatus Status { get; set; }
        IBackgroundSync Background { get; }
        List<AppError> AppErrors { get; set; }
        int FetchLocallyModifiedItemCount();
        Task<bool> SyncRoutine(bool isLogonProcess = false);
        Task<string> SendEmailFromServer(string to, string subject, string html);
        Task<bool> FullLoad(bool isLogonProcess = false);
        /// <summary>
        /// Username and password default to null and targetKey to 0, so Ping() can be called with
        /// no arguments.
        /// </summary>
        Task<IPingResponse> Ping(string username = null, string password = null, int targetKey = 0);
        Task<bool> GetUserPermissionData();
    }
}
