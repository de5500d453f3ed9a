/*
 * Supplies shared layout constants and swaps the app's theme resource dictionary per customer key.
 * SetTheme maps the key to a theme name and rebuilds
 * Application.Current.Resources.MergedDictionaries with that theme first and the earlier
 * dictionaries after it. It then colours the status bar from the theme's PrimaryColor and
 * re-reports the last sync status.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Galdevio.Mobile.GTO.Theme;
using Galdevio.Mobile.GTO.Interfaces;
using Xamarin.Forms;
using IThemingAbstraction = Galdevio.Mobile.GTO.Interfaces.ITheming;


namespace Galdevio.Mobile.GTO.Helpers
{
    public class Theming : IThemingAbstraction
    {
        #region Constants
        /// <summary>
        /// Margins and paddings derive from the two spacings: Box thicknesses are 16 left and right
        /// and 8 top and bottom, and Padding_Icon is 8 × 1.5 = 12 on every side. Font sizes are
        /// read from Device.GetNamedSize once, when the class is first used.
        /// </summary>
        public static double Width_Caption = 100;
        public static double Spacing_Min = 8;
        public static double Spacing_Max = 16;
        public static Thickness Margin_Min = new Thickness(Spacing_Min);
        public static Thickness Margin_Max = new Thickness(Spacing_Max);
        public static Thickness Padding_Min = new Thickness(Spacing_Min);
        public static Thickness Padding_Max = new Thickness(Spacing_Max);
        public static Thickness Margin_Box = new Thickness(Spacing_Max, Spacing_Min, Spacing_Max, Spacing_Min);
        public static Thickness Padding_Box = new Thickness(Spacing_Max, Spacing_Min, Spacing_Max, Spacing_Min);
        public static double FontSize_UserName = Device.GetNamedSize(NamedSize.Large, typeof(Label));
        public static double FontSize_Title = Device.GetNamedSize(NamedSize.Large, typeof(Label));
        public static double FontSize_SubTitle = Device.GetNamedSize(NamedSize.Medium, typeof(Label));
        public static Thickness Padding_Icon = new Thickness(Spacing_Min * 1.5);
        public static double Size_Icon = Device.GetNamedSize(NamedSize.Large, typeof(Label));
        public static Thickness Padding_ListItem = new Thickness(Spacing_Min);
        public static Thickness Margin_ListItemHeader = new Thickness(Spacing_Max, Spacing_Min, Spacing_Max, Spacing_Min);
        public static double FontSize_ListItemHeader = Device.GetNamedSize(NamedSize.Large, typeof(Label));
        public static double FontSize_ListItemTitle = Device.GetNamedSize(NamedSize.Large, typeof(Label));
        public static double FontSize_ListItemSubTitle = Device.GetNamedSize(NamedSize.Medium, typeof(Label));
        #endregion

        public ResourceDictionary Theme { get; set; }

        private IGTO GTO;
        private IStatusBarStyleManager _statusBarStyleManager;

        public Theming(IGTO gTO, IStatusBarStyleManager statusBarStyleManager)
        {
            GTO = gTO;
            _statusBarStyleManager = statusBarStyleManager;
        }

        public void SetTheme(int galdevioCustomerKey)
        {
            var appResourceDictionary = Application.Current.Resources.MergedDictionaries;
            if (appResourceDictionary != null)
            {
                // The ToList copy survives the Clear below. SkipWhile drops only the leading run
                // of dictionaries whose type name contains "Theme"; a theme dictionary further
                // down is kept.
                IEnumerable<ResourceDictionary> themeResource = appResourceDictionary.ToList().SkipWhile(x => x.GetType().Name.Contains("Theme"));
                appResourceDictionary.Clear();

                var themeSource = GetThemeSourceFromKey(galdevioCustomerKey);
                switch (themeSource)
                {
                    case "SolvelinTheme":
                        Theme = new SolvelinTheme();
                        break;
                    case "DrararioTheme":
                        Theme = new DrararioTheme();
                        break;
                    case "GaldevioTheme":
                    default:
                        Theme = new GaldevioTheme();
                        break;
                }
                appResourceDictionary.Add(Theme);

                // Each kept dictionary is added after the new theme unless one with the same type
                // name is already present, so the new theme's type is never added twice.
                foreach (var item in themeResource)
                {
                    if (!appResourceDictionary.Where(x => x.GetType().Name == item.GetType().Name).Any())
                    {
                        appResourceDictionary.Add(item);
                    }
                }

                // The theme must hold a Color under "PrimaryColor", otherwise the cast throws.
                _statusBarStyleManager.SetTheme((Color)Theme["PrimaryColor"]);
            }

            // Runs even when the merged dictionaries are null; when a last sync status exists, it
            // is passed again to SetSyncFinished.
            if (GTO.Sync.Status.LastSyncStatus.HasValue)
            {
                GTO.Sync.Status.SetSyncFinished(GTO.Sync.Status.LastSyncStatus.Value);
            }
        }

        private static string GetThemeSourceFromKey(int galdevioCustomerKey)
        {
            var source = string.Empty;
            // Key 5 gives SolvelinTheme, 32 gives DrararioTheme, and any other key, including 0 or
            // a negative one, gives GaldevioTheme.
            switch (galdevioCustomerKey)
            {
                case 5:
                    source = "SolvelinTheme";
                    break;
                case 32:
                    source = "DrararioTheme";
                    break;
                default:
                    source = "GaldevioTheme";
                    break;
            }
            return source;

        }
    }
}
