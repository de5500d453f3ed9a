/*
 * Fields each synced row carries: local and server keys, a local GUID, modification time, and
 * deletion and local-change flags.
 */
using System;

namespace Galdevio.Mobile.GTO.Interfaces
{
    public interface IBaseTableModel
    {
        int LocalID { get; set; }
        int ServerID { get; set; }
        Guid LocalGuid { get; set; }
        DateTime ModifiedAt { get; set; }
        bool Deleted { get; set; }
        bool ModifiedLocally { get; set; }
    }
}
