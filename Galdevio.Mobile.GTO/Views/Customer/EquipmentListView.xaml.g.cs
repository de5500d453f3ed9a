// The part XamlG generates from EquipmentListView.xaml: base class, x:Name fields, InitializeComponent.
namespace Galdevio.Mobile.GTO.Views.Customer {
    
    [global::Xamarin.Forms.Xaml.XamlFilePathAttribute("src\\GTO\\Views\\Customer\\EquipmentListView.xaml")]
    public partial class EquipmentListView : global::Xamarin.Forms.ContentPage {
        
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
        private global::Xamarin.Forms.ContentPage @this;
        
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
        private global::Galdevio.Mobile.GTO.UserControls.XConnectionStatus connStatus;
        
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
        private global::Xamarin.Forms.SearchBar searchBar;
        
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
        private void InitializeComponent() {
            global::Xamarin.Forms.Xaml.Extensions.LoadFromXaml(this, typeof(EquipmentListView));
            this.@this = this.FindByName<global::Xamarin.Forms.ContentPage>("this");
            this.@connStatus = this.FindByName<global::Galdevio.Mobile.GTO.UserControls.XConnectionStatus>("connStatus");
            this.@searchBar = this.FindByName<global::Xamarin.Forms.SearchBar>("searchBar");
        }
    }
}
