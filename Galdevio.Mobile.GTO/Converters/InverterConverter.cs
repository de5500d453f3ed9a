using System;
using System.Globalization;
using Xamarin.Forms;

namespace Galdevio.Mobile.GTO.Converters
{
    /// <summary>
    /// The opposite of a bool; for a number (ConverterParameter typeof(int), e.g. a selected segment) true when it is 0.
    /// </summary>
    public class InverterConverter : IValueConverter
    {
        /// <summary>
        /// A bool gives its opposite; an int gives true only for 0, e.g. 2 gives false. Anything
        /// else gives true only when null.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            switch (value)
            {
                case bool b:
                    return !b;
                case int i:
                    return i == 0;
                default:
                    return value == null;
            }
        }

        /// <summary>
        /// True for false or any non-bool. Ints are not converted back.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !(value is bool b && b);
        }
    }
}
