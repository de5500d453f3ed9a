/*
 * Shows alerts on the application's current main page. The four-argument overload returns true
 * when the accept button is tapped; the other shows a single-button alert.
 */
using System.Threading.Tasks;
using Galdevio.Mobile.GTO.Interfaces;
using Xamarin.Forms;

namespace Galdevio.Mobile.GTO.Helpers
{
    public class DisplayAlertMessage : IDisplayAlertMessage
    {
        public async Task<bool> ShowAlert(string title, string message, string ok, string cancel)
        {
            return await Application.Current.MainPage.DisplayAlert(title, message, ok, cancel);
        }

        public async Task ShowAlert(string title, string message, string cancel)
        {
            await Application.Current.MainPage.DisplayAlert(title, message,cancel);
        }
    }
}
