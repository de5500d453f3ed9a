/*
 * Drives the app's pages end to end against the back-end held as app.Server: logging on, searching
 * and importing jobs from two external job systems, picking and switching the company for the
 * token-based one, completing jobs and delivering their payloads at sync, and the rules for
 * errors, duplicate deliveries and missing auth fields. Helpers find controls by walking the
 * current page's descendants. Each step waits with Until or WaitFor, because loading, navigation
 * and sync run asynchronously. The server's store records what the third party received, so tests
 * check both local rows through Db and the server's data.
 */
using System;
using System.Collections;
using System.IO;
using System.Text.Json.Nodes;
using System.Linq;
using System.Threading.Tasks;
using CommonServiceLocator;
using Galdevio.Mobile.GTO.Data.Models;
using Galdevio.Mobile.GTO.Interfaces;
using Galdevio.Mobile.GTO.Models.Groups;
using Galdevio.Mobile.GTO.Tests.App;
using Galdevio.Mobile.GTO.UserControls;
using Galdevio.Mobile.GTO.Views.Custom;
using Galdevio.Mobile.GTO.Views.FGas;
using Galdevio.Mobile.GTO.Views.Logon;
using Newtonsoft.Json.Linq;
using Xamarin.Forms;
using Xunit;

namespace Galdevio.Mobile.GTO.Tests.External
{
    /// <summary>
    /// Job import and payload delivery: the third-party job systems the back-end configures (stubs/GtoServer
    /// ExternalSystems.cs): the API-key system of external (103) and the simPRO-style system of simpro (116).
    /// </summary>
    [Collection("App")]
    public class ExternalTests
    {
        /// <summary>
        /// Resolved on each use, so it always reaches the repository of the app started in the
        /// running test.
        /// </summary>
        static IRepo Db => ServiceLocator.Current.GetInstance<IGTO>().Database;

        /// <summary>
        /// With no filter the first control of the type is taken; First throws when none is on the
        /// current page, so call this only once the page is shown.
        /// </summary>
        static T On<T>(AppDriver app, Func<T, bool> which = null) where T : Element
            => AppDriver.Descendants(app.Navigation.CurrentPage).OfType<T>().First(x => which == null || which(x));

        /// <summary>Searches once the list page has read its external model (it reads it when opened).</summary>
        static async Task Search(AppDriver app, string text)
        {
            // The list pages' binding contexts differ in type, so Model is read dynamically from
            // whichever page is on top.
            await AppDriver.Until(() => ((dynamic)app.CurrentPage.BindingContext).Model != null);
            AppDriver.Ui(() =>
            {
                var bar = On<SearchBar>(app);
                bar.Text = text;
                // Setting Text alone does not search; pressing the button raises the search the
                // page listens for.
                bar.OnSearchButtonPressed();
            });
        }

        /// <summary>
        /// Grouped lists are flattened so callers see the items either way; a null ItemsSource
        /// gives an empty array.
        /// </summary>
        static object[] Rows(AppDriver app) => AppDriver.Ui(() =>
        {
            var list = On<ListView>(app);
            var items = (list.ItemsSource as IEnumerable)?.Cast<object>() ?? Enumerable.Empty<object>();
            return (list.IsGroupingEnabled ? items.SelectMany(g => ((IEnumerable)g).Cast<object>()) : items).ToArray();
        });

        static async Task Pick(AppDriver app, Func<dynamic, bool> row)
        {
            // Waits until a matching row appears, then sets SelectedItem as a tap would; the rows
            // are read again because the list may have been replaced while waiting.
            await AppDriver.Until(() => Rows(app).Any(r => row(r)));
            AppDriver.Ui(() => On<ListView>(app).SelectedItem = Rows(app).First(r => row(r)));
        }

        /// <summary>
        /// The cast assumes the label's first gesture recognizer is a tap recognizer, and throws
        /// otherwise.
        /// </summary>
        static void TapIcon(AppDriver app, string automationId) => AppDriver.Ui(() =>
        {
            var icon = On<Label>(app, l => l.AutomationId == automationId);
            ((TapGestureRecognizer)icon.GestureRecognizers[0]).SendTapped(icon);
        });

        static async Task OpenExternal(AppDriver app)
        {
            // The landing page can keep this button hidden (see the missing-auth-fields test), so
            // the tap waits until it shows.
            await AppDriver.Until(() => ((LandingView)app.CurrentPage).FindByName<Button>("external").IsVisible);
            app.Tap("external");
        }

