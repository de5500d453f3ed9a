using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Galdevio.Mobile.GTO.Resources
{
    /// <summary>
    /// The app-wide resources besides the theme colours: the FontAwesome font, the converters, the label and frame styles and
    /// the group header template the pages look up. Merged after the theme dictionary, which Theming.SetTheme replaces.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AppStyles : ResourceDictionary
    {
        public AppStyles()
        {
            // Loads the XAML into this dictionary; its keys can't be looked up before this runs.
            InitializeComponent();
        }
    }
}
