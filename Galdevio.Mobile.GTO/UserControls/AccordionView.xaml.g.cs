// The part XamlG generates from AccordionView.xaml: base class, x:Name fields, InitializeComponent.
namespace Galdevio.Mobile.GTO.UserControls {
    
    [global::Xamarin.Forms.Xaml.XamlFilePathAttribute("src\\_bin\\Debug\\UserControls\\AccordionView.xaml")]
    public partial class AccordionView : global::Xamarin.Forms.ContentView {
        
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
        private global::Xamarin.Forms.ContentView @this;
        
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
        private global::Xamarin.Forms.Frame iconFrm;
        
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
        private global::Xamarin.Forms.Label icon;
        
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
        private global::Xamarin.Forms.ContentView mainView;
        
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
        private void InitializeComponent() {
            global::Xamarin.Forms.Xaml.Extensions.LoadFromXaml(this, typeof(AccordionView));
            this.@this = this.FindByName<global::Xamarin.Forms.ContentView>("this");
            this.@iconFrm = this.FindByName<global::Xamarin.Forms.Frame>("iconFrm");
            this.@icon = this.FindByName<global::Xamarin.Forms.Label>("icon");
            this.@mainView = this.FindByName<global::Xamarin.Forms.ContentView>("mainView");
        }
    }
}
