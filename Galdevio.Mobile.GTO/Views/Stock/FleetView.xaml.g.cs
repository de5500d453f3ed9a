[assembly:global::Xamarin.Forms.Xaml.XamlResourceIdAttribute("Galdevio.Mobile.GTO.Views.Stock.FleetView.xaml", "Views/Stock/FleetView.xaml", typeof(global::Galdevio.Mobile.GTO.Views.Stock.FleetView))]

namespace Galdevio.Mobile.GTO.Views.Stock {
    
    
    [global::Xamarin.Forms.Xaml.XamlFilePathAttribute("D:\\a\\1\\s\\GTO\\Galdevio.Mobile.GTO\\Views\\Stock\\FleetView.xaml")]
    [global::Xamarin.Forms.Xaml.XamlCompilationAttribute(global::Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
    public partial class FleetView : global::Xamarin.Forms.ContentPage, Galdevio.Mobile.GTO.Models.Core.IPageLifetime {
        
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
        private global::Xamarin.Forms.ContentPage @this;
        
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
        private global::Galdevio.Mobile.GTO.UserControls.XConnectionStatus connstat;
        
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
        private global::Xamarin.Forms.SearchBar searchBar;
        
        public FleetView(Galdevio.Mobile.GTO.Interfaces.IGTO gto) {
            this.InitializeComponent();
            this.BindingContext = new Galdevio.Mobile.GTO.ViewModels.FleetViewModel(gto) {
                    Navigation = this.Navigation};
        }
        
        protected override async void OnAppearing() {
            base.OnAppearing();
            var viewModel = this.BindingContext as Galdevio.Mobile.GTO.Interfaces.ViewModels.IBaseViewModel;
            if ((viewModel != null)) {
                await viewModel.InitModels();
            }
        }
        
        public void CleanupPage() {
        }
        
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
        private void InitializeComponent() {
            global::Xamarin.Forms.Xaml.Extensions.LoadFromXaml(this, typeof(FleetView));
            this.@this = this.FindByName<global::Xamarin.Forms.ContentPage>("this");
            this.connstat = this.FindByName<global::Galdevio.Mobile.GTO.UserControls.XConnectionStatus>("connstat");
            this.searchBar = this.FindByName<global::Xamarin.Forms.SearchBar>("searchBar");
        }
    }
}
