/*
 * Page for choosing an external company, whose view model is built from the injected services and
 * the settings flag. Each time the page appears it asks the view model to load its models, and
 * CleanupPage unsubscribes the view model when the page's lifetime ends. Tapped frames get a brief
 * fade as visual feedback.
 */
using System;
using Galdevio.Mobile.GTO.Interfaces;
using Galdevio.Mobile.GTO.Models.Core;
using Galdevio.Mobile.GTO.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Galdevio.Mobile.GTO.Interfaces.ViewModels;
using Galdevio.Mobile.GTO.Interfaces.ICore;

namespace Galdevio.Mobile.GTO.Views.Custom
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ExternalCompanyListView : ContentPage, IPageLifetime
    {
        public ExternalCompanyListView(IGTO gTO, IExternalCommsAccess externalCommsAccess, IEquipmentCore equipmentCore, bool isFromSettings = false)
        {
            InitializeComponent();
            // Navigation is set in the initializer, after the constructor has run, so the view
            // model can push or pop pages on this page's stack.
            BindingContext = new ExternalCompanyListViewModel(gTO, externalCommsAccess, equipmentCore, isFromSettings)
            {
                Title = "Select Company",
                Navigation = Navigation
            };
        }

        public void CleanupPage()
        {
            var viewModel = BindingContext as IBaseViewModel;
            viewModel?.Unsubscribe();
        }

        private async void NavigateBack(object sender, EventArgs e)
        {
            await Navigation.PopAsync();
        }

        private async void FrameTapped(object sender, EventArgs e)
        {
            var frame = sender as View;
            // Fades to 10% opacity over 100 ms and back over another 100 ms, about 200 ms in all.
            await frame.FadeTo(0.1, 100);
            await frame.FadeTo(1, 100);
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            var viewModel = BindingContext as IBaseViewModel;
            if (viewModel != null)
            {
                // This runs on every appearance, so models reload when the user comes back from a
                // pushed page.
                await viewModel.InitModels();
            }
        }
    }
}
