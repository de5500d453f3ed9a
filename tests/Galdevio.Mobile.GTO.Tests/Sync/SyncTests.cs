/*
 * Drives the app through AppDriver against its server's Store: each test logs on, changes rows
 * through the same Save path the pages use, taps named controls, then waits with Until for the
 * sync status, badge, theme or server rows to settle. The helpers resolve IGTO from the service
 * locator on every use. They read server rows as string dictionaries keyed by column name. The
 * rules covered are these: queued rows go up and the badge returns to zero; server edits come down
 * on timed sync and on permission refresh; a child row waits for its parent; a failed ping keeps
 * rows queued; a server-requested reset drops unsent rows; and on a conflict the app's change
 * wins.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading.Tasks;
using CommonServiceLocator;
using Galdevio.Mobile.GTO.Data.Models;
using Galdevio.Mobile.GTO.Data.Models.OtherTables;
using Galdevio.Mobile.GTO.Data.Models.StaticTables;
using Galdevio.Mobile.GTO.Interfaces;
using Galdevio.Mobile.GTO.Tests.App;
using Galdevio.Mobile.GTO.ViewModels;
using Galdevio.Mobile.GTO.Views.Customer;
using Galdevio.Mobile.GTO.Views.Logon;
using Galdevio.Mobile.GTO.Views.PopUps;
using Galdevio.Mobile.GTO.Views.Settings;
using GtoBackEnd;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xunit;
using static Galdevio.Mobile.GTO.Tests.App.AppDriver;

namespace Galdevio.Mobile.GTO.Tests.Sync
{
    /// <summary>Synchronise, settings and theme, send logs, factory reset; then the sync rules.</summary>
    [Collection("App")]
    public class SyncTests
    {
        const string Harbour = "11111111-0101-4000-8000-000000000001";

        /// <summary>
        /// Resolved again on each use and not cached, so after app.Start it reads whatever IGTO the
        /// locator holds at that moment.
        /// </summary>
        static IGTO Gto => ServiceLocator.Current.GetInstance<IGTO>();

        static EndCustomer Customer(string guid)
        {
            var g = Guid.Parse(guid);
            // Looks the row up by its LocalGuid, the key both the app and the server rows share.
            return Ui(() => Gto.Database.Get<EndCustomer>(c => c.LocalGuid == g));
        }

        /// <summary>Saves a change the way every page does (Repo.Save), queuing the row for the next sync.</summary>
        static T Save<T>(T row, Action<T> change)
        {
            // Going through Database.Save, not a bare field change, is what queues the row for
            // sync and moves the badge.
            Ui(() => { change(row); Gto.Database.Save(row); });
            return row;
        }

        /// <summary>
        /// SingleOrDefault returns null when the server has no row with that guid, which ChildRow
        /// test relies on. Two matching rows would throw. The guid is compared in "D" form,
        /// lowercase with hyphens.
        /// </summary>
        static Dictionary<string, string> ServerRow(AppDriver app, string table, Guid guid)
            => app.Server.Store.Table(table).SingleOrDefault(r => r["LocalGuid"] == guid.ToString("D"));

        /// <summary>A back-office edit made after the app's last download (the stand-in keeps whole seconds).</summary>
        static void ServerEdit(AppDriver app, string guid, string name)
        {
            var row = ServerRow(app, "EndCustomer", Guid.Parse(guid));
            row["CustomerName"] = name;
            // The minute added keeps ModifiedAt after the app's last download, even when both
            // times fall in the same second.
            row["ModifiedAt"] = Store.Format(DateTime.UtcNow.AddMinutes(1));
        }

        /// <summary>
        /// The badge text is the number of rows waiting to sync, for example "1" after a single
        /// Save.
        /// </summary>
        static string Badge(AppDriver app) => app.Find<Label>("syncCounter").Text;

        static Color BadgeColour(AppDriver app) => app.Find<Label>("syncCounter").TextColor;

        /// <summary>
        /// Reads the colour from the first merged dictionary, so it follows a theme swap made at
        /// run time.
        /// </summary>
        static Color Theme(string key) => Ui(() => (Color)Application.Current.Resources.MergedDictionaries.First()[key]);

        static async Task SyncNow(AppDriver app)
        {
            app.Tap("sync");
            // Waits only until the status holds a result, whether true or false. Tests that expect
            // a failure check the value afterwards.
            await Until(() => Gto.Sync.Status.LastSyncStatus.HasValue);
        }

        static async Task<SettingsView> OpenSettings(AppDriver app)
        {
            app.Tap("settings");
            var page = await app.WaitFor<SettingsView>();
            // Settings is ready only once its process has loaded the logon data. Tapping before
            // that could find its controls unbound.
            await Until(() => ((SettingsViewModel)page.BindingContext).SettingsProcess?.MyLogonData != null);
            return page;
        }

        static void Pick(Page page, string picker, string item) => Ui(() =>
        {
            var p = page.FindByName<Picker>(picker);
            // IndexOf gives -1 for a missing item, which clears the picker and does not throw.
            p.SelectedIndex = p.Items.IndexOf(item);
        });

        [Fact]
        public async Task ChangedRow_ReachesTheServerOnSync_AndTheBadgeGoesBackToZero()
        {
            using var app = await LoggedOn();
            Save(Customer(Harbour), c => c.CustomerName = "Harbour Foods Group");
            Assert.Equal("1", Badge(app));

            await SyncNow(app);
            // Both values are compared as one tuple, so a failure shows the count and the colour
            // together. After a good sync the colour is the theme's PrimaryColor.
            Assert.Equal(("0", Theme("PrimaryColor")), (Badge(app), BadgeColour(app)));
            Assert.Equal("Harbour Foods Group", ServerRow(app, "EndCustomer", Guid.Parse(Harbour))["CustomerName"]);
        }

        [Fact]
        public async Task ServerChanges_ArriveByTheTimedSync_AndByRefreshPermissions()
        {
            using var app = await LoggedOn();
            app.Tap("customers");
            var list = await app.WaitFor<CustomerListView>();
            ServerEdit(app, Harbour, "Harbour Foods plc");
            Ui(() => Gto.SyncOnFrequency()); // what GTO's 15-minute timer does while auto-sync is on
            // "Refresh" + the page on top: the open list shows the change.
            await Until(() => ((CustomerListViewModel)list.BindingContext).Customers.SelectMany(g => g).Any(c => c.CustomerName == "Harbour Foods plc"));

            // The permission row is edited straight in the server store. The app only learns of it
            // through the Refresh Permissions button below.
            app.Server.Store.Table("EngineerPermission").Single(r => r["ServerID"] == "1")["ShowVoucher"] = "0";
            // Pops the customer list to get back to the landing page, where Settings is reached.
            Ui(() => app.Navigation.PopAsync());
            await app.WaitFor<LandingView>();
            await OpenSettings(app);
            app.Tap("refreshPermissions");
            // Polls the local permission row until the download has cleared ShowVoucher.
            await Until(() => !Gto.Database.Get<EngineerPermission>(p => !p.Deleted).ShowVoucher);
            Ui(() => app.Navigation.PopAsync());
            await app.WaitFor<LandingView>();
            // The landing page hides the Vouchers button once the local permission says no.
            await Until(() => !app.Find<Button>("vouchers").IsVisible);
        }

        [Fact]
        public async Task AutoSyncOff_StopsTheTimedSync_AndSurvivesARestart()
        {
            using var app = await LoggedOn();
            // SyncOnFrequency is set while auto-sync is on and null once it is off, so the test
            // can check the setting without waiting on a timer.
            Assert.NotNull(Gto.SyncOnFrequency);
            var settings = await OpenSettings(app);
            Ui(() => settings.FindByName<Switch>("autoSync").IsToggled = false);
            app.Tap("save");
            await app.WaitFor<LandingView>();
            Assert.Null(Gto.SyncOnFrequency);

            // Restarts the app and logs on again, so the check that follows shows the setting was
            // kept rather than held in memory.
            app.Start();
            await app.SkipIntroduction();
            await app.LogOn();
            await app.WaitFor<LandingView>();
            Assert.Null(Gto.SyncOnFrequency);
            settings = await OpenSettings(app);
            Assert.False(Ui(() => settings.FindByName<Switch>("autoSync").IsToggled));
        }

        [Fact]
        public async Task ThemeChosenInThePopupAndInSettings_ReplacesTheColours()
        {
            using var app = new AppDriver();
            // Two distributors are put on the server before the app starts, so the first logon
            // finds new distributors and offers their themes.
            foreach (var (key, name) in new[] { ("5", "Solvelin Gases"), ("32", "Drarario") })
                app.Server.Store.Table("LinkedDistributor").Add(new Dictionary<string, string>
                    { ["ServerID"] = key, ["Deleted"] = "0", ["LinkedDistributorName"] = name, ["LinkedWholesalerKey"] = "0" });
            app.Start();
            await app.SkipIntroduction();
            // answers: "OK" replies to the prompt that logon raises.
            await app.LogOn(answers: "OK");

            // New distributors at logon: the engineer picks one of their themes.
            await Until(() => PopupNavigation.Instance.PopupStack.LastOrDefault() is SelectTheme);
            var popup = Ui(() => PopupNavigation.Instance.PopupStack.Last());
            // The themes picker fills after the popup opens. Picking before all three entries are
            // there could select nothing.
            await Until(() => popup.FindByName<Picker>("themes").Items.Count == 3);
            Pick(popup, "themes", "Solvelin Gases");
            Ui(() => popup.FindByName<Button>("ok").SendClicked());
            await app.WaitFor<LandingView>();
            Assert.Equal(Color.FromHex("#00796B"), Theme("PrimaryColor"));
            // The sync badge is drawn in PrimaryColor, so it changes with the theme.
            Assert.Equal(Theme("PrimaryColor"), BadgeColour(app));
            // The chosen theme is the one kept, and the one Settings shows.
            Assert.Equal(5, (await Gto.LogonDatabase.GetActiveItemAsync()).ThemeKey);

            var settings = await OpenSettings(app);
            await Until(() => Ui(() => settings.FindByName<Picker>("theme") is Picker p && p.SelectedIndex >= 0 && p.Items[p.SelectedIndex] == "Solvelin Gases"));
            Pick(settings, "theme", "Drarario");
            await Until(() => Theme("PrimaryColor") == Color.FromHex("#5E35B1"));
            // The colours change first; the key is saved after.
            for (var end = DateTime.UtcNow.AddSeconds(30); (await Gto.LogonDatabase.GetActiveItemAsync()).ThemeKey != 32 && DateTime.UtcNow < end;)
                await Task.Delay(50);
            Assert.Equal(32, (await Gto.LogonDatabase.GetActiveItemAsync()).ThemeKey);
        }

        [Fact]
        public async Task SendLogs_HandsTheZippedDatabaseToAppCenter()
        {
            using var app = await LoggedOn();
            // A database past 7 MB goes zipped.
            Ui(() => Gto.Database.Save(new Voucher { VoucherDescription = new string('x', 8 << 20) }, keepClean: true));
            await OpenSettings(app);
            // The answer is queued before the tap, ready for the confirmation that Send Logs
            // raises.
            app.Answer("OK");
            app.Tap("sendLogs");

            var db = Path.GetFileName(Gto.Database.DatabasePath());
            // The main database goes up as "<name>.zip" with that content type. The logon database
            // is checked below as sent under its own name, not zipped.
            await Until(() => app.Output.Contains($"attachment {db}.zip (application/x-7z-compressed"));
            Assert.Contains($"attachment {Path.GetFileName(Gto.LogonDatabase.DatabasePath())} (", app.Output);
            // The zip is written under AppDataDirectory/temp. Its single entry must be as long as
            // the database file, so nothing was cut off.
            using var zip = ZipFile.OpenRead(Path.Combine(Xamarin.Essentials.FileSystem.AppDataDirectory, "temp", db + ".zip"));
            Assert.Equal(new FileInfo(Gto.Database.DatabasePath()).Length, zip.Entries.Single(e => e.Name == db).Length);
        }

        [Fact]
        public async Task Reset_EmptiesTheTables_AndShowsLogon()
        {
            using var app = await LoggedOn();
            await OpenSettings(app);
            app.Answer("OK");
            app.Tap("reset");
            await app.WaitFor<Logon>();
            // After the reset, Logon is the only page on the stack, so back navigation cannot
            // return to the old session.
            Assert.Single(app.Navigation.Navigation.NavigationStack);
            Ui(() =>
            {
                Assert.Empty(Gto.Database.GetList<EndCustomer>());
                Assert.Empty(Gto.Database.GetList<VesselStock>());
                Assert.Empty(Gto.Database.GetList<Product>());
                Assert.Empty(Gto.Database.GetList<EngineerData>());
            });
        }

        [Fact]
        public async Task ResetAskedByTheServer_DropsUnsentRows_AtTheNextLogon()
        {
            using var app = await LoggedOn();
            // The rename is saved locally and never synced before logout, so it is still queued
            // when the reset arrives.
            Save(Customer(Harbour), c => c.CustomerName = "Never sent");
            app.Answer("OK");
            app.Tap("logout");
            await app.WaitFor<Logon>();

            // Marks engineer 101 for a reset, which the next logon acts on.
            app.Server.Store.Data.Engineers.Single(e => e.ServerID == 101).ResetRequired = true;
            await app.LogOn();
            await app.WaitFor<LandingView>();
            // The local name is back to the server's value and the badge reads "0". The queued
            // change was dropped, not sent.
            Assert.Equal(("Harbour Foods Ltd", "0"), (Customer(Harbour).CustomerName, Badge(app)));
            Assert.Equal("Harbour Foods Ltd", ServerRow(app, "EndCustomer", Guid.Parse(Harbour))["CustomerName"]);
        }

        [Fact]
        public async Task ChildRow_IsNotSentBeforeItsParent()
        {
            using var app = await LoggedOn();
            // The empty name makes the server refuse the customer. The Location saved next points
            // at it through EndCustomer_Guid.
            var customer = Save(new EndCustomer(), c => c.CustomerName = ""); // the server refuses a nameless customer
            var site = Save(new Location(), l => { l.LocationName = "Quay Store"; l.EndCustomer_Guid = customer.LocalGuid; });
            await SyncNow(app);
            // "2" means both rows are still queued. The refused parent holds back the child, so
            // the server has no Location row.
            Assert.Equal("2", Badge(app));
            Assert.Null(ServerRow(app, "Location", site.LocalGuid));

            // Once the parent has a valid name, one sync sends both rows and the child keeps the
            // parent's guid.
            Save(customer, c => c.CustomerName = "Quayside Traders");
            await SyncNow(app);
            Assert.Equal("0", Badge(app));
            Assert.Equal(customer.LocalGuid.ToString("D"), ServerRow(app, "Location", site.LocalGuid)["EndCustomer_Guid"]);
        }

        [Fact]
        public async Task FailedPing_KeepsRowsQueued_InTheFailedColour_UntilTheNextSync()
        {
            using var app = await LoggedOn();
            Save(Customer(Harbour), c => c.CustomerName = "Harbour Foods Group");
            app.StopServer();
            // The timed sync runs while the server is stopped, so the ping fails and
            // LastSyncStatus becomes false.
            Ui(() => Gto.SyncOnFrequency());
            await Until(() => Gto.Sync.Status.LastSyncStatus == false);
            // On failure the badge keeps its count of "1" and turns ForthColor. The row stays
            // flagged ModifiedLocally for the next attempt.
            Assert.Equal(("1", Theme("ForthColor")), (Badge(app), BadgeColour(app)));
            Assert.True(Customer(Harbour).ModifiedLocally);

            app.StartServer();
            await OpenSettings(app);
            app.Tap("refreshAllData");
            // Refresh All Data, once the server is back, sends the queued row: the status turns
            // true and no items are left.
            await Until(() => Gto.Sync.Status.LastSyncStatus == true && Gto.Sync.Status.ItemCount == 0);
            Assert.Equal("Harbour Foods Group", ServerRow(app, "EndCustomer", Guid.Parse(Harbour))["CustomerName"]);
        }

        [Fact]
        public async Task RowChangedOnBothSides_KeepsTheAppsChange()
        {
            using var app = await LoggedOn();
            // The server edit carries the later ModifiedAt, yet after the sync both sides hold the
            // engineer's name.
            ServerEdit(app, Harbour, "Harbour Foods (office)");
            Save(Customer(Harbour), c => c.CustomerName = "Harbour Foods (engineer)");
            await SyncNow(app);
            Assert.Equal("Harbour Foods (engineer)", Customer(Harbour).CustomerName);
            Assert.Equal("Harbour Foods (engineer)", ServerRow(app, "EndCustomer", Guid.Parse(Harbour))["CustomerName"]);
        }
    }
}
