using System;
using System.Globalization;
using Xamarin.Forms;

namespace Galdevio.Mobile.GTO.Converters
{
    /// <summary>
    /// True when a text is not empty (shows a message only when there is one).
    /// </summary>
    public class StringToBoolConverter : IValueConverter
    {
        /// <summary>
        /// Whitespace-only counts as empty; a non-string value gives false.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !string.IsNullOrWhiteSpace(value as string);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
