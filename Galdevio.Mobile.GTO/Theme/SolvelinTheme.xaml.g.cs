// The part XamlG generates from SolvelinTheme.xaml: base class, InitializeComponent.
namespace Galdevio.Mobile.GTO.Theme {
    
    [global::Xamarin.Forms.Xaml.XamlFilePathAttribute("src\\Galdevio.Mobile.GTO\\Theme\\SolvelinTheme.xaml")]
    public partial class SolvelinTheme : global::Xamarin.Forms.ResourceDictionary {
        
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
        private void InitializeComponent() {
            global::Xamarin.Forms.Xaml.Extensions.LoadFromXaml(this, typeof(SolvelinTheme));
        }
    }
}
