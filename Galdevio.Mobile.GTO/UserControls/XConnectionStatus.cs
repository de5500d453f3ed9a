/*
 * Shows a small offline notice on the left and two icons on the right, a search toggle and a help
 * button, in one horizontal stack. The notice follows the device connection: it is set when built
 * and again whenever the view gets a parent. While the view has a parent it also listens to
 * connectivity changes. Each icon's visibility is bound to ShowSearch or ShowHelp on this view.
 * The search icon flips SearchOpen, and the help icon's tap is bound to HelpTappedCommand and its
 * parameter.
 */
using System.Windows.Input;
using Galdevio.Mobile.GTO.Helpers;
using Galdevio.Mobile.Locale;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Galdevio.Mobile.GTO.UserControls
{
    /// <summary>
    /// The bar on top of the pages: the connection state, a search icon that opens and closes the page's search bar
    /// (SearchOpen) and a help icon that runs HelpTappedCommand with HelpTappedCommandParameter.
    /// </summary>
    public class XConnectionStatus : ContentView
    {
        private readonly Label offline;
        public static readonly BindableProperty ShowSearchProperty =
            BindableProperty.Create(nameof(ShowSearch), typeof(bool), typeof(XConnectionStatus), false);

        /// <summary>
        /// Two-way by default, so the search icon's flips reach the page's bound property, and the
        /// page can close the search by setting it back.
        /// </summary>
        public static readonly BindableProperty SearchOpenProperty =
            BindableProperty.Create(nameof(SearchOpen), typeof(bool), typeof(XConnectionStatus), false, BindingMode.TwoWay);

        public static readonly BindableProperty ShowHelpProperty =
            BindableProperty.Create(nameof(ShowHelp), typeof(bool), typeof(XConnectionStatus), false);

        public static readonly BindableProperty HelpTappedCommandProperty =
            BindableProperty.Create(nameof(HelpTappedCommand), typeof(ICommand), typeof(XConnectionStatus), null);

        public static readonly BindableProperty HelpTappedCommandParameterProperty =
            BindableProperty.Create(nameof(HelpTappedCommandParameter), typeof(object), typeof(XConnectionStatus), null);

        public XConnectionStatus()
        {
            offline = new Label
            {
                Text = AppResources.App_Offline,
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                IsVisible = !GTO.IsConnected()
            };
            offline.SetDynamicResource(Label.TextColorProperty, "ForthColor");

            // The search icon's command belongs to the view itself; it toggles SearchOpen and
            // needs nothing from the page.
            var search = CreateIcon("\uf002", new Command(() => SearchOpen = !SearchOpen));
            search.SetBinding(IsVisibleProperty, new Binding(nameof(ShowSearch), source: this));

            // Created without a command; the bindings below feed its tap recognizer from
            // HelpTappedCommand and HelpTappedCommandParameter.
            var help = CreateIcon("\uf059", null);
            var helpTap = (TapGestureRecognizer)help.GestureRecognizers[0];
            helpTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding(nameof(HelpTappedCommand), source: this));
            helpTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding(nameof(HelpTappedCommandParameter), source: this));
            help.SetBinding(IsVisibleProperty, new Binding(nameof(ShowHelp), source: this));

            Content = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Padding = new Thickness(Theming.Spacing_Max, 0),
                Children = { offline, search, help }
            };
        }

        public bool ShowSearch
        {
            get { return (bool)GetValue(ShowSearchProperty); }
            set { SetValue(ShowSearchProperty, value); }
        }

        public bool SearchOpen
        {
            get { return (bool)GetValue(SearchOpenProperty); }
            set { SetValue(SearchOpenProperty, value); }
        }

        public bool ShowHelp
        {
            get { return (bool)GetValue(ShowHelpProperty); }
            set { SetValue(ShowHelpProperty, value); }
        }

        public ICommand HelpTappedCommand
        {
            get { return (ICommand)GetValue(HelpTappedCommandProperty); }
            set { SetValue(HelpTappedCommandProperty, value); }
        }

        public object HelpTappedCommandParameter
        {
            get { return GetValue(HelpTappedCommandParameterProperty); }
            set { SetValue(HelpTappedCommandParameterProperty, value); }
        }

        protected override void OnParentSet()
        {
            base.OnParentSet();
            // Always unhooked first so repeated parent changes never subscribe twice. It is hooked
            // again only while the view has a parent, and the notice is refreshed because changes
            // may have been missed while detached.
            Connectivity.ConnectivityChanged -= OnConnectivityChanged;
            if (Parent != null)
            {
                Connectivity.ConnectivityChanged += OnConnectivityChanged;
                offline.IsVisible = !GTO.IsConnected();
            }
        }

        private void OnConnectivityChanged(object sender, ConnectivityChangedEventArgs e)
        {
            // The event may arrive off the UI thread, so the label is changed on the main thread.
            // The state is read again through GTO.IsConnected rather than taken from the event
            // arguments.
            Device.BeginInvokeOnMainThread(() => offline.IsVisible = !GTO.IsConnected());
        }

        private static Label CreateIcon(string glyph, ICommand command)
        {
            var icon = new Label
            {
                Text = glyph,
                FontSize = Theming.Size_Icon,
                Padding = new Thickness(Theming.Spacing_Min, 0),
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.End
            };
            icon.SetDynamicResource(Label.FontFamilyProperty, "FontAwesomeSolid");
            icon.SetDynamicResource(Label.TextColorProperty, "PrimaryColor");
            icon.GestureRecognizers.Add(new TapGestureRecognizer { Command = command });
            return icon;
        }
    }
}
