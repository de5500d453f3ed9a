using System.Globalization;
using Autofac;
using Galdevio.Mobile.GTO.UserControls;
using Xamarin.Forms;

namespace Galdevio.Mobile.GTO
{
    public partial class App : Application
    {
        /// <summary>
        /// The app's Autofac container, built by Startup.Initialize.
        /// </summary>
        public static IContainer Container { get; private set; }

        /// <summary>
        /// The culture numbers are typed and shown in.
        /// </summary>
        public static CultureInfo CultureInfo { get; set; } = CultureInfo.CurrentCulture;

        /// <summary>
        /// How grouped lists open: the user's choice in the settings.
        /// </summary>
        public static GroupCollapseMode CurrentListGroupCollapseMode { get; set; } = GroupCollapseMode.FirstExpanded;
    }
}
