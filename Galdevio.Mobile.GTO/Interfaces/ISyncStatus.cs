/*
 * Sync state holding a nullable last result, an item count with a rounded text form, a colour hex
 * and setters for each state.
 */
namespace Galdevio.Mobile.GTO.Interfaces
{
    public interface ISyncStatus
    {
        bool? LastSyncStatus { get; set; }
        int ItemCount { get; set; }
        string SyncColorHex { get; set; }
        string ItemCountRounded { get; }
        void SetSyncFinished(bool ok);
        void SetSyncing();
        void SetItemCount(int count);
    }
}
