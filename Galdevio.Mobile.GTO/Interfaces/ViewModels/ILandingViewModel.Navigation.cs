/*
 * Adds a settable Xamarin.Forms INavigation to the landing view-model contract.
 */
using Xamarin.Forms;

namespace Galdevio.Mobile.GTO.Interfaces.ViewModels
{
    partial interface ILandingViewModel : IBaseViewModel
    {
        INavigation NavigationService { get; set; }
    }
}
