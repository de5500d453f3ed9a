// The part XamlG generates from DrararioTheme.xaml: base class, InitializeComponent.
namespace Galdevio.Mobile.GTO.Theme {
    
    [global::Xamarin.Forms.Xaml.XamlFilePathAttribute("src\\Galdevio.Mobile.GTO\\Theme\\DrararioTheme.xaml")]
    public partial class DrararioTheme : global::Xamarin.Forms.ResourceDictionary {
        
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
        private void InitializeComponent() {
            global::Xamarin.Forms.Xaml.Extensions.LoadFromXaml(this, typeof(DrararioTheme));
        }
    }
}
