/*
 * Checks the app's value converters as they are found under their resource keys in a fresh
 * TestApp. Each case feeds one value, plus a parameter where the converter takes one, and compares
 * the result with a literal or a theme colour. UTC_Local is also converted back, to check the
 * round trip and the kind of the date.
 */
using System;
using System.Globalization;
using Galdevio.Mobile.GTO.Models.Stock;
using Xamarin.Forms;
using Xunit;

namespace Galdevio.Mobile.GTO.Tests.UI
{
    // The converters as the pages find them, under their resource keys.
    [Collection("UI")]
    public class ConverterTests
    {
        /// <summary>
        /// The target type is always object, and the current culture is passed in.
        /// </summary>
        static object Convert(string key, object value, object parameter = null) =>
            Converter(key).Convert(value, typeof(object), parameter, CultureInfo.CurrentCulture);

        static IValueConverter Converter(string key)
        {
            // A new TestApp is made on every lookup, so each conversion sees resources freshly
            // merged into Application.Current.
            new TestApp();
            return (IValueConverter)Application.Current.Resources[key];
        }

        static Color Theme(string key) => (Color)Application.Current.Resources[key];

        [Fact]
        public void Row_converters()
        {
            // The same converter takes both event types and returns the selected or tapped item.
            Assert.Equal("CY1", Convert("SelectedItemConverter", new SelectedItemChangedEventArgs("CY1", 0)));
            Assert.Equal("CY2", Convert("SelectedItemConverter", new ItemTappedEventArgs(null, "CY2", 1)));

            Assert.Equal(Theme("SecondaryColorLightLight"), Convert("SyncStatusConverter", true));
            Assert.Equal(Color.White, Convert("SyncStatusConverter", false));

            Assert.Equal(true, Convert("VesselStockLocationTypeKeyToVisibility", (int)VesselStockLocationTypeEnum.ReadyForPickup));
            // Only the ReadyForPickup key gives true. 18 is a key that gives false.
            Assert.Equal(false, Convert("VesselStockLocationTypeKeyToVisibility", 18));

            Assert.Equal(true, Convert("TrueIfIntKnown", 7));
            Assert.Equal(false, Convert("TrueIfIntKnown", 0));

            // The parameter names the theme colour to return for a non-zero int. Zero gives
            // Color.Default.
            Assert.Equal(Theme("PrimaryColor"), Convert("ColorIfIntKnown", 7, "PrimaryColor"));
            Assert.Equal(Color.Default, Convert("ColorIfIntKnown", 0, "PrimaryColor"));
        }

        [Fact]
        public void Visibility_converters()
        {
            Assert.Equal(false, Convert("Inverter", true));
            Assert.Equal(true, Convert("Inverter", false));
            // With typeof(int) as the parameter, Inverter treats 0 as false and so returns true,
            // and 1 returns false.
            Assert.Equal(true, Convert("Inverter", 0, typeof(int)));
            Assert.Equal(false, Convert("Inverter", 1, typeof(int)));

            Assert.Equal(true, Convert("StringToBool", "Sent to SolmeTec"));
            Assert.Equal(false, Convert("StringToBool", string.Empty));
            // Both empty and null strings give false, so any non-empty text shows its control.
            Assert.Equal(false, Convert("StringToBool", null));
        }

        [Fact]
        public void UTC_Local_shows_a_stored_utc_date_in_local_time_and_stores_the_picked_date_as_utc()
        {
            // A stored date has Unspecified kind. Convert reads it as UTC and shows it in local
            // time. ConvertBack gives the same clock time back, marked Utc.
            var stored = new DateTime(2024, 3, 5, 9, 30, 0, DateTimeKind.Unspecified);

            var shown = (DateTime)Convert("UTC_Local", stored);
            var back = (DateTime)Converter("UTC_Local").ConvertBack(shown, typeof(DateTime), null, CultureInfo.CurrentCulture);

            Assert.Equal(DateTime.SpecifyKind(stored, DateTimeKind.Utc).ToLocalTime(), shown);
            Assert.Equal(stored, back);
            Assert.Equal(DateTimeKind.Utc, back.Kind);
        }
    }
}
