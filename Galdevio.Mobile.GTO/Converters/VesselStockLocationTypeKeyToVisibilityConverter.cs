using System;
using System.Globalization;
using Galdevio.Mobile.GTO.Models.Stock;
using Xamarin.Forms;

namespace Galdevio.Mobile.GTO.Converters
{
    /// <summary>
    /// Shows the truck icon of a cylinder whose location type is ready for pickup.
    /// </summary>
    public class VesselStockLocationTypeKeyToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Only an int equal to the ReadyForPickup value shows the icon. Any other type, a
            // boxed enum included, hides it.
            return value is int key && key == (int)VesselStockLocationTypeEnum.ReadyForPickup;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
