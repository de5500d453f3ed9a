/*
 * Shows a Font Awesome glyph in a label inside a tappable frame, with bindable properties for the
 * glyph text, font family, colour, tap command and command parameter. Property-changed callbacks
 * push new values straight into the label lbl and the inner frame frm, which InitializeComponent
 * creates. Assigning the command rebuilds the frame's tap recognizers: it attaches a short fade
 * pulse and, when RotateOnTap is already true, a half-turn of the label. Later parameter changes
 * are written to the last recognizer, which is the one carrying the command.
 */
using Galdevio.Mobile.GTO.Helpers;
using System;
using System.Linq;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Galdevio.Mobile.GTO.UserControls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class XIcon : Frame
    {
        public XIcon()
        {
            // Creates lbl and frm, which every change callback below writes to.
            InitializeComponent();
        }

        /// <summary>
        /// Plain property, read only when TapGestureCommand changes, so it must be set before the
        /// command is assigned to have any effect.
        /// </summary>
        public bool RotateOnTap { get; set; }

        public string FontAwesomeIcon
        {
            get { return (string)GetValue(FontAwesomeIconProperty); }
            set { SetValue(FontAwesomeIconProperty, value); }
        }
        public static readonly BindableProperty FontAwesomeIconProperty =
           BindableProperty.Create(nameof(FontAwesomeIcon), typeof(string), typeof(XIcon), "", BindingMode.OneWay, null, FontAwesomeIconPropertyChanged);
        /// <summary>
        /// A null value clears the label instead of leaving the previous glyph.
        /// </summary>
        static void FontAwesomeIconPropertyChanged(BindableObject bindable, object oldValue, object newValue) 
        {
            if (bindable is XIcon icon)
                icon.lbl.Text = newValue != null ? (string)newValue : string.Empty;
        }

        public string FontAwesomeIconFontFamily
        {
            get { return (string)GetValue(FontAwesomeIconFontFamilyProperty); }
            set { SetValue(FontAwesomeIconFontFamilyProperty, value); }
        }
        public static readonly BindableProperty FontAwesomeIconFontFamilyProperty =
           BindableProperty.Create(nameof(FontAwesomeIconFontFamily), typeof(string), typeof(XIcon), Utility.GetFontFamiliy("FontAwesomeSolid"), BindingMode.OneWay);

        public Color FontAwesomeIconColor
        {
            get { return (Color)GetValue(FontAwesomeIconColorProperty); }
            set { SetValue(FontAwesomeIconColorProperty, value); }
        }
        public static readonly BindableProperty FontAwesomeIconColorProperty =
           BindableProperty.Create(nameof(FontAwesomeIconColor), typeof(Color), typeof(Color), Color.White, BindingMode.OneWay, null, FontAwesomeIconColorPropertyChanged);
        /// <summary>
        /// A null value falls back to White, the same colour as the property default.
        /// </summary>
        static void FontAwesomeIconColorPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            if (bindable is XIcon icon)
                icon.lbl.TextColor = newValue != null ? (Color)newValue : Color.White;
        }

        public ICommand TapGestureCommand
        {
            get { return (ICommand)GetValue(TapGestureCommandProperty); }
            set { SetValue(TapGestureCommandProperty, value); }
        }
        public static readonly BindableProperty TapGestureCommandProperty =
           BindableProperty.Create(nameof(TapGestureCommand), typeof(ICommand), typeof(XIcon), null, BindingMode.OneWay, null, TapGestureCommandPropertyChanged);

        public object TapGestureCommandParameter
        {
            get { return GetValue(TapGestureCommandParameterProperty); }
            set { SetValue(TapGestureCommandParameterProperty, value); }
        }
        public static readonly BindableProperty TapGestureCommandParameterProperty =
           BindableProperty.Create(nameof(TapGestureCommandParameter), typeof(object), typeof(XIcon), null, BindingMode.OneWay, null, TapGestureCommandParameterPropertyChanged);
        static void TapGestureCommandParameterPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            if (bindable is XIcon icon)
            {
                // Relies on the command recognizer being added last. If no command has been set
                // yet, nothing is updated here, and the recognizer built later copies the current
                // parameter value.
                if (icon.frm.GestureRecognizers?.LastOrDefault() is TapGestureRecognizer tap)
                {
                    tap.CommandParameter = newValue;
                }
            }
        }

        static void TapGestureCommandPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            if (bindable is XIcon icon)
            {
                // Clearing first keeps repeated command assignments from stacking recognizers that
                // would each fire on one tap.
                icon.frm.GestureRecognizers.Clear();
                TapGestureRecognizer iconTapp = new TapGestureRecognizer() { Command = (ICommand)newValue, CommandParameter = icon.TapGestureCommandParameter };
                iconTapp.Tapped += FrameTapped;
                // The rotation recognizer goes in before iconTapp so that iconTapp stays last for
                // the parameter callback.
                if (icon.RotateOnTap)
                {
                    icon.frm.GestureRecognizers.Add(new TapGestureRecognizer() { Command = new Command(() =>
                    {
                        // RelRotateTo adds 180 degrees to the current rotation over 250 ms, so
                        // each tap flips the glyph and two taps bring it back upright.
                        Device.BeginInvokeOnMainThread(async () => await icon.lbl.RelRotateTo(180, 250));
                    })});
                }
                icon.frm.GestureRecognizers.Add(iconTapp);
            }
        }
        /// <summary>
        /// The sender is the element the recognizer is attached to, frm. The pulse fades to 0.1
        /// opacity in 100 ms and back to 1 in another 100 ms, about 200 ms in all.
        /// </summary>
        async static void FrameTapped(object sender, System.EventArgs e)
        {
            Frame frame = sender as Frame;
            await frame.FadeTo(0.1, 100);
            await frame.FadeTo(1, 100);
        }
    }
}
