/*
 * Server endpoint with a key, security flag, server and friendly names, and a read-only full URL.
 */
namespace Galdevio.Mobile.GTO.Interfaces
{
    public interface ITargetEndpoint
    {
        int TargetEndpointKey { get; set; }
        bool IsSecure { get; set; }
        string ServerName { get; set; }
        string FriendlyName { get; set; }
        string FullUrl { get; }
    }
}
