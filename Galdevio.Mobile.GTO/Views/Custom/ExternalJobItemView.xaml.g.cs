// The part XamlG generates from ExternalJobItemView.xaml: base class, x:Name fields, InitializeComponent.
namespace Galdevio.Mobile.GTO.Views.Custom {
    
    [global::Xamarin.Forms.Xaml.XamlFilePathAttribute("src\\Galdevio.Mobile.GTO\\Views\\Custom\\ExternalJobItemView.xaml")]
    public partial class ExternalJobItemView : global::Xamarin.Forms.ContentPage {
        
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
        private void InitializeComponent() {
            global::Xamarin.Forms.Xaml.Extensions.LoadFromXaml(this, typeof(ExternalJobItemView));
        }
    }
}
