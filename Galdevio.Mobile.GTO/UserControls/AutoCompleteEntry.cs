/*
 * Puts a DismissableEntry over a ListView of suggestions that starts hidden. Each text change
 * refilters SuggestionItemSource by a case-insensitive substring match on each item's display
 * text, optionally grouped by first letter. Choosing a row, or leaving the entry when its text
 * exactly matches an item, writes that item's display text back and runs ItemSelectedCommand. The
 * _choosing flag keeps that write-back from refiltering, and _chosen keeps the same item from
 * being run twice when the entry is left.
 */
using System;
using System.Collections;
using System.Linq;
using System.Windows.Input;
using Galdevio.Mobile.GTO.Helpers;
using Galdevio.Mobile.GTO.UserControls.AutoComplete;
using Xamarin.Forms;

namespace Galdevio.Mobile.GTO.UserControls
{
    /// <summary>
    /// An entry that suggests the items of SuggestionItemSource whose ItemDisplayBinding property contains the typed text
    /// (DisplayText); choosing a suggestion, or leaving the entry on the text of one not chosen yet, runs ItemSelectedCommand
    /// with it. Leaving the entry raises Unfocused, telling whether the typed text is one of the items.
    /// </summary>
    public class AutoCompleteEntry : ContentView
    {
        /// <summary>
        /// Items are read as plain objects. Their display text comes from the property named by
        /// ItemDisplayBinding, or from ToString when no name is set.
        /// </summary>
        public static readonly BindableProperty SuggestionItemSourceProperty =
            BindableProperty.Create(nameof(SuggestionItemSource), typeof(IEnumerable), typeof(AutoCompleteEntry), null);

        public static readonly BindableProperty ItemSelectedCommandProperty =
            BindableProperty.Create(nameof(ItemSelectedCommand), typeof(ICommand), typeof(AutoCompleteEntry), null);

        public static readonly BindableProperty ItemDisplayBindingProperty =
            BindableProperty.Create(nameof(ItemDisplayBinding), typeof(string), typeof(AutoCompleteEntry), null);

        /// <summary>
        /// Two-way by default, so a bound view model receives both what is typed and what Choose
        /// writes.
        /// </summary>
        public static readonly BindableProperty DisplayTextProperty =
            BindableProperty.Create(nameof(DisplayText), typeof(string), typeof(AutoCompleteEntry), string.Empty, BindingMode.TwoWay);

        public static readonly BindableProperty DisplayTextColorProperty =
            BindableProperty.Create(nameof(DisplayTextColor), typeof(Color), typeof(AutoCompleteEntry), Color.Black);

        public static readonly BindableProperty PlaceHolderProperty =
            BindableProperty.Create(nameof(PlaceHolder), typeof(string), typeof(AutoCompleteEntry), string.Empty);

        public static readonly BindableProperty IsSuggestionGroupingAllowedProperty =
            BindableProperty.Create(nameof(IsSuggestionGroupingAllowed), typeof(bool), typeof(AutoCompleteEntry), false);

        private readonly DismissableEntry _entry;
        private readonly ListView _suggestions;
        /// <summary>
        /// True only while Choose writes DisplayText, so the TextChanged that the write raises does
        /// not refilter and reopen the list.
        /// </summary>
        private bool _choosing;
        /// <summary>
        /// The item last chosen. Any typed change clears it, so leaving the entry after editing can
        /// choose again.
        /// </summary>
        private object _chosen;

        public AutoCompleteEntry()
        {
            _entry = new DismissableEntry();
            // The entry's text goes through DisplayText, so TextChanged fires both for typing and
            // for Choose.
            _entry.SetBinding(Entry.TextProperty, new Binding(nameof(DisplayText), BindingMode.TwoWay, source: this));
            _entry.SetBinding(Entry.TextColorProperty, new Binding(nameof(DisplayTextColor), source: this));
            _entry.SetBinding(Entry.PlaceholderProperty, new Binding(nameof(PlaceHolder), source: this));
            _entry.TextChanged += (s, e) => Suggest(e.NewTextValue);
            _entry.Unfocused += OnEntryUnfocused;

            _suggestions = new ListView { IsVisible = false, ItemTemplate = new DataTemplate(CreateSuggestionCell) };
            _suggestions.ItemSelected += OnSuggestionSelected;

            Content = new StackLayout { Spacing = 0, Children = { _entry, _suggestions } };
            Focused += (s, e) => _entry.Focus();
        }

        /// <summary>
        /// Hides the inherited Unfocused with one that also carries IsItemFound; handlers attached
        /// through a VisualElement reference get the base event instead.
        /// </summary>
        public new event EventHandler<AutoCompleteEntryFocusEventArgs> Unfocused;

