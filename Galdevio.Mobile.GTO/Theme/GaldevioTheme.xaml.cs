using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Galdevio.Mobile.GTO.Theme
{
    /// <summary>
    /// The colours of the Galdevio blue, set by Theming.SetTheme as the app's first merged dictionary.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class GaldevioTheme : ResourceDictionary
    {
        public GaldevioTheme()
        {
            // Loads this theme's colour keys from the XAML; the dictionary holds none before this.
            InitializeComponent();
        }
    }
}