        /// <summary>External (Landing) → search the API-key system → tap job → Create: the job page opens.</summary>
        static async Task ImportApiKeyJob(AppDriver app, string search, string jobNumber)
        {
            await OpenExternal(app);
            await app.WaitFor<ExternalListView>();
            await Search(app, search);
            await Pick(app, r => r.JobNumber == jobNumber);
            await app.WaitFor<ExternalItemView>();
            TapIcon(app, "AutoID_FrameCreateExternalJob");
            await app.WaitFor<JobViewTabbed>();
        }

        /// <summary>Back to the landing page and a tap on Sync; done when nothing is left to send.</summary>
        static async Task Sync(AppDriver app)
        {
            // PopToRootAsync runs on the UI thread; the sync button is tapped only once it is
            // enabled, and the wait ends when no locally modified item is left.
            await AppDriver.Ui(() => app.Navigation.PopToRootAsync());
            var landing = await app.WaitFor<LandingView>();
            await AppDriver.Until(() => landing.FindByName<Button>("sync").IsEnabled);
            app.Tap("sync");
            await AppDriver.Until(() => ServiceLocator.Current.GetInstance<IGTO>().Sync.FetchLocallyModifiedItemCount() == 0);
        }

        /// <summary>Logs on as the simPRO engineer, whose set-up has two companies: the company list opens instead of the menu.</summary>
        static async Task<AppDriver> SimProLoggedOn(Action<GtoBackEnd.GtoServer> setUp = null)
        {
            // setUp runs before Start, so server changes are in place for the first logon.
            var app = new AppDriver();
            setUp?.Invoke(app.Server);
            app.Start();
            await app.SkipIntroduction();
            await app.LogOn("simpro", "Simpro#1", answers: "OK");
            return app;
        }

        /// <summary>
        /// The tokens the third party has issued, in the order they were issued.
        /// </summary>
        static JsonObject[] Tokens(AppDriver app) => app.Server.Store.Data.ThirdParty["Tokens"].AsArray().Cast<JsonObject>().ToArray();

        /// <summary>The texts the page on top shows.</summary>
        static string Shown(AppDriver app) => AppDriver.Ui(() => string.Join("\n", AppDriver.Descendants(app.Navigation.CurrentPage).OfType<Label>().Select(l => l.Text)));

        /// <summary>
        /// The active logon row, which holds the chosen external company.
        /// </summary>
        static async Task<ILogonData> Logon() => await ServiceLocator.Current.GetInstance<IGTO>().LogonDatabase.GetActiveItemAsync();

        /// <summary>Landing → Jobs → the job: its page opens on the details tab.</summary>
        static async Task OpenJob(AppDriver app, string number)
        {
            await AppDriver.Ui(() => app.Navigation.PopToRootAsync());
            await app.WaitFor<LandingView>();
            app.Tap("jobs");
            await app.WaitFor<JobListView>();
            await Pick(app, j => j.ClientWorkOrderNumber == number);
            await app.WaitFor<JobViewTabbed>();
        }

        [Fact]
        public async Task ApiKeySystem_SearchAndImportAJob_ThenItIsInTheJobList()
        {
            using var app = await AppDriver.LoggedOn("external", "External#1");
            await ImportApiKeyJob(app, "Greenleaf", "SD-24002");

            // Importing creates the job's site and end customer locally from the third party's
            // data, linked by their local guids.
            var job = Db.Get<ClientRefrigerantJob>(j => j.ClientWorkOrderNumber == "SD-24002");
            var site = Db.Get<Location>(l => l.LocalGuid == job.Location_Guid);
            Assert.Equal(("Riverside Superstore", "RS-014", "BS1 4QA"), (site.LocationName, site.StoreCode, site.PostCode));
            Assert.Equal("GLG-100", Db.Get<EndCustomer>(c => c.LocalGuid == site.EndCustomer_Guid).AccountCode);

            await AppDriver.Ui(() => app.Navigation.PopToRootAsync());
            app.Tap("jobs");
            await app.WaitFor<JobListView>();
            // The job list is grouped, so each flattened row is a JobGroup.
            await AppDriver.Until(() => Rows(app).Any(r => ((JobGroup)r).ClientWorkOrderNumber == "SD-24002"));
        }

