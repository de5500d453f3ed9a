/*
 * Lays out the page title with two icon labels to its right and keeps them in step with nine
 * bindable properties. All of them share one change callback that rewrites the whole view through
 * Update. Update sets the title and passes each icon's glyph, command, automation id and
 * visibility to SetIcon. Each icon label carries a single tap recognizer created empty in
 * CreateIcon. SetIcon swaps its command, so a tap runs whatever command is bound at that moment.
 */
using System.Windows.Input;
using Galdevio.Mobile.GTO.Helpers;
using Xamarin.Forms;

namespace Galdevio.Mobile.GTO.UserControls
{
    /// <summary>
    /// The navigation bar's title view: the page title and up to two FontAwesome icons, each running its tap command.
    /// </summary>
    public class TitleContainer : ContentView
    {
        public static readonly BindableProperty PageTitleProperty =
            BindableProperty.Create(nameof(PageTitle), typeof(string), typeof(TitleContainer), string.Empty, BindingMode.OneWay, null, OnChanged);

        public static readonly BindableProperty FirstIconProperty =
            BindableProperty.Create(nameof(FirstIcon), typeof(string), typeof(TitleContainer), string.Empty, BindingMode.OneWay, null, OnChanged);

        public static readonly BindableProperty FirstIconTapCommandProperty =
            BindableProperty.Create(nameof(FirstIconTapCommand), typeof(ICommand), typeof(TitleContainer), null, BindingMode.OneWay, null, OnChanged);

        public static readonly BindableProperty FirstIconAutomationIDProperty =
            BindableProperty.Create(nameof(FirstIconAutomationID), typeof(string), typeof(TitleContainer), null, BindingMode.OneWay, null, OnChanged);

        /// <summary>
        /// Defaults to true, so an icon appears as soon as it gets a glyph; setting false hides it
        /// even with a glyph.
        /// </summary>
        public static readonly BindableProperty IsFirstIconVisibleProperty =
            BindableProperty.Create(nameof(IsFirstIconVisible), typeof(bool), typeof(TitleContainer), true, BindingMode.OneWay, null, OnChanged);

        public static readonly BindableProperty SecondIconProperty =
            BindableProperty.Create(nameof(SecondIcon), typeof(string), typeof(TitleContainer), string.Empty, BindingMode.OneWay, null, OnChanged);

        public static readonly BindableProperty SecondIconTapCommandProperty =
            BindableProperty.Create(nameof(SecondIconTapCommand), typeof(ICommand), typeof(TitleContainer), null, BindingMode.OneWay, null, OnChanged);

        public static readonly BindableProperty SecondIconAutomationIDProperty =
            BindableProperty.Create(nameof(SecondIconAutomationID), typeof(string), typeof(TitleContainer), null, BindingMode.OneWay, null, OnChanged);

        public static readonly BindableProperty IsSecondIconVisibleProperty =
            BindableProperty.Create(nameof(IsSecondIconVisible), typeof(bool), typeof(TitleContainer), true, BindingMode.OneWay, null, OnChanged);

        private readonly Label _title;
        private readonly Label _firstIcon;
        private readonly Label _secondIcon;

        public TitleContainer()
        {
            // The title expands to fill the row while the icons keep their own width, and tail
            // truncation keeps a long title on one line instead of pushing the icons out.
            _title = new Label
            {
                FontSize = Theming.FontSize_Title,
                FontAttributes = FontAttributes.Bold,
                TextColor = Color.White,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                LineBreakMode = LineBreakMode.TailTruncation
            };
            _firstIcon = CreateIcon();
            _secondIcon = CreateIcon();
            // The second icon is placed before the first, so the first icon sits at the far right
            // and the second just left of it.
            Content = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Children = { _title, _secondIcon, _firstIcon }
            };
            // Callbacks don't fire for defaults, so this call is what first hides both icons while
            // their glyphs are still empty.
            Update();
        }

        public string PageTitle
        {
            get { return (string)GetValue(PageTitleProperty); }
            set { SetValue(PageTitleProperty, value); }
        }

        public string FirstIcon
        {
            get { return (string)GetValue(FirstIconProperty); }
            set { SetValue(FirstIconProperty, value); }
        }

        public ICommand FirstIconTapCommand
        {
            get { return (ICommand)GetValue(FirstIconTapCommandProperty); }
            set { SetValue(FirstIconTapCommandProperty, value); }
        }

        public string FirstIconAutomationID
        {
            get { return (string)GetValue(FirstIconAutomationIDProperty); }
            set { SetValue(FirstIconAutomationIDProperty, value); }
        }

        public bool IsFirstIconVisible
        {
            get { return (bool)GetValue(IsFirstIconVisibleProperty); }
            set { SetValue(IsFirstIconVisibleProperty, value); }
        }

        public string SecondIcon
        {
            get { return (string)GetValue(SecondIconProperty); }
            set { SetValue(SecondIconProperty, value); }
        }

        public ICommand SecondIconTapCommand
        {
            get { return (ICommand)GetValue(SecondIconTapCommandProperty); }
            set { SetValue(SecondIconTapCommandProperty, value); }
        }

        public string SecondIconAutomationID
        {
            get { return (string)GetValue(SecondIconAutomationIDProperty); }
            set { SetValue(SecondIconAutomationIDProperty, value); }
        }

        public bool IsSecondIconVisible
        {
            get { return (bool)GetValue(IsSecondIconVisibleProperty); }
            set { SetValue(IsSecondIconVisibleProperty, value); }
        }

        private static Label CreateIcon()
        {
            var icon = new Label
            {
                TextColor = Color.White,
                FontSize = Theming.Size_Icon,
                Padding = new Thickness(Theming.Spacing_Min, 0),
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.End
            };
            icon.SetDynamicResource(Label.FontFamilyProperty, "FontAwesomeSolid");
            // Added without a command. SetIcon finds it at index 0 and sets the command there, so
            // no other recognizer may be added before it.
            icon.GestureRecognizers.Add(new TapGestureRecognizer());
            return icon;
        }

        private static void OnChanged(BindableObject bindable, object oldValue, object newValue)
        {
            ((TitleContainer)bindable).Update();
        }

        private void Update()
        {
            // Returns while the labels don't exist yet, so a change callback before the
            // constructor has built them does nothing. The constructor calls Update itself once
            // they exist.
            if (_title == null)
                return;
            _title.Text = PageTitle;
            SetIcon(_firstIcon, FirstIcon, FirstIconTapCommand, FirstIconAutomationID, IsFirstIconVisible);
            SetIcon(_secondIcon, SecondIcon, SecondIconTapCommand, SecondIconAutomationID, IsSecondIconVisible);
        }

        private static void SetIcon(Label icon, string glyph, ICommand command, string automationId, bool visible)
        {
            icon.Text = glyph;
            icon.AutomationId = automationId;
            // A null or empty glyph hides the icon whatever the visibility flag says:
            // IsFirstIconVisible true with FirstIcon "" leaves it hidden.
            icon.IsVisible = visible && !string.IsNullOrEmpty(glyph);
            ((TapGestureRecognizer)icon.GestureRecognizers[0]).Command = command;
        }
    }
}
