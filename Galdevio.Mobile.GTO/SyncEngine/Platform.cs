/*
 * Keeps the device platform name and culture given at construction. From the culture's two-letter
 * language it derives a numeric locale key and a language tag.
 */
using Galdevio.Mobile.GTO.Interfaces;
using System.Globalization;

namespace Galdevio.Mobile.GTO.SyncEngine
{
    public class Platform : IPlatform
    {
        public string DevicePlatform { get; private set; }
        public CultureInfo Culture { get; private set; }

        public int LocaleKey
        {
            get
            {
                // Maps en, fr, de and nl to 1 through 4. Any other language, for example es, falls
                // back to 1, the same key as English.
                switch (Culture.TwoLetterISOLanguageName)
                {
                    case "en":
                        return 1;
                    case "fr":
                        return 2;
                    case "de":
                        return 3;
                    case "nl":
                        return 4;
                    default:
                        return 1;
                }

            }
        }

        public bool LocaleIsEnglish => LocaleKey == 1;

        /// <summary>
        /// Unlisted languages also get key 1, so they report "en" here too: es-ES gives "en", while
        /// fr-FR gives "fr".
        /// </summary>
        public string LanguageTag
        {
            get
            {
                if (LocaleIsEnglish)
                    return "en";
                else
                    return Culture.TwoLetterISOLanguageName;
            }

        }

        public Platform(string devicePlatform, CultureInfo culture)
        {
            this.DevicePlatform = devicePlatform;
            this.Culture = culture;
        }
    }
}
