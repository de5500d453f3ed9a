/*
 * Backs the single-customer edit page. Construction starts loading a CustomerCore for the given
 * Guid without waiting for it, and Save asks that core to save, popping the page on success or
 * showing the returned error message. Save does nothing until loading has set CustomerProcess.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;

using Xamarin.Forms;

using Galdevio.Mobile.GTO.Data.Models;
using Galdevio.Mobile.GTO.Data.Models.OtherTables;
using Galdevio.Mobile.GTO.Helpers;
using Galdevio.Mobile.GTO.Interfaces;
using Galdevio.Mobile.GTO.Interfaces.ViewModels;
using Galdevio.Mobile.GTO.Models.Core;
using Galdevio.Mobile.GTO.Pages.Web;
using Galdevio.Mobile.Locale;

namespace Galdevio.Mobile.GTO.ViewModels
{
    public class CustomerViewModel : BaseViewModel, IBaseViewModel
    {
        #region Members

        Guid customer_Guid;
        IGTO GTO;

        CustomerCore customerProcess;

        #endregion

        #region Constructors

        /// <summary>
        /// The Guid is either an existing customer's LocalGuid or a new one for adding. InitModels
        /// runs fire-and-forget, so the page can bind before CustomerProcess is set; the property
        /// setter notifies when it arrives.
        /// </summary>
        public CustomerViewModel(Guid endCustomer_Guid, IGTO gTO)
        {
            GTO = gTO;
            customer_Guid = endCustomer_Guid;
            InitModels().SafeFireAndForget(false, null);
        }

        #endregion

        #region Properties

        public CustomerCore CustomerProcess
        { get => customerProcess; set => SetProperty(ref customerProcess, value); }

        #endregion

        #region Methods

        public async Task InitModels()
        {
            CustomerProcess = await CustomerCore.InitAsync(customer_Guid, GTO);
        }


        #endregion

        #region Commands


        ICommand _save;
        public ICommand Save
        {
            get
            {
                return _save ?? (_save = new Command(async () =>
                {
                    // Guards taps that arrive before InitModels has finished.
                    if (CustomerProcess == null)
                        return;

                    IsBusy = true;

                   // An empty or whitespace message means the save succeeded.
                   string error_message = await CustomerProcess.SaveOrReturnErrorMessage();
                   
                   if (String.IsNullOrWhiteSpace(error_message))
                        await Navigation.PopAsync();
                   else
                        await Application.Current.MainPage.DisplayAlert(AppResources.App_Error, error_message, AppResources.App_Alert_OK);
                
                    IsBusy = false;
                })); ;
            }
        }


        ICommand _helpTapped;
        public ICommand HelpTapped
        {
            get
            {
                return _helpTapped ?? (_helpTapped = new Command(async () =>
                {
                    IsBusy = true;

                    await Navigation.PushAsync(new Web(WebUrl.Customer_Customer, GTO));

                    IsBusy = false;
                })); ;
            }
        }

        #endregion

        #region subscribe & other

        /// <summary>
        /// Nothing is subscribed here, so there is nothing to remove.
        /// </summary>
        public void Unsubscribe()
        {  }
        #endregion
    }
}
