/*
 * Sends every text change of a SearchBar to its SearchCommand, so results filter while typing
 * rather than only on submit.
 */
using Xamarin.Forms;

namespace Galdevio.Mobile.GTO.Behaviors
{
    /// <summary>
    /// Runs the search bar's SearchCommand with the new text as the person types.
    /// </summary>
    public class SearchBarTextChangedBehavior : Behavior<SearchBar>
    {
        protected override void OnAttachedTo(SearchBar bindable)
        {
            base.OnAttachedTo(bindable);
            bindable.TextChanged += OnTextChanged;
        }

        protected override void OnDetachingFrom(SearchBar bindable)
        {
            bindable.TextChanged -= OnTextChanged;
            base.OnDetachingFrom(bindable);
        }

        /// <summary>
        /// The new text, including an empty string after clearing, is the parameter for both
        /// CanExecute and Execute.
        /// </summary>
        private static void OnTextChanged(object sender, TextChangedEventArgs e)
        {
            var command = ((SearchBar)sender).SearchCommand;
            if (command != null && command.CanExecute(e.NewTextValue))
                command.Execute(e.NewTextValue);
        }
    }
}
