// The part XamlG generates from IntroductionPage.xaml: base class, x:Name fields, InitializeComponent.
namespace Galdevio.Mobile.GTO.Views.Indroduction {
    
    [global::Xamarin.Forms.Xaml.XamlFilePathAttribute("src\\_obj\\Debug\\IntroductionPage.xaml")]
    public partial class IntroductionPage : global::Xamarin.Forms.ContentPage {
        
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
        private global::Xamarin.Forms.CarouselView carouselView;
        
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
        private global::Xamarin.Forms.IndicatorView indicatorView;
        
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
        private void InitializeComponent() {
            global::Xamarin.Forms.Xaml.Extensions.LoadFromXaml(this, typeof(IntroductionPage));
            this.@carouselView = this.FindByName<global::Xamarin.Forms.CarouselView>("carouselView");
            this.@indicatorView = this.FindByName<global::Xamarin.Forms.IndicatorView>("indicatorView");
        }
    }
}
