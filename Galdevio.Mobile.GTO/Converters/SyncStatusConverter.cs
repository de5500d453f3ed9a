/*
 * Colours a row by its ModifiedLocally flag, so rows not yet synced stand out.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace Galdevio.Mobile.GTO.Converters
{
    /// <summary>
    /// A row's background from its ModifiedLocally flag: tinted with the theme's SecondaryColorLightLight until synced, else white.
    /// </summary>
    public class SyncStatusConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is bool modifiedLocally && modifiedLocally)
            {
                object tint = null;
                // The tint comes from the application resources at convert time. It follows the
                // theme loaded then.
                if (Application.Current?.Resources.TryGetValue("SecondaryColorLightLight", out tint) == true && tint is Color color)
                    return color;
                // If there is no application, no SecondaryColorLightLight resource, or that
                // resource is not a Color, modified rows fall back to light grey.
                return Color.LightGray;
            }
            return Color.White;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
