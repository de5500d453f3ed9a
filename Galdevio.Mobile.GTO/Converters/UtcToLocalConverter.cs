using System;
using System.Globalization;
using Xamarin.Forms;

namespace Galdevio.Mobile.GTO.Converters
{
    /// <summary>
    /// A stored UTC date shown in local time; the date picked is stored back as UTC.
    /// </summary>
    public class UtcToLocalConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Anything other than a DateTime, and DateTime.MinValue (unset), shows as the current
            // local time.
            if (!(value is DateTime utc) || utc == DateTime.MinValue)
                return DateTime.Now;
            return DateTime.SpecifyKind(utc, DateTimeKind.Utc).ToLocalTime();
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (!(value is DateTime local))
                return DateTime.UtcNow;
            // The picked value is treated as local whatever its Kind. A non-DateTime stores the
            // current UTC time.
            return DateTime.SpecifyKind(local, DateTimeKind.Local).ToUniversalTime();
        }
    }
}
