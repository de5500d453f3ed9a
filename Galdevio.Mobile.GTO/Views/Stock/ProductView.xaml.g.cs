// The part XamlG generates from ProductView.xaml: base class, x:Name fields, InitializeComponent.
namespace Galdevio.Mobile.GTO.Views.Stock {
    
    [global::Xamarin.Forms.Xaml.XamlFilePathAttribute("src\\Galdevio.Mobile.GTO.Android\\Galdevio.Mobile.GTO\\Views\\Stock\\ProductView.xaml")]
    public partial class ProductView : global::Xamarin.Forms.ContentPage {
        
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
        private global::Galdevio.Mobile.GTO.UserControls.GWPCalculator gwpCalculator;
        
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
        private void InitializeComponent() {
            global::Xamarin.Forms.Xaml.Extensions.LoadFromXaml(this, typeof(ProductView));
            this.@gwpCalculator = this.FindByName<global::Galdevio.Mobile.GTO.UserControls.GWPCalculator>("gwpCalculator");
        }
    }
}
