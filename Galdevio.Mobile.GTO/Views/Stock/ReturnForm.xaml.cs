/*
 * Shows the pickup-details form for returning the given cylinder groups, with a
 * ReturnFormViewModel as binding context. The page's GoToNextPage command checks the form that
 * view model holds and, only when it passes, hands over to the view model's own
 * GoToNextPageCommand, so checking happens here and moving on happens there.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Galdevio.Mobile.GTO.Interfaces;
using Galdevio.Mobile.GTO.Models.Core;
using Galdevio.Mobile.GTO.Models.Stock;
using Galdevio.Mobile.GTO.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Galdevio.Mobile.GTO.Views.Stock
{
    /// <summary>
    /// The pickup details of a direct return (ReturnOrderForm); next, the project's cylinders and photos (ReturnProjectListView).
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ReturnForm : ContentPage, IPageLifetime
    {
        public ReturnForm(IGTO gTO, List<CylinderGroup> cylinderGroups)
        {
            InitializeComponent();

            // The page's own Navigation is handed to the view model, so the view model can push
            // the next page.
            BindingContext = new ReturnFormViewModel(gTO, cylinderGroups)
            {
                Navigation = Navigation,
                Title = "Pickup Details"
            };
        }

        /// <summary>
        /// Built on first use and then kept, so every binding gets the same Command instance.
        /// </summary>
        private ICommand _goToNextPage;

        /// <summary>
        /// The pickup address and the site contact's name are required; the rest is sent empty when not given.
        /// </summary>
        public ICommand GoToNextPage => _goToNextPage ?? (_goToNextPage = new Command(async () =>
        {
            // Throws InvalidCastException if the BindingContext has been replaced with anything
            // other than a ReturnFormViewModel.
            var viewModel = (ReturnFormViewModel)BindingContext;
            var form = viewModel.ReturnOrderForm;

            // All missing fields are gathered first, so one alert names them all: with both blank
            // it reads "Please Enter Pickup Address, Site Contact Name".
            var missing = new List<string>();
            // A value of only spaces counts as missing.
            if (string.IsNullOrWhiteSpace(form.PickupAddress))
            {
                missing.Add("Pickup Address");
            }
            if (string.IsNullOrWhiteSpace(form.SiteContactName))
            {
                missing.Add("Site Contact Name");
            }
            if (missing.Any())
            {
                await Application.Current.MainPage.DisplayAlert("Error", $"Please Enter {string.Join(", ", missing)}", Locale.AppResources.App_Alert_OK);
                return;
            }

            // The optional fields are written back into the form as empty strings, never null,
            // before the view model's command runs.
            form.ContactNumber = form.ContactNumber ?? string.Empty;
            form.ContactEmailAddress = form.ContactEmailAddress ?? string.Empty;
            form.Comments = form.Comments ?? string.Empty;

            viewModel.GoToNextPageCommand.Execute(null);
        }));

        public void CleanupPage()
        {
        }
    }
}
