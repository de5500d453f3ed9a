// The part XamlG generates from EnterReferenceView.xaml: base class, x:Name fields, InitializeComponent.
namespace Galdevio.Mobile.GTO.Views.PopUps {
    
    [global::Xamarin.Forms.Xaml.XamlFilePathAttribute("src\\GTO\\Galdevio.Mobile.GTO\\Views\\PopUps\\EnterReferenceView.xaml")]
    public partial class EnterReferenceView : global::Rg.Plugins.Popup.Pages.PopupPage {
        
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
        private global::Galdevio.Mobile.GTO.UserControls.EntryCellView entry;
        
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
        private void InitializeComponent() {
            global::Xamarin.Forms.Xaml.Extensions.LoadFromXaml(this, typeof(EnterReferenceView));
            this.@entry = this.FindByName<global::Galdevio.Mobile.GTO.UserControls.EntryCellView>("entry");
        }
    }
}
