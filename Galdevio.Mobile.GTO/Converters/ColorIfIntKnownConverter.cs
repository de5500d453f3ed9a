using System;
using System.Globalization;
using Xamarin.Forms;

namespace Galdevio.Mobile.GTO.Converters
{
    /// <summary>
    /// The app colour named by ConverterParameter (e.g. "PrimaryColor") when an id is known (above 0), else the default colour.
    /// </summary>
    public class ColorIfIntKnownConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            object color = null;
            // Falls back to Color.Default when the value is not an int above 0. It does the same
            // when the parameter is not a string, or names no resource or a non-Color one.
            if (value is int id && id > 0 && parameter is string key
                && Application.Current?.Resources.TryGetValue(key, out color) == true && color is Color)
                return color;
            return Color.Default;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
