/*
 * Shows an alert with a single dismiss button, or with two buttons and a bool telling which was
 * pressed.
 */
using System.Threading.Tasks;

namespace Galdevio.Mobile.GTO.Interfaces
{
    public interface IDisplayAlertMessage
    {
        Task ShowAlert(string title, string message, string cancel);
        Task<bool> ShowAlert(string title, string message, string ok, string cancel);
    }
}