        public IEnumerable SuggestionItemSource
        {
            get { return (IEnumerable)GetValue(SuggestionItemSourceProperty); }
            set { SetValue(SuggestionItemSourceProperty, value); }
        }

        public ICommand ItemSelectedCommand
        {
            get { return (ICommand)GetValue(ItemSelectedCommandProperty); }
            set { SetValue(ItemSelectedCommandProperty, value); }
        }

        public string ItemDisplayBinding
        {
            get { return (string)GetValue(ItemDisplayBindingProperty); }
            set { SetValue(ItemDisplayBindingProperty, value); }
        }

        public string DisplayText
        {
            get { return (string)GetValue(DisplayTextProperty); }
            set { SetValue(DisplayTextProperty, value); }
        }

        public Color DisplayTextColor
        {
            get { return (Color)GetValue(DisplayTextColorProperty); }
            set { SetValue(DisplayTextColorProperty, value); }
        }

        public string PlaceHolder
        {
            get { return (string)GetValue(PlaceHolderProperty); }
            set { SetValue(PlaceHolderProperty, value); }
        }

        /// <summary>
        /// Suggestions are listed under the first letter of their text.
        /// </summary>
        public bool IsSuggestionGroupingAllowed
        {
            get { return (bool)GetValue(IsSuggestionGroupingAllowedProperty); }
            set { SetValue(IsSuggestionGroupingAllowedProperty, value); }
        }

        private object CreateSuggestionCell()
        {
            var label = new Label { Padding = Theming.Padding_Min };
            // Cells bind to the named property, or to the item itself through "." when no name is
            // set. The name is read when each cell is created.
            label.SetBinding(Label.TextProperty, string.IsNullOrEmpty(ItemDisplayBinding) ? "." : ItemDisplayBinding);
            return new ViewCell { View = label };
        }

        private string DisplayOf(object item)
        {
            if (item == null || string.IsNullOrEmpty(ItemDisplayBinding))
                return item?.ToString();
            // Uses reflection on the item's runtime type. An unknown property name gives null,
            // which matches no text.
            return item.GetType().GetProperty(ItemDisplayBinding)?.GetValue(item)?.ToString();
        }

        private object FindItem(string text)
        {
            // Matches the whole trimmed text, ignoring case: "  abc " finds an item shown as
            // "ABC".
            return SuggestionItemSource?.Cast<object>().FirstOrDefault(i => string.Equals(DisplayOf(i), text?.Trim(), StringComparison.OrdinalIgnoreCase));
        }

        private void Suggest(string text)
        {
            if (_choosing)
                return;
            _chosen = null;
            // Blank text gives no matches and hides the list. Otherwise "b" matches both "ABC" and
            // "Cab".
            var matches = string.IsNullOrWhiteSpace(text) ? null
                : SuggestionItemSource?.Cast<object>().Where(i => DisplayOf(i)?.IndexOf(text.Trim(), StringComparison.OrdinalIgnoreCase) >= 0).ToList();
            // Grouping is re-read on each change, so toggling IsSuggestionGroupingAllowed takes
            // effect on the next keystroke.
            _suggestions.IsGroupingEnabled = IsSuggestionGroupingAllowed;
            // When grouped, each match goes under the upper-cased first letter of its display
            // text, with the group's count.
            _suggestions.ItemsSource = IsSuggestionGroupingAllowed
                ? matches?.GroupBy(i => DisplayOf(i)?.Substring(0, 1).ToUpperInvariant()).Select(g => new Grouping<string, object>(g.Key, g, g.Count())).ToList()
                : (IEnumerable)matches;
            _suggestions.IsVisible = matches?.Any() == true;
        }

        private void OnSuggestionSelected(object sender, SelectedItemChangedEventArgs e)
        {
            if (e.SelectedItem == null)
                return;
            // Clearing the selection lets the same row be picked again; the event this raises
            // carries a null item and returns above.
            _suggestions.SelectedItem = null;
            Choose(e.SelectedItem);
        }

        private void OnEntryUnfocused(object sender, FocusEventArgs e)
        {
            var item = FindItem(_entry.Text);
            // Compared by reference, so an item already chosen from the list is not run again when
            // the entry is left.
            if (item != null && item != _chosen)
                Choose(item);
            // IsItemFound reports the exact match alone, whether or not anything was chosen just
            // now.
            Unfocused?.Invoke(this, new AutoCompleteEntryFocusEventArgs(this, item != null));
        }

        private void Choose(object item)
        {
            _chosen = item;
            _suggestions.IsVisible = false;
            _choosing = true;
            DisplayText = DisplayOf(item);
            _choosing = false;
            // Runs only after DisplayText is set, so the command sees the final text. When
            // CanExecute is false, the command is skipped without notice.
            if (ItemSelectedCommand != null && ItemSelectedCommand.CanExecute(item))
                ItemSelectedCommand.Execute(item);
        }
    }
}
