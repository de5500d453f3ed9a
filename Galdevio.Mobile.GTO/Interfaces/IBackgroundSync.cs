/*
 * Background sync contract: initialised asynchronously, then run on demand, run automatically when
 * enabled, or stopped.
 */
using System.Threading.Tasks;

namespace Galdevio.Mobile.GTO.Interfaces
{
    public interface IBackgroundSync
    {
        Task InitAsync();
        void InvokeSyncIfAutoSyncEnabled();
        void Stop(bool alsoStopRunningTask = true);
        void Sync();
    }
}
