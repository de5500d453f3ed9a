// The part XamlG generates from ExternalCompanyListView.xaml: base class, x:Name fields, InitializeComponent.
namespace Galdevio.Mobile.GTO.Views.Custom {
    
    [global::Xamarin.Forms.Xaml.XamlFilePathAttribute("src\\Views\\Custom\\ExternalCompanyListView.xaml")]
    public partial class ExternalCompanyListView : global::Xamarin.Forms.ContentPage {
        
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
        private global::Xamarin.Forms.SearchBar searchBar;
        
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
        private void InitializeComponent() {
            global::Xamarin.Forms.Xaml.Extensions.LoadFromXaml(this, typeof(ExternalCompanyListView));
            this.@searchBar = this.FindByName<global::Xamarin.Forms.SearchBar>("searchBar");
        }
    }
}
