// The part XamlG generates from App.xaml: base class and InitializeComponent.
namespace Galdevio.Mobile.GTO {
    
    [global::Xamarin.Forms.Xaml.XamlFilePathAttribute("src\\Galdevio.Mobile.GTO\\App.xaml")]
    public partial class App : global::Xamarin.Forms.Application {
        
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
        private void InitializeComponent() {
            global::Xamarin.Forms.Xaml.Extensions.LoadFromXaml(this, typeof(App));
        }
    }
}
