/*
 * Internal logon view-model contract adding a settable INavigation to IBaseViewModel.
 */
using Xamarin.Forms;

namespace Galdevio.Mobile.GTO.Interfaces.ViewModels
{
    interface ILogonViewModel : IBaseViewModel
    {
        INavigation NavigationService { get; set; }
    }
}
