// The part XamlG generates from ExchangeStock.xaml: base class, x:Name fields, InitializeComponent.
namespace Galdevio.Mobile.GTO.Views.Stock {
    
    [global::Xamarin.Forms.Xaml.XamlFilePathAttribute("src\\GTO\\Galdevio.Mobile.GTO\\Views\\Stock\\ExchangeStock.xaml")]
    public partial class ExchangeStock : global::Xamarin.Forms.ContentPage {
        
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
        private global::Galdevio.Mobile.GTO.UserControls.XConnectionStatus connstat;
        
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
        private global::Galdevio.Mobile.GTO.UserControls.AutoCompleteEntry giveCylinderEntry;
        
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
        private global::Galdevio.Mobile.GTO.UserControls.DismissableEntry giveCapacityEntry;
        
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
        private global::Galdevio.Mobile.GTO.UserControls.DismissableEntry collectCylinderEntry;
        
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
        private global::Galdevio.Mobile.GTO.UserControls.DismissableEntry productWeightEntry;
        
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
        private void InitializeComponent() {
            global::Xamarin.Forms.Xaml.Extensions.LoadFromXaml(this, typeof(ExchangeStock));
            this.@connstat = this.FindByName<global::Galdevio.Mobile.GTO.UserControls.XConnectionStatus>("connstat");
            this.@giveCylinderEntry = this.FindByName<global::Galdevio.Mobile.GTO.UserControls.AutoCompleteEntry>("giveCylinderEntry");
            this.@giveCapacityEntry = this.FindByName<global::Galdevio.Mobile.GTO.UserControls.DismissableEntry>("giveCapacityEntry");
            this.@collectCylinderEntry = this.FindByName<global::Galdevio.Mobile.GTO.UserControls.DismissableEntry>("collectCylinderEntry");
            this.@productWeightEntry = this.FindByName<global::Galdevio.Mobile.GTO.UserControls.DismissableEntry>("productWeightEntry");
        }
    }
}
