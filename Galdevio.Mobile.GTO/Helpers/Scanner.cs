/*
 * Gets scanned text by requiring camera and then flashlight permission, then calling the platform
 * IScan service through DependencyService. A denied permission shows an alert. Any exception is
 * broadcast as an "OnError" message with a fresh sender object. Both cases return an empty string,
 * so callers must treat empty as no scan.
 */
using System;
using System.Threading.Tasks;
using Galdevio.Mobile.GTO.Helpers;
using Xamarin.Essentials;
using Xamarin.Forms;
using static Galdevio.Mobile.Locale.AppResources;

namespace Galdevio.Mobile.GTO.Helpers
{
    public static class Scanner
    {
        public static async Task<string> GetScannerData()
        {
            try
            {
                PermissionStatus permissionStatus = await PermissionCheck.CheckAndRequestPermissionAsync(new Permissions.Camera());
                if (permissionStatus != PermissionStatus.Granted)
                {
                    await Application.Current.MainPage.DisplayAlert(App_Error, "Camera Permission Required for Scanner. Permission may require manual Grant via Device OS Settings.", App_Alert_OK);
                    return string.Empty;
                }

                // Flashlight is checked only after camera was granted, so a denied camera never
                // prompts for it.
                permissionStatus = await PermissionCheck.CheckAndRequestPermissionAsync(new Permissions.Flashlight());
                if (permissionStatus != PermissionStatus.Granted)
                {
                    await Application.Current.MainPage.DisplayAlert(App_Error, "Flashlight Permission Required for Scanner. Permission may require manual Grant via Device OS Settings.", App_Alert_OK);
                    return string.Empty;
                }

                return  await DependencyService.Get<IScan>().Scan();
            }
            catch (Exception ex)
            {
                MessagingCenter.Send(new object(), "OnError", ex);
                return string.Empty;
            }
        }
    }
}
