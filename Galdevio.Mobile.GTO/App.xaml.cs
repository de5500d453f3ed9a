/*
 * Builds the dependency container, wires the sync service and platform details into the resolved
 * IGTO, starts crash reporting, and picks the first page. The order matters: the container must
 * exist before anything is resolved from ServiceLocator.Current, and the IGTO must be set up
 * before any page that uses it is created.
 */
using System;
using System.Globalization;
using Autofac;
using CommonServiceLocator;
using Galdevio.Mobile.GTO.Interfaces;
using Galdevio.Mobile.GTO.SyncEngine;
using Galdevio.Mobile.GTO.UserControls;
using Galdevio.Mobile.GTO.Views.Indroduction;
using Microsoft.AppCenter;
using Microsoft.AppCenter.Crashes;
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

        /// <param name="platformRegistrations">The phone head's own services (e.g. IStatusBarStyleManager).</param>
        public App(Action<ContainerBuilder> platformRegistrations)
        {
            InitializeComponent();

            // Platform registrations go in first. Startup.Initialize then adds the shared ones to
            // the same builder.
            var builder = new ContainerBuilder();
            platformRegistrations?.Invoke(builder);
            // Container stays null until the builder is built. The build callback then stores the
            // result, so the container is only read after Startup.Initialize has run.
            builder.RegisterBuildCallback(scope => Container = (IContainer)scope);
            Startup.Initialize(builder);

            var gto = ServiceLocator.Current.GetInstance<IGTO>();
            gto.Sync = ServiceLocator.Current.GetInstance<ISyncService>();
            gto.Platform = new Platform(Device.RuntimePlatform, CultureInfo.CurrentUICulture);

            AppCenter.Start(GTO.GetAppCenterSecrets(), typeof(Crashes));
            // Any "OnError" message sent with an Exception argument is reported to Crashes,
            // whatever the sender.
            MessagingCenter.Subscribe<object, Exception>(this, "OnError", (sender, ex) => Crashes.TrackError(ex));

            // The introduction is skipped only when the stored value is a bool set to true. A
            // missing key, or a value of any other type, shows the introduction.
            var skipIntroduction = Properties.TryGetValue("DonNotShowAgain", out var doNotShowAgain) && doNotShowAgain is bool skip && skip;
            MainPage = new NavigationPage(skipIntroduction ? new Views.Logon.Logon() : (Page)new IntroductionPage());
        }
    }
}
