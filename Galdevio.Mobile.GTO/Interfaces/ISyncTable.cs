using System.Threading.Tasks;
using Galdevio.Mobile.GTO.Data.Models;

namespace Galdevio.Mobile.GTO.Interfaces
{
    /// <summary>
    /// A table whose rows are uploaded to the server by the sync; returns the row's server primary key.
    /// </summary>
    public interface ISyncTable
    {
        /// <summary>
        /// ExternalCommsToken uses this to send a new OAuth token to the back-end.
        /// </summary>
        Task<int> SendToServer(ILogonData logonData, TargetEndpoint targetEndpoint);
    }
}
