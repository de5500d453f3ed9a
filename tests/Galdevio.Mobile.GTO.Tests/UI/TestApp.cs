using Galdevio.Mobile.GTO.Resources;
using Galdevio.Mobile.GTO.Theme;
using Xamarin.Forms;
using Xunit;

namespace Galdevio.Mobile.GTO.Tests.UI
{
    // A plain application holding the app's resources as the app merges them: the theme first, then the app-wide styles.
    sealed class TestApp : Application
    {
        public TestApp()
        {
            Resources.MergedDictionaries.Add(new GaldevioTheme());
            Resources.MergedDictionaries.Add(new AppStyles());
        }
    }

    // The UI tests share Application.Current, so they run one after another.
    [CollectionDefinition("UI")]
    public sealed class UICollection { }
}
