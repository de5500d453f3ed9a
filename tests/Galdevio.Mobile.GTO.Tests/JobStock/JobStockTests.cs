/*
 * Drives the app's pages end to end against a local server to check a job's stock tab: selling,
 * site transfer, pickup, exchange, quick drop-off followed by quick collect, the job summary
 * email, and the rules those pages enforce. Each stock test logs on and builds a job through the
 * create-job pages with StockTab. It then starts a movement from the job's action icon, with its
 * answers queued first, and reads the stock tab's lists. Last, it syncs from the landing page and
 * reads the server's store.json through ServerMoves and ServerUsages, which join job, link,
 * movement and cylinder rows into plain text. Shared page helpers come from the jobs tests through
 * the static import, and the App collection keeps these tests from running in parallel with others
 * in it.
 */
using System.Collections;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using CommonServiceLocator;
using Galdevio.Mobile.GTO.Interfaces;
using Galdevio.Mobile.GTO.Tests.App;
using Galdevio.Mobile.GTO.UserControls;
using Galdevio.Mobile.GTO.ViewModels;
using Galdevio.Mobile.GTO.Views.Customer;
using Galdevio.Mobile.GTO.Views.FGas;
using Galdevio.Mobile.GTO.Views.Logon;
using Galdevio.Mobile.GTO.Views.PopUps;
using Galdevio.Mobile.GTO.Views.Stock;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xunit;
using static Galdevio.Mobile.GTO.Tests.App.AppDriver;
using static Galdevio.Mobile.GTO.Tests.Jobs.JobsAndGasUsageTests;

namespace Galdevio.Mobile.GTO.Tests.JobStock
{
    /// <summary>Cylinders on a job's stock tab (sell, site transfer, exchange, quick drop-off and collect) and its summary.</summary>
    [Collection("App")]
    public class JobStockTests
    {
        [Fact]
        public async Task SellOneAndTransferAnother_ThenTheNextJobThereTakesTheTransferredOneBack()
        {
            using var app = await AppDriver.LoggedOn();
            // The returned stock page is the job's SellTransferListView tab, already selected;
            // StockTab waits for the sync that saving the job starts, so the job is on the server
            // before any movement.
            var (tabs, stock) = await StockTab(app, "WO-1201", "Harbour Foods Ltd", "Bristol Depot");

            // Move queues the answers before it taps the action icon, so they are waiting when the
            // app asks; the first answer picks the movement from the action menu.
            await Move(app, tabs, "RC-10001", "Sell", "Sell");
            var sell = await app.WaitFor<SellStockView>();
            TapCommand(sell, ((SellStockViewModel)sell.BindingContext).SellPressed);
            // The reference typed here is the one the server row later carries, as the assertion
            // on the server's moves shows.
            await Reference("INV-77");
            await app.WaitFor<JobViewTabbed>();
            await Move(app, tabs, "RC-11001", "Site Transfer", "Site Transfer", "OK");
            await app.WaitFor<JobViewTabbed>();
            // Waits for both rows before reading the groups, since the list fills in again after
            // the app returns to the job.
            await Until(() => Rows(stock).Count == 2);
            // Grouped renders each row as group key, colon, cylinder number; the first ListView on
            // the tab holds the movements.
            Assert.Equal(new[] { "Sell:RC-10001", "Site Transfer:RC-11001" }, Ui(() => Grouped(Lists(stock)[0])));
            await Synced(app, () => ServerMoves(app, "WO-1201").Length == 2);
            // Each entry is type key, cylinder number and reference; the transfer had no
            // reference, so Text gives nothing and its string ends in a space.
            Assert.Equal(new[] { "10 RC-10001 INV-77", "3 RC-11001 " }, ServerMoves(app, "WO-1201"));

            // The sync brought the moves back: the transferred cylinder is on site, where the next job picks it up.
            (tabs, stock) = await StockTab(app, "WO-1202", "Harbour Foods Ltd", "Bristol Depot");
            // The transferred cylinder is offered on the second job at the same site, which is
            // what lets the pickup find it.
            await Move(app, tabs, "RC-11001", "Pickup", "Pickup");
            await Reference("PU-1");
            await app.WaitFor<JobViewTabbed>();
            await Until(() => Grouped(Lists(stock)[0]).SequenceEqual(new[] { "Pickup:RC-11001" }));
            await Synced(app, () => ServerMoves(app, "WO-1202").Length == 1);
            Assert.Equal(new[] { "13 RC-11001 PU-1" }, ServerMoves(app, "WO-1202"));
        }

