// The part XamlG generates from ConsolidationView.xaml: base class, x:Name fields, InitializeComponent.
namespace Galdevio.Mobile.GTO.Views.Stock {
    
    [global::Xamarin.Forms.Xaml.XamlFilePathAttribute("src\\Galdevio.Mobile.GTO\\Views\\Stock\\ConsolidationView.xaml")]
    public partial class ConsolidationView : global::Xamarin.Forms.ContentPage {
        
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
        private global::Galdevio.Mobile.GTO.UserControls.XConnectionStatus connstat;
        
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
        private global::Galdevio.Mobile.GTO.UserControls.AutoCompleteEntry sourceEntry;
        
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
        private global::Galdevio.Mobile.GTO.UserControls.AutoCompleteEntry targetEntry;
        
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
        private global::Galdevio.Mobile.GTO.UserControls.DismissableEntry massEntry;
        
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
        private global::Xamarin.Forms.Slider slider;
        
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
        private void InitializeComponent() {
            global::Xamarin.Forms.Xaml.Extensions.LoadFromXaml(this, typeof(ConsolidationView));
            this.@connstat = this.FindByName<global::Galdevio.Mobile.GTO.UserControls.XConnectionStatus>("connstat");
            this.@sourceEntry = this.FindByName<global::Galdevio.Mobile.GTO.UserControls.AutoCompleteEntry>("sourceEntry");
            this.@targetEntry = this.FindByName<global::Galdevio.Mobile.GTO.UserControls.AutoCompleteEntry>("targetEntry");
            this.@massEntry = this.FindByName<global::Galdevio.Mobile.GTO.UserControls.DismissableEntry>("massEntry");
            this.@slider = this.FindByName<global::Xamarin.Forms.Slider>("slider");
        }
    }
}
