/*
 * Read-only platform and locale details: device platform, culture, locale key, language tag and an
 * English flag.
 */
using System.Globalization;

namespace Galdevio.Mobile.GTO.Interfaces
{
    public interface IPlatform
    {
        string DevicePlatform { get; }
        CultureInfo Culture { get; }
        int LocaleKey { get; }
        string LanguageTag { get; }
        bool LocaleIsEnglish { get; }
    }
}