        [Fact]
        public async Task ExchangeACylinder_AndCorrectWhatTheCollectedOneHolds()
        {
            // Logs on as the second user, whose stock and site differ from the default user's.
            using var app = await AppDriver.LoggedOn("rapid", "Rapid#1");
            var (tabs, stock) = await StockTab(app, "WO-1211", "Valley Cold Storage", "Valley Cold Store 1");

            var exchange = await Open<ExchangeStock>(app, tabs, "Exchange");
            var model = (ExchangeStockViewModel)exchange.BindingContext;
            // The cylinder groups must be loaded before a give cylinder can be chosen from the
            // suggestions.
            await Until(() => model.CylinderGroupList != null);
            Ui(() => Choose(exchange.FindByName<AutoCompleteEntry>("giveCylinderEntry"), "RR-20001"));
            await Until(() => model.GiveCylinder != null);
            Ui(() =>
            {
                // The collected number is typed straight into the entry, with no suggestion
                // picked.
                exchange.FindByName<DismissableEntry>("collectCylinderEntry").Text = "VC-501";
                // The last switch is the one turned on here; the unknown-serial test turns on the
                // first switch instead, which fills in a generated number.
                All(exchange).OfType<SwitchCellView>().Last().On = true;
                Pick(All(exchange).OfType<SearchableDropDown>().First(), "R404A");
                Field(exchange, "Amount (kg)").Text = "31.5";
                Field(exchange, "Purity (%)").Text = "95";
                Field(exchange, "Reference").Text = "EXC-1";
            });
            // Queued before saving so the prompt that follows the save is closed and the app
            // returns to the job.
            app.Answer("Close");
            TapCommand(exchange, model.SaveExchange);
            await app.WaitFor<JobViewTabbed>();

            // Segment 1 switches the tab to exchanges, which Pairs reads from the second ListView.
            ShowExchanges(stock);
            await Until(() => Pairs(stock).SequenceEqual(new[] { "RR-20001>VC-501" }));
            // The exchange list is grouped, so the tapped item is the first row of the first
            // group: one Cast/First for the groups and one for the rows.
            Ui(() => Lists(stock)[1].NotifyRowTapped(((IEnumerable)Lists(stock)[1].ItemsSource.Cast<object>().First()).Cast<object>().First()));
            var edit = await app.WaitFor<EditExchangeView>();
            // Task.FromResult lets Loaded wait on a page already found, until its model is no
            // longer busy.
            await Loaded(Task.FromResult(edit));
            Ui(() => Field(edit, "Enter weight").Text = "30");
            TapIcon(edit, "AutoID_SaveBtn");
            await Reference("WEIGHED");
            await app.WaitFor<JobViewTabbed>();

            // Both conditions are awaited together, so the asserts below run only once the moves
            // and all three usages of the collected cylinder are on the server.
            await Synced(app, () => ServerMoves(app, "WO-1211").Length == 2 && ServerUsages(app, "VC-501").Length == 3);
            // Both moves carry the exchange reference; ServerMoves sorts the text, so the entry
            // starting "12" comes first.
            Assert.Equal(new[] { "12 VC-501 EXC-1", "14 RR-20001 EXC-1" }, ServerMoves(app, "WO-1211"));
            // The first two usages carry the 31.5 kg entered on the exchange page, one in and one
            // out; the third is the 30 entered on the edit page, all at purity 95.
            Assert.Equal(new[] { "6 In 31.5 1 95", "5 Out 31.5 1 95", "7 In 30 1 95" }, ServerUsages(app, "VC-501"));
        }

