/*
 * Backs the page for a single location. The constructor starts loading a LocationCore for the
 * given location Guid and optional customer Guid without waiting for it. Save asks that
 * LocationCore to validate and store the location, and either closes the page or shows the
 * returned error. MapTapped opens a map of the location once location permission has been granted.
 */
using Galdevio.Mobile.GTO.Data.Models;
using Galdevio.Mobile.GTO.Helpers;
using Galdevio.Mobile.GTO.Interfaces;
using Galdevio.Mobile.GTO.Interfaces.ViewModels;
using Galdevio.Mobile.GTO.Models.Core;
using Galdevio.Mobile.GTO.Pages.Map;
using Galdevio.Mobile.GTO.Pages.Web;
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using Galdevio.Mobile.GTO.Interfaces.ICore;
using Galdevio.Mobile.Locale;

namespace Galdevio.Mobile.GTO.ViewModels
{
    public class LocationViewModel : BaseViewModel, IBaseViewModel
    {
        private readonly Guid location_Guid;
        private readonly Guid endCustomer_Guid;
        private readonly IGTO GTO;

        /// <summary>
        /// The customer defaults to Guid.Empty. The list page passes a customer only when it adds a
        /// new location.
        /// </summary>
        public LocationViewModel(Guid location, IGTO gTO, Guid customer = default)
        {
            GTO = gTO;
            location_Guid = location;
            endCustomer_Guid = customer;
            // Loading is not awaited, so LocationProcess stays null until InitAsync has completed,
            // and the commands depend on it.
            InitModels().SafeFireAndForget(false);
        }

        public async Task InitModels()
        {
            LocationProcess = await LocationCore.InitAsync(location_Guid, endCustomer_Guid, GTO);
        }

        public void Unsubscribe()
        {
        }

        private LocationCore locationprocess;
        public LocationCore LocationProcess
        {
            get => locationprocess;
            set => SetProperty(ref locationprocess, value);
        }

        ICommand _save;
        public ICommand Save => _save ?? (
            _save = new Command(async () =>
            {
                IsBusy = true;
                // A null or empty message means the save succeeded and the page is popped. Any
                // other message is shown to the user and the page stays open.
                string errormsg = await LocationProcess.SaveOrReturnErrorMessage();
                if (string.IsNullOrEmpty(errormsg))
                {
                    await Navigation.PopAsync();
                }
                else
                {
                    await Xamarin.Forms.Application.Current.MainPage.DisplayAlert(AppResources.Pages_Customer_LocationIsValidWarningTitle, errormsg, AppResources.App_Alert_OK);
                }
                IsBusy = false;
            })
        );

        ICommand _helpTapped;
        public ICommand HelpTapped => _helpTapped ?? (
            _helpTapped = new Command(async () =>
            {
                IsBusy = true;
                await Navigation.PushAsync(new Web(WebUrl.Customer_Location, GTO));
                IsBusy = false;
            })
        );

        ICommand _mapTapped;
        public ICommand MapTapped => _mapTapped ?? (
            _mapTapped = new Command(async () =>
            {
                IsBusy = true;
                var platformRequestPermissions = DependencyService.Get<IRequestPermission>();
                // When permission is missing, it is only requested and no map opens, so the user
                // has to tap again after granting it.
                if (!platformRequestPermissions.CheckPermissions(PermissionType.LOCATION))
                    platformRequestPermissions.RequestPermissions(PermissionType.LOCATION);
                else
                {
                    // Passes a single map entry made from the location and its address position,
                    // which is awaited first.
                    await Navigation.PushAsync(new Pages.Map.Map(new System.Collections.Generic.List<Helpers.Map> { new Helpers.Map(LocationProcess.Location, await LocationProcess.AddressPosition()) }));
                }

                IsBusy = false;
            })
        );

    }
}
