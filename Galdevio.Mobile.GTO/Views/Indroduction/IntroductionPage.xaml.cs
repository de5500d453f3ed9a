/*
 * Introduction page that hides the navigation bar, loads its view model's data each time it
 * appears, and records the checkbox state both on the view model and in the app's persisted
 * properties.
 */
#pragma warning disable CS1591

using Xamarin.Forms;

namespace Galdevio.Mobile.GTO.Views.Indroduction {
    [global::Xamarin.Forms.Xaml.XamlCompilationAttribute(global::Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
    public partial class IntroductionPage : global::Xamarin.Forms.ContentPage {
        
        public IntroductionPage() {
            this.InitializeComponent();
            
            // The view model gets this page's Navigation.
            this.BindingContext = new Galdevio.Mobile.GTO.ViewModels.IntroductionPageViewModel{Navigation = this.Navigation};
            global::Xamarin.Forms.NavigationPage.SetHasNavigationBar(this, false);
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            
            if (this.BindingContext is Galdevio.Mobile.GTO.Interfaces.ViewModels.IBaseViewModel viewModel)
            {
                // Runs on every appearance, not just the first; since OnAppearing is async void,
                // the caller doesn't wait for this call.
                await viewModel.InitModels();
            }
        }

        public void OnCheckedUnchecked(object sender, CheckedChangedEventArgs eventArgs)
        {
            var checkBox = sender as CheckBox;
            if (this.BindingContext is Galdevio.Mobile.GTO.ViewModels.IntroductionPageViewModel viewModel)
            {
                viewModel.DonNotShowAgain = checkBox.IsChecked;
                // SavePropertiesAsync is not awaited, so the handler returns before the save
                // finishes.
                Application.Current.Properties["DonNotShowAgain"] = checkBox.IsChecked;
                Application.Current.SavePropertiesAsync();
            }
        }
    }
}
#pragma warning restore CS1591
