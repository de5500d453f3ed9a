/*
 * Shows a page for selling a cylinder stock item, with all its data and actions held in a
 * SellStockViewModel built from the constructor's arguments. The code-behind only filters the
 * quantity field to digits, flashes tapped frames and pops back. CleanupPage releases the view
 * model's subscriptions when the page is done.
 */
using Galdevio.Mobile.GTO.Interfaces;
using Galdevio.Mobile.GTO.Interfaces.ViewModels;
using Galdevio.Mobile.GTO.Models.Core;
using Galdevio.Mobile.GTO.Models.Stock;
using Galdevio.Mobile.GTO.UserControls;
using Galdevio.Mobile.GTO.ViewModels;
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Galdevio.Mobile.GTO.Views.Stock
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SellStockView : ContentPage, IPageLifetime
    {
        public SellStockView(string title,
                             CylinderGroup _stockItem,
                             ILocation location,
                             IEndCustomer customer,
                             IGTO gTO,
                             Guid job = new Guid(),
                             bool returning = false,
                             bool toWholesaler = false,
                             bool pickup = false)
        {
            InitializeComponent();

            // The view model gets this page's Navigation so it can move between pages itself.
            BindingContext = new SellStockViewModel(_stockItem, location, customer, job, returning, toWholesaler, pickup, gTO)
            {
                Title = title,
                Navigation = Navigation
            };
        }

        private void Quantity_TextChanged(object sender, TextChangedEventArgs e)
        {
            // A change is only checked when both old and new texts exist; if the new text has any
            // non-digit, e.g. "12a", it reverts to "12". Empty text passes, so clearing is
            // allowed.
            if (e != null && e.NewTextValue != null && e.OldTextValue != null)
                if (!e.NewTextValue.All(char.IsDigit))
                    qty.Text = e.OldTextValue;
        }

        private async void FrameTapped(object sender, EventArgs e)
        {
            var frame = sender as Frame;
            // Dips to 10% opacity and back, 100 ms each, as tap feedback.
            await frame.FadeTo(0.1, 100);
            await frame.FadeTo(1, 100);
        }

        private async void NavigateBack(object sender, EventArgs e)
        {
            await Navigation.PopAsync();
        }

        public void CleanupPage()
        {
            if (BindingContext is IBaseViewModel vm)
            {
                // Only view models implementing IBaseViewModel are unsubscribed.
                vm.Unsubscribe();
            }
        }
    }
}
