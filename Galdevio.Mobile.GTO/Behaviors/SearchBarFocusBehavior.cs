/*
 * Attached bool property that moves focus to or from a SearchBar whenever its bound value changes.
 * It lets a view model open or close the search keyboard.
 */
using Xamarin.Forms;

namespace Galdevio.Mobile.GTO.Behaviors
{
    /// <summary>
    /// Attached FocusBehavior: true focuses the search bar (search opened), false unfocuses it.
    /// </summary>
    public static class SearchBarFocusBehavior
    {
        /// <summary>
        /// The callback runs only on a change, so setting the value it already has does nothing.
        /// The default false therefore never triggers an Unfocus on its own.
        /// </summary>
        public static readonly BindableProperty FocusBehaviorProperty =
            BindableProperty.CreateAttached("FocusBehavior", typeof(bool), typeof(SearchBarFocusBehavior), false, BindingMode.OneWay, null, OnFocusBehaviorChanged);

        public static bool GetFocusBehavior(BindableObject view) => (bool)view.GetValue(FocusBehaviorProperty);

        public static void SetFocusBehavior(BindableObject view, bool value) => view.SetValue(FocusBehaviorProperty, value);

        private static void OnFocusBehaviorChanged(BindableObject bindable, object oldValue, object newValue)
        {
            // On any element other than a SearchBar the property is ignored.
            if (!(bindable is SearchBar searchBar))
                return;

            if ((bool)newValue)
                searchBar.Focus();
            else
                searchBar.Unfocus();
        }
    }
}
