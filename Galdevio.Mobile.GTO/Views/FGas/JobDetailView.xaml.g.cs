// The part XamlG generates from JobDetailView.xaml: base class, x:Name fields, InitializeComponent.
namespace Galdevio.Mobile.GTO.Views.FGas {
    
    [global::Xamarin.Forms.Xaml.XamlFilePathAttribute("src\\GTO\\Galdevio.Mobile.GTO\\Views\\FGas\\JobDetailView.xaml")]
    public partial class JobDetailView : global::Xamarin.Forms.ContentPage {
        
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
        private global::Xamarin.Forms.ScrollView sv;
        
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
        private global::Xamarin.Forms.StackLayout sl;
        
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
        private global::SignaturePad.Forms.SignaturePadView signaturePad;
        
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
        private void InitializeComponent() {
            global::Xamarin.Forms.Xaml.Extensions.LoadFromXaml(this, typeof(JobDetailView));
            this.@sv = this.FindByName<global::Xamarin.Forms.ScrollView>("sv");
            this.@sl = this.FindByName<global::Xamarin.Forms.StackLayout>("sl");
            this.@signaturePad = this.FindByName<global::SignaturePad.Forms.SignaturePadView>("signaturePad");
        }
    }
}