        [Fact]
        public async Task SimPro_LookUpAJobByNumber_ImportItWithItsEquipment_AndDeliverItsPayload()
        {
            using var app = await SimProLoggedOn();
            await app.WaitFor<ExternalCompanyListView>();
            await Pick(app, c => c.Name == "Northwind Refrigeration North");
            await app.WaitFor<LandingView>();
            await OpenExternal(app);
            await app.WaitFor<ExternalJobListView>();

            // Two hours on, the token has expired: the app swaps it through its refresh token before the lookup.
            var account = Directory.GetFiles(Path.Combine(app.DataDir, "app"), "*.oauth.json").Single();
            // The app's saved token file is backdated two hours so the app takes it as expired.
            var token = JObject.Parse(File.ReadAllText(account));
            token["GeneratedDateUTC"] = DateTime.UtcNow.AddHours(-2);
            File.WriteAllText(account, token.ToString());
            // The server's issued tokens are also marked expired, so the lookup can only succeed
            // after a refresh.
            foreach (var issued in Tokens(app)) issued["ExpiresAt"] = DateTime.UtcNow.AddHours(-1).ToString("o");
            await Search(app, "5001");
            await Pick(app, j => j.ID == "5001");
            await app.WaitFor<ExternalJobItemView>();
            TapIcon(app, "AutoID_FrameCreateExternalJob");
            await app.WaitFor<JobViewTabbed>();

            var job = Db.Get<ClientRefrigerantJob>(j => j.ClientWorkOrderNumber == "5001");
            Assert.Equal(3, job.JobTypeKey);
            var site = Db.Get<Location>(l => l.LocalGuid == job.Location_Guid);
            var customer = Db.Get<EndCustomer>(c => c.LocalGuid == site.EndCustomer_Guid);
            Assert.Equal(("4001", "3001", 1), (site.StoreCode, customer.AccountCode, customer.EnterpriseCompanyKey));
            var equipment = Db.GetList<Equipment>(e => e.Location_Guid == site.LocalGuid).OrderBy(e => e.EquipmentName).ToList();
            Assert.Equal(new[] { "7001:Daikin:DK-889123:1:2", "7002:Daikin:DK-889124:1:2" }, equipment.Select(e => $"{e.EquipmentName}:{e.Make}:{e.SerialNumber}:{e.EquipmentTypeKey}:{e.ProductKey}"));
            Assert.Equal(2, Db.GetCount<JobEquipmentLink>(l => l.ClientRefrigerantJob_Guid == job.LocalGuid));
            // The first token came from client credentials at the company pick, the second from
            // the refresh before the lookup.
            Assert.Equal(new[] { "client_credentials", "refresh_token" }, Tokens(app).Select(t => (string)t["Grant"]));
            // The server keeps the newest access token, the refreshed one.
            Assert.Equal((string)Tokens(app)[1]["AccessToken"], app.Server.Store.Table("ExternalCommsToken").Single()["AccessToken"]);

            // A cylinder given on the job with none collected for it: an exchange without its other half.
            var given = new VesselStock { LocalGuid = Guid.NewGuid(), CylinderNumber = "NW-900", VesselTypeKey = 1, Capacity = 12.5 };
            // The cylinder's location row is put at the job's site and linked to the job below,
            // with no collected cylinder to pair it.
            var left = new VesselStockLocation { LocalGuid = Guid.NewGuid(), VesselStock_Guid = given.LocalGuid, VesselStockLocationTypeKey = 14, Location_Guid = site.LocalGuid };
            Db.Save(given);
            Db.Save(left);
            Db.Save(new JobLinkVessel { LocalGuid = Guid.NewGuid(), VesselStockLocation_Guid = left.LocalGuid, ClientRefrigerantJob_Guid = job.LocalGuid });

            // Sets the first switch cell on the job page before the job action, which returns to
            // the landing page.
            AppDriver.Ui(() => On<SwitchCellView>(app).On = true);
            TapIcon(app, "AutoID_FrameJobAction");
            await app.WaitFor<LandingView>();
            await Sync(app);
            // Exactly one delivery reached the completion endpoint, carrying the job number as
            // FSID, and the unpaired cylinder was not sent as an Exchange item.
            var delivery = app.Server.Store.Data.ThirdParty["Deliveries"].AsArray().Single();
            Assert.Equal(("simpro/jobs/complete", "5001"), ((string)delivery["Endpoint"], (string)delivery["Payload"]["FSID"]));
            Assert.DoesNotContain(delivery["Payload"]["OrderItem"].AsArray(), item => (string)item["Service"] == "Exchange");
            // The third party's reply names the delivery's Reference, and that reply is kept on
            // the live payload row.
            Assert.Equal($"Order {delivery["Reference"]} received.", Db.Get<PayloadData>(p => !p.Deleted).ResultMessage);
            // The first sync of an engineer with no synced row: what it uploaded comes back down, and is held once.
            Assert.Equal((1, 1), (Db.GetCount<ClientRefrigerantJob>(j => j.ClientWorkOrderNumber == "5001"), Db.GetCount<EndCustomer>(c => c.AccountCode == "3001")));
        }

