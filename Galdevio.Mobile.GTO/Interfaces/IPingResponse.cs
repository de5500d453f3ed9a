/*
 * Result returned by ISyncService.Ping: a success flag and a message.
 */
namespace Galdevio.Mobile.GTO.Interfaces
{
    public interface IPingResponse
    {
        bool Success { get; set; }
        string Message { get; set; }
    }
}
