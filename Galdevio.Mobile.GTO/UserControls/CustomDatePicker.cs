/*
 * Declares a DatePicker that carries four bindable icon settings: glyph text, font family, colour
 * and size. Nothing in this class reads them; they are only stored on the control for its
 * rendering to use.
 */
using Xamarin.Forms;

namespace Galdevio.Mobile.GTO.UserControls
{
    /// <summary>
    /// A DatePicker drawn with an icon (a FontAwesome glyph in its font, colour and size) beside the date.
    /// </summary>
    public class CustomDatePicker : DatePicker
    {
        /// <summary>
        /// Glyph text; empty unless set.
        /// </summary>
        public static readonly BindableProperty ImageProperty =
            BindableProperty.Create(nameof(Image), typeof(string), typeof(CustomDatePicker), string.Empty);

        /// <summary>
        /// Font family for the glyph; null unless set.
        /// </summary>
        public static readonly BindableProperty ImageFontFamilyProperty =
            BindableProperty.Create(nameof(ImageFontFamily), typeof(string), typeof(CustomDatePicker), null);

        /// <summary>
        /// Color.Default unless a colour is set.
        /// </summary>
        public static readonly BindableProperty ImageColorProperty =
            BindableProperty.Create(nameof(ImageColor), typeof(Color), typeof(CustomDatePicker), Color.Default);

        /// <summary>
        /// Defaults to 20. The d suffix matters because BindableProperty.Create checks that the
        /// default value fits the double type, and an int literal would be rejected.
        /// </summary>
        public static readonly BindableProperty ImageSizeProperty =
            BindableProperty.Create(nameof(ImageSize), typeof(double), typeof(CustomDatePicker), 20d);

        public string Image
        {
            get { return (string)GetValue(ImageProperty); }
            set { SetValue(ImageProperty, value); }
        }

        public string ImageFontFamily
        {
            get { return (string)GetValue(ImageFontFamilyProperty); }
            set { SetValue(ImageFontFamilyProperty, value); }
        }

        public Color ImageColor
        {
            get { return (Color)GetValue(ImageColorProperty); }
            set { SetValue(ImageColorProperty, value); }
        }

        public double ImageSize
        {
            get { return (double)GetValue(ImageSizeProperty); }
            set { SetValue(ImageSizeProperty, value); }
        }
    }
}
