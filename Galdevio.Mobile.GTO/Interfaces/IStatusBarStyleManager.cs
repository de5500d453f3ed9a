using Xamarin.Forms;

namespace Galdevio.Mobile.GTO.Interfaces
{
    /// <summary>
    /// The phone's status bar, coloured with the theme (the platform head provides it).
    /// </summary>
    public interface IStatusBarStyleManager
    {
        void SetTheme(Color color);
    }
}
