// The part XamlG generates from CreatJobView.xaml: base class, x:Name fields, InitializeComponent.
namespace Galdevio.Mobile.GTO.Views.FGas {
    
    [global::Xamarin.Forms.Xaml.XamlFilePathAttribute("src\\Galdevio.Mobile.GTO\\Views\\FGas\\CreatJobView.xaml")]
    public partial class CreatJobView : global::Xamarin.Forms.ContentPage {
        
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
        private global::Galdevio.Mobile.GTO.UserControls.DismissableEntry workRef;
        
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
        private void InitializeComponent() {
            global::Xamarin.Forms.Xaml.Extensions.LoadFromXaml(this, typeof(CreatJobView));
            this.@workRef = this.FindByName<global::Galdevio.Mobile.GTO.UserControls.DismissableEntry>("workRef");
        }
    }
}
