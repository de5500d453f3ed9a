// The part XamlG generates from AppStyles.xaml: base class, InitializeComponent.
namespace Galdevio.Mobile.GTO.Resources {
    
    [global::Xamarin.Forms.Xaml.XamlFilePathAttribute("src\\Galdevio.Mobile.GTO\\Resources\\AppStyles.xaml")]
    public partial class AppStyles : global::Xamarin.Forms.ResourceDictionary {
        
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
        private void InitializeComponent() {
            global::Xamarin.Forms.Xaml.Extensions.LoadFromXaml(this, typeof(AppStyles));
        }
    }
}
