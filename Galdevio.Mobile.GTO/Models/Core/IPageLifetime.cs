/*
 * Public contract with a single parameterless, void CleanupPage method.
 */
namespace Galdevio.Mobile.GTO.Models.Core
{
    public interface IPageLifetime
    {
        void CleanupPage();
    }
}
