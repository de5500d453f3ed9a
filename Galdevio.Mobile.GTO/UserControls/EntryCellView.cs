/*
 * Stacks a small caption over a DismissableEntry, binding each to this view's own properties.
 * Label feeds the caption, Text is two-way with the entry, and MaxLength caps what can be typed.
 * Focusing the view moves focus to the entry, and leaving the entry unfocuses the view.
 */
using Xamarin.Forms;

namespace Galdevio.Mobile.GTO.UserControls
{
    /// <summary>
    /// A labelled entry: Text follows the typed text both ways; focusing the view focuses its entry.
    /// </summary>
    public class EntryCellView : ContentView
    {
        public static readonly BindableProperty LabelProperty =
            BindableProperty.Create(nameof(Label), typeof(string), typeof(EntryCellView), string.Empty);

        /// <summary>
        /// Two-way by default, so a parent binding receives the typed text without naming a mode.
        /// </summary>
        public static readonly BindableProperty TextProperty =
            BindableProperty.Create(nameof(Text), typeof(string), typeof(EntryCellView), string.Empty, BindingMode.TwoWay);

        /// <summary>
        /// The int.MaxValue default leaves input unlimited until a length is set.
        /// </summary>
        public static readonly BindableProperty MaxLengthProperty =
            BindableProperty.Create(nameof(MaxLength), typeof(int), typeof(EntryCellView), int.MaxValue);

        private readonly DismissableEntry _entry;

        public EntryCellView()
        {
            var label = new Label { FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)) };
            // The Xamarin.Forms prefix is needed because, inside this class, Label names the
            // string property.
            label.SetBinding(Xamarin.Forms.Label.TextProperty, new Binding(nameof(Label), source: this));
            label.SetDynamicResource(Xamarin.Forms.Label.TextColorProperty, "SecondaryColor");

            _entry = new DismissableEntry();
            // source: this binds to the view itself rather than its BindingContext, so the entry
            // follows Text whatever the page binds.
            _entry.SetBinding(Entry.TextProperty, new Binding(nameof(Text), BindingMode.TwoWay, source: this));
            _entry.SetBinding(InputView.MaxLengthProperty, new Binding(nameof(MaxLength), source: this));

            Content = new StackLayout { Spacing = 0, Children = { label, _entry } };
            Focused += (s, e) => _entry.Focus();
            // Unfocuses the view once the inner entry has lost focus.
            _entry.Unfocused += (s, e) => Unfocus();
        }

        public string Label
        {
            get { return (string)GetValue(LabelProperty); }
            set { SetValue(LabelProperty, value); }
        }

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        public int MaxLength
        {
            get { return (int)GetValue(MaxLengthProperty); }
            set { SetValue(MaxLengthProperty, value); }
        }
    }
}
