/*
 * A Xamarin.Forms page that builds a CFMViewModel2 from its constructor arguments and sets it as
 * the binding context. The page then drives that view model through its lifetime: models load each
 * time the page appears, and subscriptions are dropped when CleanupPage is called. It also offers
 * a scan command that fills the search bar, a short fade on tapped frames and a back-navigation
 * handler.
 */
using System;
using System.Windows.Input;
using Galdevio.Mobile.GTO.Helpers;
using Galdevio.Mobile.GTO.Interfaces;
using Galdevio.Mobile.GTO.Interfaces.ICore;
using Galdevio.Mobile.GTO.Interfaces.ViewModels;
using Galdevio.Mobile.GTO.Models.Core;
using Galdevio.Mobile.GTO.UserControls;
using Galdevio.Mobile.GTO.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Galdevio.Mobile.GTO.Views.Stock
{
    /// <summary>
    /// Represents the Cylinders page.
    /// </summary>
    /// <seealso cref="Xamarin.Forms.ContentPage" />
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CFMView2 : ContentPage, IPageLifetime
    {
        public CFMView2(
            string title,
            IGTO gTO,
            IExternalCommsAccess externalCommsAccess,
            IEquipmentCore equipmentCore,
            JobCore job = null,
            bool isForGasUsage = false,
            bool cylLookUpForSnapShot = false,
            string jobMovementAction = null)
        {
            InitializeComponent();
            _job = job;
            _gas = isForGasUsage;
            // The view model gets this page's Navigation so it can push and pop pages itself. The
            // object initializer runs after the CFMViewModel2 constructor, so Title and Navigation
            // are still unset inside that constructor.
            BindingContext = new CFMViewModel2(
                job,
                isForGasUsage,
                cylLookUpForSnapShot,
                jobMovementAction,
                gTO,
                externalCommsAccess,
                equipmentCore)
            {
                Title = title,
                Navigation = Navigation
            };
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            if (BindingContext is IBaseViewModel vm)
            {
                // This runs on every appearance, including a return from a pushed page, so
                // InitModels reloads each time.
                await vm.InitModels();
            }
        }

        /// <summary>
        /// The command is created on first access and then cached in _openScanner.
        /// </summary>
        public ICommand OpenScanner => _openScanner ?? (_openScanner = new Command(async () =>
        {

            var result = string.Empty;
            try
            {
                result = await Scanner.GetScannerData();
            }
            catch (Exception ex)
            {
                // On failure the exception message lands in the search bar in place of a scan
                // result.
                result = ex.Message;
            }

            searchBar.Text = result;

        }));

        private object _job;
        private bool _gas;
        private ICommand _openScanner;

        private async void FrameTapped(object sender, EventArgs e)
        {
            var frame = sender as Frame;
            // Dims the frame to 10% opacity and then restores it, each step taking 100 ms.
            await frame.FadeTo(0.1, 100);
            await frame.FadeTo(1, 100);
        }

        private async void NavigateBack(object sender, EventArgs e)
        {
            await Navigation.PopAsync();
        }

        public void CleanupPage()
        {
            // Only a binding context that implements IBaseViewModel is unsubscribed; any other is
            // left untouched.
            if (BindingContext is IBaseViewModel vm)
            {
                vm.Unsubscribe();
            }
        }
    }
}
