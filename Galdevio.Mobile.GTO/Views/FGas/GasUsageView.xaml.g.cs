// The part XamlG generates from GasUsageView.xaml: base class, x:Name fields, InitializeComponent.
namespace Galdevio.Mobile.GTO.Views.FGas {
    
    [global::Xamarin.Forms.Xaml.XamlFilePathAttribute("src\\Galdevio.Mobile.GTO\\Views\\FGas\\GasUsageView.xaml")]
    public partial class GasUsageView : global::Xamarin.Forms.ContentPage {
        
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
        private global::Galdevio.Mobile.GTO.UserControls.GWPCalculator gwpCalculator;
        
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
        private void InitializeComponent() {
            global::Xamarin.Forms.Xaml.Extensions.LoadFromXaml(this, typeof(GasUsageView));
            this.@gwpCalculator = this.FindByName<global::Galdevio.Mobile.GTO.UserControls.GWPCalculator>("gwpCalculator");
        }
    }
}
