using Xamarin.Forms;

namespace Galdevio.Mobile.GTO.Interfaces.ViewModels
{
    interface ILandingViewModel : IBaseViewModel
    {
        INavigation NavigationService { get; set; }
    }
}
