/*
 * Pulls the list item out of ListView selection or tap event args, so a command receives the item
 * rather than the args.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace Galdevio.Mobile.GTO.Converters
{
    /// <summary>
    /// The item of a list's ItemSelected/ItemTapped event args, for EventToCommandBehavior.
    /// </summary>
    public class SelectedItemConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is SelectedItemChangedEventArgs selected)
                return selected.SelectedItem;
            if (value is ItemTappedEventArgs tapped)
                return tapped.Item;
            // Any other value, including null, passes through unchanged.
            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
