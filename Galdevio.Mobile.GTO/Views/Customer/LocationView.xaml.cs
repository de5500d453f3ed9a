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
    /// Adds a site to a customer (a new Guid and the customer's Guid) or edits one; the map button shows its address.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LocationView : ContentPage, IPageLifetime
    {
        /// <summary>
        /// endCustomer_Guid is left as Guid.Empty when an existing site is edited.
        /// </summary>
        public LocationView(Guid location_Guid, IGTO gTO, Guid endCustomer_Guid = default)
        {
            InitializeComponent();
            BindingContext = new LocationViewModel(location_Guid, gTO, endCustomer_Guid)
            {
                Navigation = Navigation,
                Title = AppResources.Pages_Customer_LocationContectSiteSection
            };
        }

        public void CleanupPage()
        {
            (BindingContext as IBaseViewModel)?.Unsubscribe();
        }

        /// <summary>
        /// Unsubscribe also runs when another page is pushed on top of this one.
        /// </summary>
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            CleanupPage();
        }
    }
}
