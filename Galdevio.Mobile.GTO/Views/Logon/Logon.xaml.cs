/*
 * Logon page that takes its LogonViewModel from the service locator, hands it the page's
 * navigation and a callback that toggles the navigation bar, and starts with the bar hidden.
 * Appearing awaits InitModels and disappearing unsubscribes the view model. The register-account
 * button opens the account web page.
 */
using System;
using System.Threading.Tasks;
using CommonServiceLocator;
using Galdevio.Mobile.GTO.Interfaces;
using Galdevio.Mobile.GTO.Interfaces.ViewModels;
using Galdevio.Mobile.GTO.Models.Core;
using Galdevio.Mobile.GTO.Pages.Web;
using Galdevio.Mobile.GTO.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Galdevio.Mobile.GTO.Views.Logon
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Logon : ContentPage, IPageLifetime
    {
        public Logon()
        {
            InitializeComponent();
            // The cast needs the locator to return a LogonViewModel for ILogonViewModel; any other
            // implementation throws InvalidCastException here.
            var viewModel = (LogonViewModel)ServiceLocator.Current.GetInstance<ILogonViewModel>();
            viewModel.Navigation = Navigation;
            viewModel.NavigationService = Navigation;
            // Flips the bar's current state rather than setting one, so two calls bring it back to
            // where it was; it finishes synchronously.
            viewModel.SwitchNavigationBarOnOff = () =>
            {
                NavigationPage.SetHasNavigationBar(this, !NavigationPage.GetHasNavigationBar(this));
                return Task.CompletedTask;
            };
            BindingContext = viewModel;
            NavigationPage.SetHasNavigationBar(this, false);
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            if (BindingContext is IBaseViewModel viewModel)
            {
                await viewModel.InitModels();
            }
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            CleanupPage();
        }

        public void CleanupPage()
        {
            (BindingContext as IBaseViewModel)?.Unsubscribe();
        }

        async void RegisterAccount_Clicked(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new Web(WebUrl.Logon_RegisterManageAccount, ServiceLocator.Current.GetInstance<IGTO>()));
        }
    }
}
