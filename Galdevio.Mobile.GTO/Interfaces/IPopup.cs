/*
 * A popup with an awaitable boolean Show, a title, a binding context and a disappearing event.
 */
using System;
using System.Threading.Tasks;

namespace Galdevio.Mobile.GTO.Interfaces
{
    public interface IPopup
    {
        Task<bool> Show();
        event EventHandler<object> OnPopupDisappearing;
        string Title { get; set; }
        object BindingContext { get; set; }
    }
}
