/*
 * Drives the app from a cold start through the introduction, log on, forgot password, log out and
 * an offline log on, each test on its own AppDriver with fresh data folders. Tests act only
 * through AppDriver's Ui calls on the main thread. They check the page on top, the [alert] lines
 * the app printed and the local store reached through the service locator. Dialog answers are
 * queued with Answer before the tap that raises them. The App collection runs the tests one at a
 * time, as they share the console, the GTO_DATA_DIR variable and the server's fixed address.
 */
using System.Linq;
using System.Threading.Tasks;
using CommonServiceLocator;
using Galdevio.Mobile.GTO.Data.Models.OtherTables;
using Galdevio.Mobile.GTO.Data.Models.StaticTables;
using Galdevio.Mobile.GTO.Interfaces;
using Galdevio.Mobile.GTO.Views.Indroduction;
using Galdevio.Mobile.GTO.Views.Logon;
using Xamarin.Forms;
using Xunit;

namespace Galdevio.Mobile.GTO.Tests.App
{
    /// <summary>The introduction, log on, forgot password and log out, from the app's start.</summary>
    [Collection("App")]
    public class StartTests
    {
        [Fact]
        public async Task Introduction_DoNotShowAgain_ThenSkip_OpensLogon_AndTheNextStartBeginsThere()
        {
            // No back end is started: nothing in this test goes past the introduction and the
            // logon page.
            using var app = new AppDriver(withServer: false);
            app.Start();
            var intro = await app.WaitFor<IntroductionPage>();
            // Single fails unless the introduction holds exactly one check box; ticking it is what
            // the second start below relies on.
            AppDriver.Ui(() => AppDriver.Descendants(intro).OfType<CheckBox>().Single().IsChecked = true);
            await app.SkipIntroduction();
            await app.WaitFor<Logon>();
            Assert.Single(app.Navigation.Navigation.NavigationStack);

            // A second Start builds a new MainActivity over the same data folder, and the check
            // runs without waiting, so Logon must already be on top when Start returns.
            app.Start();
            Assert.IsType<Logon>(app.CurrentPage);
        }

        [Fact]
        public async Task LogOn_LoadsTheEngineersDataAndOpensTheirMenu()
        {
            using var app = await AppDriver.LoggedOn();
            var landing = (LandingView)app.CurrentPage;
            // The menu buttons appear only once the engineer's data has loaded, so the test waits
            // on one of them before reading the rest.
            await AppDriver.Until(() => landing.FindByName<Button>("jobs").IsVisible);
            Assert.True(AppDriver.Ui(() => landing.FindByName<Button>("customers").IsVisible && landing.FindByName<Button>("vouchers").IsVisible));
            Assert.False(AppDriver.Ui(() => landing.FindByName<Button>("rfpStock").IsVisible));

            var database = ServiceLocator.Current.GetInstance<IGTO>().Database;
            Assert.Equal("Sam Taylor", database.Get<EngineerData>(x => !x.Deleted).FullName);
            Assert.NotNull(database.Get<EngineerPermission>(x => !x.Deleted));
            Assert.Contains(database.GetList<Product>(), p => p.ProductName == "R404A");
        }

        [Fact]
        public async Task ForgotPassword_ShowsTheServersAnswer()
        {
            using var app = new AppDriver();
            app.Start();
            await app.SkipIntroduction();
            // Empty user and password: the forgot-password request takes its address from the
            // queued answer, not from the entries.
            var logon = await app.Type("", "");
            app.Answer("engineer@northwind-refrigeration.example");
            AppDriver.Ui(() => logon.FindByName<Button>("forgotPassword").SendClicked());
            await AppDriver.Until(() => app.Output.Contains("[alert] Success"));
        }

        [Fact]
        public async Task LogOut_ReturnsToLogon()
        {
            using var app = await AppDriver.LoggedOn();
            app.Answer("OK");
            AppDriver.Ui(() => ((LandingView)app.CurrentPage).FindByName<Button>("logout").SendClicked());
            await app.WaitFor<Logon>();
            Assert.Single(app.Navigation.Navigation.NavigationStack);
        }

        [Fact]
        public async Task WrongPassword_IsRefusedWithTheServersMessage()
        {
            using var app = new AppDriver();
            app.Start();
            await app.SkipIntroduction();
            await app.LogOn(password: "wrong", answers: "OK");
            await AppDriver.Until(() => app.Output.Contains("Invalid user name or password"));
            // After the refusal the app either disables the logon button or shows a Connection
            // alert; either one ends the wait, and then the page must still be Logon.
            await AppDriver.Until(() => !((Logon)app.CurrentPage).FindByName<Button>("logonButton").IsEnabled || app.Output.Contains("[alert] Connection"));
            Assert.IsType<Logon>(app.CurrentPage);
        }

        [Fact]
        public async Task DecliningTheTerms_StopsTheLogon()
        {
            using var app = new AppDriver();
            app.Start();
            await app.SkipIntroduction();
            await app.LogOn(answers: "Cancel");
            await AppDriver.Until(() => app.Output.Contains("[alert] Terms"));
            // The pause leaves time for any late navigation, so that a log on that wrongly went
            // ahead would show before the checks.
            await Task.Delay(500);
            Assert.IsType<Logon>(app.CurrentPage);
            Assert.Null(await ServiceLocator.Current.GetInstance<IGTO>().LogonDatabase.GetActiveItemAsync());
        }

        [Fact]
        public async Task Offline_OnlyTheRememberedPasswordWithLocalData_LogsOn()
        {
            using var app = await AppDriver.LoggedOn();
            app.Answer("OK");
            AppDriver.Ui(() => ((LandingView)app.CurrentPage).FindByName<Button>("logout").SendClicked());
            await app.WaitFor<Logon>();
            // The server is stopped after the log out, so both log ons below run offline against
            // what the first log on remembered.
            app.StopServer();

            await app.LogOn(password: "not the one");
            await AppDriver.Until(() => app.Output.Contains("[alert] Connection"));
            Assert.IsType<Logon>(app.CurrentPage);

            await app.LogOn();
            await app.WaitFor<LandingView>();
            Assert.Contains("Using local device data.", app.Output);
        }
    }
}
