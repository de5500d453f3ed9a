/*
 * Base view-model contract: asynchronous model setup plus an unsubscribe hook.
 */
using System.Threading.Tasks;

namespace Galdevio.Mobile.GTO.Interfaces.ViewModels
{
    public interface IBaseViewModel
    {
        Task InitModels();
        void Unsubscribe();
    }
}