        [Fact]
        public async Task Exchange_ANumberTwoCylindersShare_GivesTheOnePicked()
        {
            using var app = await AppDriver.LoggedOn("rapid", "Rapid#1");
            // A second cylinder under the same number is added locally before the page opens, so
            // the scan below matches two cylinders.
            var second = HoldAnotherWithR32("RR-20001", 102);
            var (tabs, _) = await StockTab(app, "WO-1211", "Valley Cold Storage", "Valley Cold Store 1");
            var exchange = await Open<ExchangeStock>(app, tabs, "Exchange");
            var model = (ExchangeStockViewModel)exchange.BindingContext;
            // The scanner reads the queued number when OpenScanner runs, and the shared number
            // brings up the choice page.
            Droid.Scanner.QueuedScans.Enqueue("RR-20001");
            TapCommand(exchange, model.OpenScanner);
            await PickSharedNumber(app, "R32");
            await Until(() => model.GiveCylinder != null);
            // Picking by gas chooses the added cylinder, not the first one under that number.
            Assert.Equal(second, model.GiveCylinder.LocalGuid);
        }

        [Fact]
        public async Task QuickDropOffTwo_AndCollectTwo_MatchedByCapacity()
        {
            using var app = await AppDriver.LoggedOn("rapid", "Rapid#1");
            var (tabs, stock) = await StockTab(app, "WO-1212", "Valley Cold Storage", "Valley Cold Store 1");

            var drop = await Open<QuickDropOffListView>(app, tabs, "Quick Drop off");
            var dropModel = (QuickDropOffListViewModel)drop.BindingContext;
            // Each tap adds one empty row, so two taps give two rows to fill.
            TapCommand(drop, dropModel.AddMoreCommand);
            TapCommand(drop, dropModel.AddMoreCommand);
            Ui(() =>
            {
                var rows = Descendants(drop).OfType<CollectCylinderTemplate>().ToList();
                Choose(Descendants(rows[0]).OfType<AutoCompleteEntry>().First(), "RR-20001");
                Choose(Descendants(rows[1]).OfType<AutoCompleteEntry>().First(), "RR-21201");
            });
            // Moving on from the drop-off list asks for a reference and then opens quick collect.
            TapCommand(drop, dropModel.GoToNextPageCommand);
            await Reference("DROP-1");

            var collect = await app.WaitFor<QuickCollectListView>();
            // Collecting waits until the collect page has loaded its data, since the page shows no
            // busy state for it.
            var collectModel = await Collecting(collect);
            TapCommand(collect, collectModel.AddMoreCommand);
            TapCommand(collect, collectModel.AddMoreCommand);
            Ui(() =>
            {
                var rows = Descendants(collect).OfType<CollectCylinderTemplate>().ToList();
                // Capacities 25 and 50 are what the pairing depends on; weights 10 and 20,
                // purities 90 and 97.
                Collected(rows[0], "VC-601", "25", "R404A", "10", "90");
                Collected(rows[1], "VC-602", "50", "R410A", "20", "97");
            });
            TapCommand(collect, collectModel.SaveCommand);
            await Reference("COLLECT-1");
            await app.WaitFor<JobViewTabbed>();

            ShowExchanges(stock);
            // The expected pairs cross the entry order: the first dropped cylinder goes with the
            // second collected one. OrderBy makes the check independent of the list's order.
            await Until(() => Pairs(stock).OrderBy(p => p).SequenceEqual(new[] { "RR-20001>VC-602", "RR-21201>VC-601" }));
            await Synced(app, () => ServerMoves(app, "WO-1212").Length == 4 && ServerUsages(app, "VC-601").Length == 1);
            Assert.Equal(new[] { "12 VC-601 COLLECT-1", "12 VC-602 COLLECT-1", "14 RR-20001 DROP-1", "14 RR-21201 DROP-1" }, ServerMoves(app, "WO-1212"));
            // Only one usage exists for the first collected cylinder: 10 kg in at purity 90.
            Assert.Equal(new[] { "3 In 10 1 90" }, ServerUsages(app, "VC-601"));
        }