        [Fact]
        public async Task SimPro_PickTheCompanyAfterLogon_AndSwitchItFromTheSettings()
        {
            using var app = await SimProLoggedOn();
            await app.WaitFor<ExternalCompanyListView>();
            await Pick(app, c => c.Name == "Northwind Refrigeration North");
            await app.WaitFor<LandingView>();
            var logon = await Logon();
            // The first pick stores the company's key and name on the active logon row.
            Assert.Equal((1, "Northwind Refrigeration North"), (logon.ExternalCompanyKey, logon.ExternalCompanyName));

            app.Tap("settings");
            await app.WaitFor<Views.Settings.SettingsView>();
            await AppDriver.Until(() => app.Find<Button>("switchCompany").IsVisible);
            app.Tap("switchCompany");
            await app.WaitFor<ExternalCompanyListView>();
            await Pick(app, c => c.Name == "Northwind Refrigeration South");
            await app.WaitFor<Views.Settings.SettingsView>();
            // The settings page renames the button after navigating back, so its text is waited
            // for before the logon row is checked.
            await AppDriver.Until(() => app.Find<Button>("switchCompany").Text == "Northwind Refrigeration South - Switch Company");
            Assert.Equal(2, (await Logon()).ExternalCompanyKey);
        }

        [Fact]
        public async Task CompletedJob_PayloadIsDeliveredAtSync_AndTheReplyIsStored()
        {
            using var app = await AppDriver.LoggedOn("external", "External#1");
            await ImportApiKeyJob(app, "SD-24001", "SD-24001");
            AppDriver.Ui(() => On<SwitchCellView>(app).On = true);
            TapIcon(app, "AutoID_FrameJobAction");
            await app.WaitFor<LandingView>();
            await Sync(app);

            // The delivery carries the job number, and the reply is kept both on the local payload
            // row and in the server's PayloadData Result.
            var delivery = app.Server.Store.Data.ThirdParty["Deliveries"].AsArray().Single();
            Assert.Equal("SD-24001", (string)delivery["Payload"]["JobNumber"]);
            Assert.Equal("Order SD-24001 received.", Db.Get<PayloadData>(p => !p.Deleted).ResultMessage);
            Assert.Contains("Order SD-24001 received.", app.Server.Store.Table("PayloadData").Single()["Result"]);
        }

        // ---------------------------------------------------------------- rules

        [Fact]
        public async Task ThirdPartysErrorMessage_IsShownToThePerson()
        {
            using var app = await AppDriver.LoggedOn("external", "External#1");
            // Changing the server's key after logon makes the third party refuse the app's key;
            // its own message is shown and the list stays empty.
            app.Server.Store.Table("ExternalCommsAuth").Single(a => a["ServerID"] == "1")["ApiKey"] = "a-new-key";
            await OpenExternal(app);
            await app.WaitFor<ExternalListView>();
            await Search(app, "Greenleaf");
            await AppDriver.Until(() => Shown(app).Contains("Invalid or missing API key."));
            Assert.Empty(Rows(app));
        }

        [Fact]
        public async Task AlreadyCreatedReply_IsTakenAsSuccess()
        {
            using var app = await AppDriver.LoggedOn("external", "External#1");
            // A delivery already recorded under the same reference makes the third party answer
            // that the order exists.
            app.Server.Store.Data.ThirdParty["Deliveries"] = new JsonArray(new JsonObject { ["Endpoint"] = "apikey/jobs/complete", ["Reference"] = "SD-24003" });
            await ImportApiKeyJob(app, "SD-24003", "SD-24003");
            AppDriver.Ui(() => On<SwitchCellView>(app).On = true);
            TapIcon(app, "AutoID_FrameJobAction");
            await app.WaitFor<LandingView>();
            await Sync(app);
            // The reply is stored as it came, and the job page below shows it as a success.
            Assert.Contains("This Order has already been created in the system", Db.Get<PayloadData>(p => !p.Deleted).Result);
            await OpenJob(app, "SD-24003");
            await AppDriver.Until(() => Shown(app).Contains("Request processed successfully."));
        }

        [Fact]
        public async Task MissingRequiredAuthFields_AreRefusedWithTheirMessage()
        {
            // The empty ClientSecret is set before Start, so the first logon meets it: the app
            // writes the missing field to its output, hides the external button and never asks for
            // a token.
            using var app = await SimProLoggedOn(server => server.Store.Table("ExternalCommsAuth").Single(a => a["ServerID"] == "1600")["ClientSecret"] = "");
            var landing = await app.WaitFor<LandingView>();
            await AppDriver.Until(() => app.Output.Contains("Properties missing from External Comms Authorization Setup Page (GTO Web Portal):" + Environment.NewLine + "ClientSecret (required)"));
            Assert.False(AppDriver.Ui(() => landing.FindByName<Button>("external").IsVisible));
            Assert.False(app.Server.Store.Data.ThirdParty.ContainsKey("Tokens"));
        }
    }
}
