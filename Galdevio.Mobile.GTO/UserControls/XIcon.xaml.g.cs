// The part XamlG generates from XIcon.xaml: base class, x:Name fields, InitializeComponent.
namespace Galdevio.Mobile.GTO.UserControls {
    
    [global::Xamarin.Forms.Xaml.XamlFilePathAttribute("src\\Galdevio.Mobile.GTO\\Galdevio.Mobile.GTO\\UserControls\\XIcon.xaml")]
    public partial class XIcon : global::Xamarin.Forms.Frame {
        
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
        private global::Xamarin.Forms.Frame frm;
        
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
        private global::Xamarin.Forms.Label lbl;
        
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
        private void InitializeComponent() {
            global::Xamarin.Forms.Xaml.Extensions.LoadFromXaml(this, typeof(XIcon));
            this.@frm = this.FindByName<global::Xamarin.Forms.Frame>("frm");
            this.@lbl = this.FindByName<global::Xamarin.Forms.Label>("lbl");
        }
    }
}