        [Fact]
        public async Task JobSummary_ShowsGasAndCylinders_AndIsEmailedThroughTheServer()
        {
            using var app = await AppDriver.LoggedOn();
            var list = await OpenJobs(app);
            // The completed job is already in the data; InGroup opens the Completed header if it
            // is closed.
            await Until(() => InGroup(list, "Completed").Contains("WO-1200"));
            var tabs = await OpenJob(app, "WO-1200");
            var summary = await Tab<JobSummaryView>(tabs);
            // Each summary row reads as type, label and text.
            Assert.Equal(new[] { "RECOVERY_SUMMARY R404A (Out) 3.5 kg", "CYLINDER_DEPOSITS RC-12001 Sold" },
                Ui(() => Rows(summary).Cast<JobSummaryViewModel.KVP>().Select(r => $"{r.Type} {r.Label} {r.Text}").ToArray()));

            // The two answers fill the address prompt and then confirm it, queued before the tap
            // that asks.
            app.Answer("office@harbourfoods.example", "OK");
            TapIcon(tabs, "AutoID_FrameJobAction");
            await Until(() => app.Output.Contains("[alert] Job Summary: Send Success"));
            // The newest mail is the last line of the server's outbox.jsonl, one JSON object per
            // line.
            var mail = JsonDocument.Parse(System.IO.File.ReadAllLines(System.IO.Path.Combine(app.Server.DataFolder, "outbox.jsonl")).Last()).RootElement;
            Assert.Equal(("office@harbourfoods.example", "Job Summary : WO-1200"), (Text(mail, "To"), Text(mail, "Subject")));
            // The body is an HTML table, checked for the sold cylinder's row.
            Assert.Contains("<td>RC-12001</td><td>Sold</td>", Text(mail, "Body"));
        }

        // ---- the rules ----

        [Fact]
        public async Task QuickDropOff_RefusesACylinderTwice_QuickCollect_RefusesPurityOutside0To100()
        {
            using var app = await AppDriver.LoggedOn("rapid", "Rapid#1");
            var (tabs, stock) = await StockTab(app, "WO-1221", "Valley Cold Storage", "Valley Cold Store 1");
            var drop = await Open<QuickDropOffListView>(app, tabs, "Quick Drop off");
            var dropModel = (QuickDropOffListViewModel)drop.BindingContext;
            TapCommand(drop, dropModel.AddMoreCommand);
            TapCommand(drop, dropModel.AddMoreCommand);
            // Every cylinder entry on the page gets the same number, so both rows name one
            // cylinder.
            Ui(() => Descendants(drop).OfType<AutoCompleteEntry>().ToList().ForEach(c => Choose(c, "RR-20001")));
            // OK closes the warning alert that refusing the duplicate shows.
            app.Answer("OK");
            TapCommand(drop, dropModel.GoToNextPageCommand);
            await Until(() => app.Output.Contains("[alert] Warning: Can not drop same cylinder more than once."));
            // Still on the drop-off list: the duplicate stopped the move to the next page.
            Assert.IsType<QuickDropOffListView>(app.CurrentPage);

            // Invoking the first row's swipe item takes that row away, leaving one row so the next
            // attempt passes.
            Ui(() => Descendants(drop).OfType<SwipeItemView>().First().OnInvoked());
            TapCommand(drop, dropModel.GoToNextPageCommand);
            await Reference("DROP-2");
            var collect = await app.WaitFor<QuickCollectListView>();
            var collectModel = await Collecting(collect);
            TapCommand(collect, collectModel.AddMoreCommand);
            // Purity 100.5 lies outside the 0 to 100 range the page accepts.
            Ui(() => Collected(Descendants(collect).OfType<CollectCylinderTemplate>().Single(), "VC-701", "50", "R404A", "12", "100.5"));
            TapCommand(collect, collectModel.SaveCommand);
            await Until(() => !collectModel.CollectCylinders.Single().IsCylinderValid);
            // No reference popup appeared, which shows the save stopped at validation.
            Assert.False(Ui(() => PopupNavigation.Instance.PopupStack.OfType<EnterReferenceView>().Any()));

            // 100 itself is accepted, so the upper bound is inclusive.
            Ui(() => Field(collect, "Purity (%)").Text = "100");
            TapCommand(collect, collectModel.SaveCommand);
            await Reference("COLLECT-2");
            await app.WaitFor<JobViewTabbed>();
            ShowExchanges(stock);
            await Until(() => Pairs(stock).SequenceEqual(new[] { "RR-20001>VC-701" }));
        }

