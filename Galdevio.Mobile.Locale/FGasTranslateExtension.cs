using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Galdevio.Mobile.Locale
{
    /// <summary>
    /// {locale:FGasTranslate Key}: the app string of that key in the current culture (the key itself when there is none).
    /// </summary>
    [ContentProperty(nameof(Text))]
    public class FGasTranslateExtension : IMarkupExtension
    {
        public string Text { get; set; }

        public object ProvideValue(IServiceProvider serviceProvider)
        {
            // A null or empty key gives an empty string without any resource lookup.
            if (string.IsNullOrEmpty(Text))
                return string.Empty;
            // A key with no entry falls back to the key text. A null AppResources.Culture makes
            // ResourceManager use the current UI culture.
            return AppResources.ResourceManager.GetString(Text, AppResources.Culture) ?? Text;
        }
    }
}
