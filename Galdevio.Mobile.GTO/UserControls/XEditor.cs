using Xamarin.Forms;

namespace Galdevio.Mobile.GTO.UserControls
{
    /// <summary>
    /// The app's multi-line editor (drawn without the platform underline).
    /// </summary>
    public class XEditor : Editor
    {
    }
}
