// The part XamlG generates from GaldevioTheme.xaml: base class, InitializeComponent.
namespace Galdevio.Mobile.GTO.Theme {
    
    [global::Xamarin.Forms.Xaml.XamlFilePathAttribute("src\\Galdevio.Mobile.GTO\\Theme\\GaldevioTheme.xaml")]
    public partial class GaldevioTheme : global::Xamarin.Forms.ResourceDictionary {
        
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
        private void InitializeComponent() {
            global::Xamarin.Forms.Xaml.Extensions.LoadFromXaml(this, typeof(GaldevioTheme));
        }
    }
}
