/*
 * Applies a theme by integer key and exposes its ResourceDictionary.
 */
using Xamarin.Forms;

namespace Galdevio.Mobile.GTO.Interfaces
{
    public interface ITheming
    {
        void SetTheme(int key);
        ResourceDictionary Theme { get; set; }
    }
}
