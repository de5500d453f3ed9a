/*
 * Gathers return order details for a set of cylinder groups and moves on to the return project
 * list. GoToNextPageCommand checks the optional contact phone and email, copies the first group's
 * CustomerOrder into the form, and pushes ReturnProjectListView with the gateway, the groups and
 * the form.
 */
using Galdevio.Mobile.GTO.Data;
using Galdevio.Mobile.GTO.Data.Models;
using Galdevio.Mobile.GTO.Helpers;
using Galdevio.Mobile.GTO.Interfaces;
using Galdevio.Mobile.GTO.Models.Stock;
using Galdevio.Mobile.GTO.Views;
using Galdevio.Mobile.GTO.Views.Stock;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Xamarin.Forms;

namespace Galdevio.Mobile.GTO.ViewModels
{
    public class ReturnFormViewModel : BaseViewModel
    {
        IGTO _gto;
        List<CylinderGroup> _cylinderGroups;

        public ReturnFormViewModel(IGTO gTO, List<CylinderGroup> cylinderGroups)
        {
            _gto = gTO;
            _cylinderGroups = cylinderGroups;
        }

        private ReturnOrderForm _returnOrderForm = new ReturnOrderForm();

        public ReturnOrderForm ReturnOrderForm
        {
            get { return _returnOrderForm; }
            set { SetProperty(ref _returnOrderForm, value); }
        }


        private ICommand _goToNextPageCommand;

        /// <summary>
        /// The go to next page command.
        /// </summary>
        public ICommand GoToNextPageCommand =>
            _goToNextPageCommand ?? (_goToNextPageCommand = new Command(async () =>
            {
                var details = ReturnOrderForm;
                // Blank contact fields pass. Only non-blank values are checked, and the first
                // failing check shows an alert and stops before IsBusy is set.
                if (!string.IsNullOrWhiteSpace(details.ContactNumber) && !details.ContactNumber.IsValidPhoneNumber())
                {
                    await Application.Current.MainPage.DisplayAlert("Error", "Please Enter Valid Site Contact Number", Locale.AppResources.App_Alert_OK);
                    return;
                }
                if (!string.IsNullOrWhiteSpace(details.ContactEmailAddress) && !details.ContactEmailAddress.IsValidEmail())
                {
                    await Application.Current.MainPage.DisplayAlert("Error", "Please Enter Valid Site Contact Email", Locale.AppResources.App_Alert_OK);
                    return;
                }
                IsBusy = true;
                // The order number is taken from the first group, so this needs a non-empty group
                // list.
                details.CustomerOrder = _cylinderGroups.FirstOrDefault().CustomerOrder;
                await Navigation.PushAsync(new ReturnProjectListView(_gto, _cylinderGroups, details)); ;
                IsBusy = false;
            }));
    }
}
