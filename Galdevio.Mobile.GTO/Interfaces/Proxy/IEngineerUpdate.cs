/*
 * Marker interface in the proxy namespace; it declares no members.
 */
namespace Galdevio.Mobile.GTO.Interfaces.Proxy
{
    public interface IEngineerUpdate
    {
    }
}
