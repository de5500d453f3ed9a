// The part XamlG generates from LandingView.xaml: base class, x:Name fields, InitializeComponent.
namespace Galdevio.Mobile.GTO.Views.Logon {
    
    [global::Xamarin.Forms.Xaml.XamlFilePathAttribute("src\\Galdevio.Mobile.GTO\\Views\\Logon\\LandingView.xaml")]
    public partial class LandingView : global::Xamarin.Forms.ContentPage {
        
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
        private global::Xamarin.Forms.Button productInfo;
        
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
        private global::Xamarin.Forms.Button jobs;
        
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
        private global::Xamarin.Forms.Button customers;
        
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
        private global::Xamarin.Forms.Button external;
        
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
        private global::Xamarin.Forms.Button fleetManager;
        
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
        private global::Xamarin.Forms.Button consolidation;
        
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
        private global::Xamarin.Forms.Button rfpStock;
        
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
        private global::Xamarin.Forms.Button vouchers;
        
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
        private global::Xamarin.Forms.Button fleetView;
        
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
        private global::Xamarin.Forms.Button returnView;
        
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
        private global::Xamarin.Forms.Button indirectPhotoUpload;
        
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
        private global::Xamarin.Forms.Button gallery;
        
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
        private global::Xamarin.Forms.Button help;
        
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
        private global::Xamarin.Forms.Button settings;
        
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
        private global::Xamarin.Forms.Button logout;
        
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
        private global::Xamarin.Forms.Button sync;
        
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
        private global::Xamarin.Forms.Label syncCounter;
        
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
        private void InitializeComponent() {
            global::Xamarin.Forms.Xaml.Extensions.LoadFromXaml(this, typeof(LandingView));
            this.@productInfo = this.FindByName<global::Xamarin.Forms.Button>("productInfo");
            this.@jobs = this.FindByName<global::Xamarin.Forms.Button>("jobs");
            this.@customers = this.FindByName<global::Xamarin.Forms.Button>("customers");
            this.@external = this.FindByName<global::Xamarin.Forms.Button>("external");
            this.@fleetManager = this.FindByName<global::Xamarin.Forms.Button>("fleetManager");
            this.@consolidation = this.FindByName<global::Xamarin.Forms.Button>("consolidation");
            this.@rfpStock = this.FindByName<global::Xamarin.Forms.Button>("rfpStock");
            this.@vouchers = this.FindByName<global::Xamarin.Forms.Button>("vouchers");
            this.@fleetView = this.FindByName<global::Xamarin.Forms.Button>("fleetView");
            this.@returnView = this.FindByName<global::Xamarin.Forms.Button>("returnView");
            this.@indirectPhotoUpload = this.FindByName<global::Xamarin.Forms.Button>("indirectPhotoUpload");
            this.@gallery = this.FindByName<global::Xamarin.Forms.Button>("gallery");
            this.@help = this.FindByName<global::Xamarin.Forms.Button>("help");
            this.@settings = this.FindByName<global::Xamarin.Forms.Button>("settings");
            this.@logout = this.FindByName<global::Xamarin.Forms.Button>("logout");
            this.@sync = this.FindByName<global::Xamarin.Forms.Button>("sync");
            this.@syncCounter = this.FindByName<global::Xamarin.Forms.Label>("syncCounter");
        }
    }
}
