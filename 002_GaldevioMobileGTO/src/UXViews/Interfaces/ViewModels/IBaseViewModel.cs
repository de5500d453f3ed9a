using System.Threading.Tasks;

namespace Galdevio.Mobile.GTO.Interfaces.ViewModels
{
    interface IBaseViewModel
    {
        Task InitModels();
        void Unsubscribe();
    }
}
