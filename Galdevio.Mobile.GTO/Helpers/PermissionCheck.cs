/*
 * Checks a platform permission and prompts only when it is not yet granted. It returns the
 * resulting status, which may still be denied.
 */
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace Galdevio.Mobile.GTO.Helpers
{
    public static class PermissionCheck
    {
        public static async Task<PermissionStatus> CheckAndRequestPermissionAsync<T>(T permission) where T : Permissions.BasePermission
        {
            var status = await permission.CheckStatusAsync();
            if (status != PermissionStatus.Granted)
            {
                status = await permission.RequestAsync();
            }

            return status;
        }
    }
}
