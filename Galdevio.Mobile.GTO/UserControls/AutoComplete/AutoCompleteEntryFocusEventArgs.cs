using Xamarin.Forms;

namespace Galdevio.Mobile.GTO.UserControls.AutoComplete
{
    /// <summary>
    /// Raised when the person leaves an AutoCompleteEntry: IsItemFound tells whether the typed text is one of the suggestions.
    /// </summary>
    public class AutoCompleteEntryFocusEventArgs : FocusEventArgs
    {
        /// <summary>
        /// Always passes false as the focus state, because these args are only raised on leaving
        /// the entry.
        /// </summary>
        public AutoCompleteEntryFocusEventArgs(VisualElement visualElement, bool isItemFound) : base(visualElement, false)
        {
            IsItemFound = isItemFound;
        }

        public bool IsItemFound { get; }
    }
}
