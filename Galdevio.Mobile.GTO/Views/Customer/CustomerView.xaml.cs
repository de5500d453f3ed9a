/*
 * Builds the customer page in a fixed order: InitializeComponent loads the XAML, then a
 * CustomerViewModel becomes the binding context. That view model is unsubscribed every time the
 * page disappears.
 */
using System;
using Galdevio.Mobile.GTO.Interfaces;
using Galdevio.Mobile.GTO.Interfaces.ViewModels;
using Galdevio.Mobile.GTO.Models.Core;
using Galdevio.Mobile.GTO.ViewModels;
using Galdevio.Mobile.Locale;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Galdevio.Mobile.GTO.Views.Customer
{
    /// <summary>
    /// Adds or edits one customer (a new Guid adds one); Save shows the customer's validation message or goes back.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CustomerView : ContentPage, IPageLifetime
    {
        public CustomerView(Guid endCustomer_Guid, IGTO gTO)
        {
            InitializeComponent();
            // Navigation and Title are set in the object initializer, which runs after the
            // CustomerViewModel constructor returns. So the constructor itself still sees them
            // unset.
            BindingContext = new CustomerViewModel(endCustomer_Guid, gTO)
            {
                Navigation = Navigation,
                Title = AppResources.Pages_Customer_Customer_Customer
            };
        }

        /// <summary>
        /// Does nothing when the binding context is not an IBaseViewModel.
        /// </summary>
        public void CleanupPage()
        {
            (BindingContext as IBaseViewModel)?.Unsubscribe();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // This runs on every disappearance, including when another page is pushed over this
            // one. Unlike SequentialEquipmentView, it does not check whether the page is still on
            // the navigation stack.
            CleanupPage();
        }
    }
}
