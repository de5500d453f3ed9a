// The part XamlG generates from ExternalListView.xaml: base class, x:Name fields, InitializeComponent.
namespace Galdevio.Mobile.GTO.Views.Custom {
    
    [global::Xamarin.Forms.Xaml.XamlFilePathAttribute("src\\Galdevio.Mobile.GTO.Android\\obj\\Debug\\90\\l\\l\\q\\mono.android\\src\\Views\\Custom\\ExternalListView.xaml")]
    public partial class ExternalListView : global::Xamarin.Forms.ContentPage {
        
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
        private global::Galdevio.Mobile.GTO.UserControls.ExtendedSearchBar searchBar;
        
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
        private void InitializeComponent() {
            global::Xamarin.Forms.Xaml.Extensions.LoadFromXaml(this, typeof(ExternalListView));
            this.@searchBar = this.FindByName<global::Galdevio.Mobile.GTO.UserControls.ExtendedSearchBar>("searchBar");
        }
    }
}