        [Fact]
        public async Task Exchange_AnUnknownCollectedSerial_GetsAGeneratedEXNumber()
        {
            using var app = await AppDriver.LoggedOn("rapid", "Rapid#1");
            var (tabs, stock) = await StockTab(app, "WO-1222", "Valley Cold Storage", "Valley Cold Store 1");
            var exchange = await Open<ExchangeStock>(app, tabs, "Exchange");
            var model = (ExchangeStockViewModel)exchange.BindingContext;
            await Until(() => model.CylinderGroupList != null);
            Ui(() => Choose(exchange.FindByName<AutoCompleteEntry>("giveCylinderEntry"), "RR-20002"));
            await Until(() => model.GiveCylinder != null);
            // Turning on the first switch fills the collected cylinder's entry with a generated
            // number and disables it.
            Ui(() => All(exchange).OfType<SwitchCellView>().First().On = true);
            var serial = Ui(() => exchange.FindByName<DismissableEntry>("collectCylinderEntry"));
            // The generated number is EX102 followed by exactly twelve digits.
            Assert.Matches("^EX102[0-9]{12}$", Ui(() => serial.Text));
            Assert.False(Ui(() => serial.IsEnabled));

            app.Answer("Close");
            TapCommand(exchange, model.SaveExchange);
            await app.WaitFor<JobViewTabbed>();
            ShowExchanges(stock);
            await Until(() => Pairs(stock).Length == 1);
            // The saved pair carries the same generated number that the entry showed.
            Assert.Equal("RR-20002>" + Ui(() => serial.Text), Ui(() => Pairs(stock).Single()));
        }

        // ---- a person's steps ----

