using System;
using System.Globalization;
using Xamarin.Forms;

namespace Galdevio.Mobile.GTO.Converters
{
    /// <summary>
    /// True when an id (e.g. a row's LocalID) is known, i.e. above 0.
    /// </summary>
    public class TrueIfIntKnownConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // 0, negative ids, null and non-int values all count as unknown.
            return value is int id && id > 0;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
