// The part XamlG generates from SettingsView.xaml: base class, x:Name fields, InitializeComponent.
namespace Galdevio.Mobile.GTO.Views.Settings {
    
    [global::Xamarin.Forms.Xaml.XamlFilePathAttribute("src\\Galdevio.Mobile.GTO\\Views\\Settings\\SettingsView.xaml")]
    public partial class SettingsView : global::Xamarin.Forms.ContentPage {
        
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
        private global::Xamarin.Forms.Switch autoSync;
        
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
        private global::Xamarin.Forms.Switch autoOpenSearch;
        
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
        private global::Xamarin.Forms.Picker listGroupMode;
        
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
        private global::Xamarin.Forms.Picker theme;
        
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
        private global::Xamarin.Forms.Button switchCompany;
        
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
        private global::Xamarin.Forms.Button refreshAllData;
        
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
        private global::Xamarin.Forms.Button refreshPermissions;
        
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
        private global::Xamarin.Forms.Button sendLogs;
        
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
        private global::Xamarin.Forms.Button reset;
        
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
        private global::Xamarin.Forms.Button save;
        
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
        private void InitializeComponent() {
            global::Xamarin.Forms.Xaml.Extensions.LoadFromXaml(this, typeof(SettingsView));
            this.@autoSync = this.FindByName<global::Xamarin.Forms.Switch>("autoSync");
            this.@autoOpenSearch = this.FindByName<global::Xamarin.Forms.Switch>("autoOpenSearch");
            this.@listGroupMode = this.FindByName<global::Xamarin.Forms.Picker>("listGroupMode");
            this.@theme = this.FindByName<global::Xamarin.Forms.Picker>("theme");
            this.@switchCompany = this.FindByName<global::Xamarin.Forms.Button>("switchCompany");
            this.@refreshAllData = this.FindByName<global::Xamarin.Forms.Button>("refreshAllData");
            this.@refreshPermissions = this.FindByName<global::Xamarin.Forms.Button>("refreshPermissions");
            this.@sendLogs = this.FindByName<global::Xamarin.Forms.Button>("sendLogs");
            this.@reset = this.FindByName<global::Xamarin.Forms.Button>("reset");
            this.@save = this.FindByName<global::Xamarin.Forms.Button>("save");
        }
    }
}
