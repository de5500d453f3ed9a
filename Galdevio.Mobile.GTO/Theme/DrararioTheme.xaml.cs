using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Galdevio.Mobile.GTO.Theme
{
    /// <summary>
    /// The colours of Drarario purple, set by Theming.SetTheme as the app's first merged dictionary.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DrararioTheme : ResourceDictionary
    {
        public DrararioTheme()
        {
            // Loads this theme's colour keys from the XAML; the dictionary holds none before this.
            InitializeComponent();
        }
    }
}