        /// <summary>The quick collect page's model, once it has loaded the gases and cylinders its rows offer (it shows no sign of it).</summary>
        static async Task<QuickCollectListViewModel> Collecting(QuickCollectListView collect)
        {
            // The model is read inside Ui, as the other view reads here are.
            var model = Ui(() => (QuickCollectListViewModel)collect.BindingContext);
            // Reads the private _cylinderGroups field by reflection; if the field is renamed,
            // GetField returns null and the wait fails with an exception instead of timing out.
            await Until(() => typeof(QuickCollectListViewModel).GetField("_cylinderGroups", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(model) != null);
            return model;
        }

        /// <summary>A collected cylinder's row: number, capacity, gas, weight and purity.</summary>
        static void Collected(CollectCylinderTemplate row, string number, string capacity, string product, string weight, string purity)
        {
            // The number goes into the AutoCompleteEntry's inner Entry directly, and no suggestion
            // is picked.
            Descendants(Descendants(row).OfType<AutoCompleteEntry>().First()).OfType<Entry>().First().Text = number;
            Field(row, "Capacity").Text = capacity;
            // Pick opens the first drop-down in the row and selects the item whose display text
            // matches the gas.
            Pick(Descendants(row).OfType<SearchableDropDown>().First(), product);
            Field(row, "Enter weight").Text = weight;
            Field(row, "Purity (%)").Text = purity;
        }

        /// <summary>A new job made through the pages (as the job tests do), at that customer's site, opened on its stock tab.</summary>
        static async Task<(JobViewTabbed, SellTransferListView)> StockTab(AppDriver app, string workOrder, string customer, string site)
        {
            // Builds the job the same way NewJob does, but with the customer and site given as
            // arguments.
            TapIcon(await OpenJobs(app), "AutoID_FrameAddJob");
            var create = await Loaded(app.WaitFor<CreatJobView>());
            // The job type drop-down appears only after loading, so it must exist before Pick can
            // use it.
            await Until(() => All(create).OfType<SearchableDropDown>().Any());
            Ui(() =>
            {
                create.FindByName<Entry>("workRef").Text = workOrder;
                Pick(All(create).OfType<SearchableDropDown>().First(), "Service");
            });
            TapIcon(create, "AutoID_IconSelectCustomer");
            await TapRow(await app.WaitFor<CustomerListView>(), "CustomerName", customer);
            // Each picker page returns to the same create page, which keeps the chosen customer
            // and then site.
            await app.WaitFor<CreatJobView>();
            TapIcon(create, "AutoID_IconSelectSite");
            await TapRow(await app.WaitFor<LocationListView>(), "LocationName", site);
            await app.WaitFor<CreatJobView>();
            // Queued so the confirmation raised by the save is answered with Create.
            app.Answer("Create");
            TapIcon(create, "AutoID_ButtonSaveJob");
            await app.WaitFor<JobListView>();
            // Saving starts a sync; opening the job before it reports a status would race with it.
            await Until(() => ServiceLocator.Current.GetInstance<IGTO>().Sync.Status.LastSyncStatus != null);
            var tabs = await OpenJob(app, workOrder);
            return (tabs, await Tab<SellTransferListView>(tabs));
        }

        /// <summary>The stock tab's action, answered: the page it opens.</summary>
        static async Task<T> Open<T>(AppDriver app, JobViewTabbed tabs, string action) where T : Page
        {
            // The answer is queued first so the action menu opened by the tap picks it.
            app.Answer(action);
            TapIcon(tabs, "AutoID_FrameJobAction");
            return await app.WaitFor<T>();
        }

        /// <summary>
        /// Segment 1 is the exchanges view; segment 0 is the movement list that Grouped reads.
        /// </summary>
        static void ShowExchanges(Page stock) => Ui(() => stock.FindByName<XSegmentedControl>("seg").SelectedSegment = 1);

        /// <summary>The stock tab's action: that movement, then the cylinder tapped in the list it opens (and the answers that follow).</summary>
        static async Task Move(AppDriver app, JobViewTabbed tabs, string cylinder, params string[] answers)
        {
            // All answers are queued at once: the action, then whatever prompts follow the tapped
            // cylinder row.
            app.Answer(answers);
            TapIcon(tabs, "AutoID_FrameJobAction");
            await TapRow(await app.WaitFor<CFMView2>(), "CylinderNumber", cylinder);
        }

        /// <summary>The entry of that placeholder, or beside that caption.</summary>
        static Entry Field(Element page, string caption) => (page is Page p ? All(p) : Descendants(page)).OfType<Entry>()
            .First(e => e.Placeholder == caption || ((IElementController)e.Parent).LogicalChildren.OfType<Label>().Any(l => l.Text == caption));

        /// <summary>Types the start of the cylinder's number and picks it from the suggestions.</summary>
        static void Choose(AutoCompleteEntry entry, string number)
        {
            // Types only the first four characters, for example "RR-2" for "RR-20001", to raise
            // suggestions; a number shorter than four characters throws.
            Descendants(entry).OfType<Entry>().First().Text = number.Substring(0, 4);
            // The suggestion selected is the one whose CylinderNumber equals the whole number, so
            // among several suggestions sharing a prefix it takes the right one.
            Descendants(entry).OfType<ListView>().First().SelectedItem = entry.SuggestionItemSource.Cast<object>().First(c => Prop(c, "CylinderNumber") == number);
        }

        /// <summary>
        /// The order of the ListViews on the page matters: index 0 is movements and index 1
        /// exchanges.
        /// </summary>
        static ListView[] Lists(Page page) => Descendants(page).OfType<ListView>().ToArray();

        /// <summary>
        /// For a group keyed "Sell" holding RC-10001 this gives "Sell:RC-10001", in group then row
        /// order.
        /// </summary>
        static string[] Grouped(ListView list) => list.ItemsSource.Cast<IEnumerable>()
            .SelectMany(g => g.Cast<object>().Select(r => Prop(g, "Key") + ":" + Prop(r, "CylinderNumber"))).ToArray();

        /// <summary>The exchange tab's rows: cylinder given > cylinder collected.</summary>
        static string[] Pairs(Page stock) => Lists(stock)[1].ItemsSource.Cast<IEnumerable>().SelectMany(g => g.Cast<Models.Stock.CylinderExchangeMatchup>())
            .Select(p => p.GiveCylinder?.CylinderNumber + ">" + p.CollectCylinder?.CylinderNumber).ToArray();

        /// <summary>Back on the landing page, a sync, until the server shows what it should.</summary>
        static async Task Synced(AppDriver app, System.Func<bool> uploaded)
        {
            // Syncing is started from the landing page, so the app is popped back to its root
            // first.
            Ui(() => app.Navigation.PopToRootAsync());
            await app.WaitFor<LandingView>();
            app.Tap("sync");
            // Waits until the server's store satisfies the given check, with 30 passed to Until as
            // its limit.
            await Until(uploaded, 30);
        }

        /// <summary>
        /// Text returns null when the property is missing; for numbers JsonElement.ToString gives
        /// the raw text, so keys are compared as strings like "0".
        /// </summary>
        static string Text(JsonElement row, string name) => row.TryGetProperty(name, out var value) ? value.ToString() : null;

        /// <summary>
        /// Scans every VesselStock row for the guid and returns its number, or null when none
        /// matches.
        /// </summary>
        static string Cylinder(AppDriver app, string vesselStockGuid)
            => ServerRows(app, "VesselStock").Select(s => Text(s, "LocalGuid") == vesselStockGuid ? Text(s, "CylinderNumber") : null).FirstOrDefault(n => n != null);

        /// <summary>The server's cylinder moves linked to the job: type, cylinder, reference.</summary>
        static string[] ServerMoves(AppDriver app, string workOrder)
        {
            // The job's guid, or null when no job has that work order.
            var job = ServerRows(app, "ClientRefrigerantJob").Where(j => Text(j, "ClientWorkOrderNumber") == workOrder).Select(j => Text(j, "LocalGuid")).FirstOrDefault();
            // Only links whose Deleted is "0" count, so removed moves drop out of the result.
            var links = ServerRows(app, "JobLinkVessel").Where(l => Text(l, "ClientRefrigerantJob_Guid") == job && Text(l, "Deleted") == "0").Select(l => Text(l, "VesselStockLocation_Guid")).ToList();
            // Each move becomes "type key, cylinder number, reference", sorted so the assertions
            // do not depend on the server's row order.
            return ServerRows(app, "VesselStockLocation").Where(m => links.Contains(Text(m, "LocalGuid")))
                .Select(m => $"{Text(m, "VesselStockLocationTypeKey")} {Cylinder(app, Text(m, "VesselStock_Guid"))} {Text(m, "Reference")}").OrderBy(m => m).ToArray();
        }

        /// <summary>The server's usages of a cylinder, as written: type, direction, amount, product key, purity.</summary>
        static string[] ServerUsages(AppDriver app, string cylinder) => ServerRows(app, "VesselUsage").Where(u => Cylinder(app, Text(u, "VesselStock_Guid")) == cylinder)
            .Select(u => $"{Text(u, "VesselUsageTypeKey")} {(Text(u, "InOutKey") == "1" ? "In" : "Out")} {Text(u, "Amount")} {Text(u, "ProductKey")} {Text(u, "Purity")}").ToArray();
    }
}
