// The part XamlG generates from ExternalJobListView.xaml: base class, x:Name fields, InitializeComponent.
namespace Galdevio.Mobile.GTO.Views.Custom {
    
    [global::Xamarin.Forms.Xaml.XamlFilePathAttribute("src\\Galdevio.Mobile.GTO\\Views\\Custom\\ExternalJobListView.xaml")]
    public partial class ExternalJobListView : global::Xamarin.Forms.ContentPage {
        
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
        private global::Galdevio.Mobile.GTO.UserControls.ExtendedSearchBar searchBar;
        
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
        private void InitializeComponent() {
            global::Xamarin.Forms.Xaml.Extensions.LoadFromXaml(this, typeof(ExternalJobListView));
            this.@searchBar = this.FindByName<global::Galdevio.Mobile.GTO.UserControls.ExtendedSearchBar>("searchBar");
        }
    }
}
