// The part XamlG generates from SellTransferListView.xaml: base class, x:Name fields, InitializeComponent.
namespace Galdevio.Mobile.GTO.Views.FGas {
    
    [global::Xamarin.Forms.Xaml.XamlFilePathAttribute("src\\Galdevio.Mobile.GTO_Dorbenix_\\Galdevio.Mobile.GTO\\Views\\FGas\\SellTransferListView.xaml")]
    public partial class SellTransferListView : global::Xamarin.Forms.ContentPage {
        
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
        private global::Xamarin.Forms.ContentPage @this;
        
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
        private global::Galdevio.Mobile.GTO.UserControls.XConnectionStatus connstat;
        
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
        private global::Xamarin.Forms.SearchBar searchBar;
        
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
        private global::Galdevio.Mobile.GTO.UserControls.XSegmentedControl seg;
        
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
        private void InitializeComponent() {
            global::Xamarin.Forms.Xaml.Extensions.LoadFromXaml(this, typeof(SellTransferListView));
            this.@this = this.FindByName<global::Xamarin.Forms.ContentPage>("this");
            this.@connstat = this.FindByName<global::Galdevio.Mobile.GTO.UserControls.XConnectionStatus>("connstat");
            this.@searchBar = this.FindByName<global::Xamarin.Forms.SearchBar>("searchBar");
            this.@seg = this.FindByName<global::Galdevio.Mobile.GTO.UserControls.XSegmentedControl>("seg");
        }
    }
}
