/*
 * A data holder for whether a ping succeeded, plus a message.
 */
using Galdevio.Mobile.GTO.Interfaces;

namespace Galdevio.Mobile.GTO.SyncEngine
{
    public class PingResponse : IPingResponse
    {
        public bool Success { get; set; }
        public string Message { get; set; }
    }
}
