/*
 * Picks the thumb colour from the switch's state and sets the track colour used when the switch is
 * on. Both are applied again on each toggle and whenever one of the four colour properties
 * changes.
 */
using Xamarin.Forms;

namespace Galdevio.Mobile.GTO.UserControls
{
    /// <summary>
    /// A Switch with its own thumb colours for the on and off states and track colours (the off track is the platform renderer's).
    /// </summary>
    public class XSwitch : Switch
    {
        public static readonly BindableProperty OnThumbColorProperty =
            BindableProperty.Create(nameof(OnThumbColor), typeof(Color), typeof(XSwitch), Color.Default, BindingMode.OneWay, null, OnColorsChanged);

        public static readonly BindableProperty OnTrackColorProperty =
            BindableProperty.Create(nameof(OnTrackColor), typeof(Color), typeof(XSwitch), Color.Default, BindingMode.OneWay, null, OnColorsChanged);

        public static readonly BindableProperty OffThumbColorProperty =
            BindableProperty.Create(nameof(OffThumbColor), typeof(Color), typeof(XSwitch), Color.Default, BindingMode.OneWay, null, OnColorsChanged);

        public static readonly BindableProperty OffTrackColorProperty =
            BindableProperty.Create(nameof(OffTrackColor), typeof(Color), typeof(XSwitch), Color.Default, BindingMode.OneWay, null, OnColorsChanged);

        public XSwitch()
        {
            // Toggled also fires when IsToggled is set by a binding or by code, so the thumb
            // follows every state change, not only taps.
            Toggled += (s, e) => UpdateColors();
        }

        public Color OnThumbColor
        {
            get { return (Color)GetValue(OnThumbColorProperty); }
            set { SetValue(OnThumbColorProperty, value); }
        }

        public Color OnTrackColor
        {
            get { return (Color)GetValue(OnTrackColorProperty); }
            set { SetValue(OnTrackColorProperty, value); }
        }

        public Color OffThumbColor
        {
            get { return (Color)GetValue(OffThumbColorProperty); }
            set { SetValue(OffThumbColorProperty, value); }
        }

        public Color OffTrackColor
        {
            get { return (Color)GetValue(OffTrackColorProperty); }
            set { SetValue(OffTrackColorProperty, value); }
        }

        private static void OnColorsChanged(BindableObject bindable, object oldValue, object newValue)
        {
            ((XSwitch)bindable).UpdateColors();
        }

        /// <summary>
        /// Nothing calls this from the constructor, so the colours are first applied once a colour
        /// property gets a new value or the switch is toggled. OffTrackColor is not read here; the
        /// on-track colour is set the same way in both states.
        /// </summary>
        private void UpdateColors()
        {
            ThumbColor = IsToggled ? OnThumbColor : OffThumbColor;
            OnColor = OnTrackColor;
        }
    }
}
