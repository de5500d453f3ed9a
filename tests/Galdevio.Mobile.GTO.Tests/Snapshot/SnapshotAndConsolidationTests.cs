/*
 * End-to-end tests, logged on as "rapid", for marking cylinders ready for pickup (RFP), the RFP
 * list and its history, and consolidation between two cylinders. They drive pages through helpers
 * imported statically from AppDriver and JobsAndGasUsageTests. Each change is saved through the
 * app, a sync is run, and the server's rows are read back as JSON. The local helpers open the RFP
 * list or the consolidation page from the landing page, pick cylinders through autocomplete
 * entries, type masses with focus and unfocus, open list groups, and run a sync to its end. The
 * rule tests cover refused cylinders, overfill and contamination warnings, and the cap on the mass
 * moved.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using CommonServiceLocator;
using Galdevio.Mobile.GTO.Data.Models;
using Galdevio.Mobile.GTO.Interfaces;
using Galdevio.Mobile.GTO.Tests.App;
using Galdevio.Mobile.GTO.UserControls;
using Galdevio.Mobile.GTO.ViewModels;
using Galdevio.Mobile.GTO.Views.Logon;
using Galdevio.Mobile.GTO.Views.Shared;
using Galdevio.Mobile.GTO.Views.Stock;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xunit;
using static Galdevio.Mobile.GTO.Tests.App.AppDriver;
using static Galdevio.Mobile.GTO.Tests.Jobs.JobsAndGasUsageTests;

namespace Galdevio.Mobile.GTO.Tests.Snapshot
{
    /// <summary>
    /// Snapshots, pickups and consolidation for the Rapid Recovery engineer (customer key 27, "rapid"): RR-21400 (30 kg R404A) stands in the store,
    /// RR-21401 (disposable) too, RR-21402 on Valley Cold Store 1; RR-21403/RR-21404 were snapshotted and picked up in
    /// February/March 2025; the engineer holds RR-20001 (18.4 kg R404A), RR-20002 (empty) and RR-21405 (15 of 20 kg R32).
    /// </summary>
    [Collection("App")]
    public class SnapshotAndConsolidationTests
    {
        [Fact]
        public async Task ReadyForPickup_FromTheFleetManager_WithWeightAndPurity_IsInTheRfpList_AndOnTheServer()
        {
            using var app = await LoggedOn("rapid", "Rapid#1");
            app.Tap("fleetManager");
            var cfm = await Loaded(app.WaitFor<CFMView2>());
            await Until(() => Expand(cfm, "Stock"));
            // The answer is set before the row tap that raises the prompt it is meant for.
            app.Answer("Ready for Pickup");
            await TapRow(cfm, "CylinderNumber", "RR-21400");
            var page = await Loaded(app.WaitFor<SnapshotView>());
            var model = (SnapshotViewModel)page.BindingContext;
            // Waits until the page has filled product, amount and purity from RR-21400, so the
            // typed weight and purity come after that fill.
            await Until(() => model.SelectedProduct?.ProductName == "R404A" && model.Amount_Culture == "30" && model.Purity_Culture == "97.0");
            Ui(() =>
            {
                page.FindByName<Entry>("weightEntry").Text = "28.5";
                page.FindByName<Entry>("purityEntry").Text = "96.5";
            });
            TapIcon(page, "AutoID_SnapshotSave");
            // The reference given after saving appears as LocRef in the RFP list and as Reference
            // on the server.
            await Reference("Bay 4");
            await app.WaitFor<CFMView2>();

            var rfp = await OpenRfp(app);
            await Until(() => Rows(rfp).Count == 1);
            var row = Rows(rfp).Single();
            // The expected row carries the typed weight and purity, the reference and the
            // completing user.
            Assert.Equal("RR-21400|R404A (28.5/50)|96.5|Bay 4|Alex Morgan", Ui(() => string.Join("|", new[] { "CylinderNumber", "DetailByProductSnapshot", "VesselSnapshotPurity", "LocRef", "UserCompleted" }.Select(p => Prop(row, p)))));

            await Sync(app);
            // The snapshot row keeps the typed weight and purity with product key "1", not
            // deleted.
            Assert.Contains(ServerRows(app, "VesselSnapshot"), s => Text(s, "CylinderNumber") == "RR-21400" && Text(s, "Weight") == "28.5" && Text(s, "Purity") == "96.5" && Text(s, "ProductKey") == "1" && Text(s, "Deleted") == "0");
            // A stock location row of type key 16 with the reference is written for this
            // cylinder's stock GUID.
            Assert.Contains(ServerRows(app, "VesselStockLocation"), l => Text(l, "VesselStock_Guid") == Stock1400 && Text(l, "VesselStockLocationTypeKey") == "16" && Text(l, "Reference") == "Bay 4");
            // Back from the server, the cylinder still waits in the store (no engineer holds it).
            app.Tap("fleetManager");
            cfm = await Loaded(app.WaitFor<CFMView2>());
            await Until(() => Expand(cfm, "Stock"));
            // After the sync the cylinder is still in the Stock group, now with location type 16.
            Assert.Contains(Ui(() => Rows(cfm)), r => Prop(r, "CylinderNumber") == "RR-21400" && Prop(r, "Location") == "Stock" && Prop(r, "CurrentVesselStockLocationTypeKey") == "16");
        }

        [Fact]
        public async Task AddedFromTheRfpList_IsRemovedAgain_AndTheServerKeepsItDeleted()
        {
            using var app = await LoggedOn("rapid", "Rapid#1");
            var rfp = await OpenRfp(app);
            var (page, model) = await AddSnapshot(app, rfp);
            Ui(() => PickCylinder(page, "RR-214", "RR-21400"));
            await Until(() => model.SelectedProduct?.ProductName == "R404A");
            Ui(() => page.FindByName<Entry>("weightEntry").Text = "29");
            TapIcon(page, "AutoID_SnapshotSave");
            // An empty reference is accepted.
            await Reference("");
            await app.WaitFor<SnapshotListView>();
            await Until(() => Rows(rfp).Any(r => Prop(r, "CylinderNumber") == "RR-21400" && Prop(r, "VesselSnapshotWeight") == "29"));

            // Two answers: "Remove" for the row's choice, then "OK" for the confirmation logged
            // below.
            app.Answer("Remove", "OK");
            await TapRow(rfp, "CylinderNumber", "RR-21400");
            await Until(() => Rows(rfp).Count == 0);
            Assert.Contains("[alert] Warning: Remove this cylinder from the list? [OK | Cancel] -> OK", app.Output);

            await Sync(app);
            // Removal is soft: the server keeps the snapshot with Deleted "1" and the typed
            // weight.
            Assert.Contains(ServerRows(app, "VesselSnapshot"), s => Text(s, "CylinderNumber") == "RR-21400" && Text(s, "Weight") == "29" && Text(s, "Deleted") == "1");
            // The matching stock location row is also marked deleted.
            Assert.Contains(ServerRows(app, "VesselStockLocation"), l => Text(l, "VesselStock_Guid") == Stock1400 && Text(l, "VesselStockLocationTypeKey") == "16" && Text(l, "Deleted") == "1");
        }

        [Fact]
        public async Task History_IsFilteredByTheDatesChosen()
        {
            using var app = await LoggedOn("rapid", "Rapid#1");
            var rfp = await OpenRfp(app);
            var list = (SnapshotListViewModel)rfp.BindingContext;
            // Segment 1 switches the list to history, which stays empty until a date filter is
            // applied.
            Ui(() => rfp.FindByName<SegmentedControl.FormsPlugin.Abstractions.SegmentedControl>("seg").SelectedSegment = 1);
            await Until(() => list.IsFilterOptionVisible);
            Assert.Empty(Ui(() => list.RfpStockList));

            TapCommand(rfp, list.FilterSnapshotHistory);
            await Until(() => PopupNavigation.Instance.PopupStack.LastOrDefault() is DateFilterPoup);
            Ui(() =>
            {
                var popup = PopupNavigation.Instance.PopupStack.Last();
                popup.FindByName<DatePicker>("fromDate").Date = new DateTime(2025, 2, 1);
                popup.FindByName<DatePicker>("toDate").Date = new DateTime(2025, 2, 28);
                popup.FindByName<Button>("ok").SendClicked();
            });
            await Until(() => list.RfpStockList.Count == 1);
            Assert.Equal("Feb, 01 2025 - Feb, 28 2025", Ui(() => $"{list.FromDate} - {list.ToDate}"));
            // History is grouped by formatted date; only RR-21403 falls in the chosen month.
            Assert.Equal(new[] { "Feb, 12 2025:RR-21403 Picked up by the supplier" }, Ui(() => list.RfpStockList.SelectMany(g => g.Select(r => $"{g.Key}:{r.CylinderNumber} {r.LocRef}")).ToArray()));
        }

        [Fact]
        public async Task Consolidation_MovesPartOfOneCylinderIntoAnother_AndTheUsagesReachTheServer()
        {
            using var app = await LoggedOn("rapid", "Rapid#1");
            var page = await OpenConsolidation(app);
            var model = (ConsolidationViewModel)page.BindingContext;
            // Source RR-21405 holds 15 of 20 kg of R32; target RR-20002 is empty.
            Ui(() => PickCylinder(page, "RR-214", "RR-21405", "sourceEntry"));
            Ui(() => PickCylinder(page, "RR-2000", "RR-20002", "targetEntry"));
            await Until(() => model.Source?.CylinderNumber == "RR-21405" && model.Target?.CylinderNumber == "RR-20002");
            Ui(() => Mass(page, "6"));
            // Moving 6 shows 15/20 [-6] and 0/50 [+6], with no overfill (6 fits in 50) and no
            // contamination.
            Assert.Equal("15/20   [-6]|0/50   [+6]|False|False", Ui(() => $"{model.SourceCurrentWeight}|{model.TargetCurrentWeight}|{model.OverfillVisible}|{model.ContaminationVisible}"));
            TapIcon(page, "AutoID_ConsolidationSave");
            await Until(() => app.Output.Contains("[alert] Save: Completed"));
            // After saving the weights become 15 − 6 = 9 and 0 + 6 = 6.
            await Until(() => model.SourceCurrentWeight.ToString() == "9/20   [-6]" && model.TargetCurrentWeight.ToString() == "6/50   [+6]");

            // Saving starts a sync: the pair of transfill usages reaches the server.
            await Until(() => ServerRows(app, "VesselUsage").Count(u => Text(u, "VesselUsageTypeKey") == "10") == 2, 30);
            // The pair is sorted so server order does not matter: one In for the target and one
            // Out for the source, each 6 of R32 at purity 99, with notes naming the other
            // cylinder's key.
            Assert.Equal(new[] { "RR-20002 In 6 R32 99 Consolidate SrcKey=1405", "RR-21405 Out 6 R32 99 Consolidate TgtKey=3" },
                ServerRows(app, "VesselUsage").Where(u => Text(u, "VesselUsageTypeKey") == "10")
                    .Select(u => $"{Text(u, "CylinderNumber")} {(Text(u, "InOutKey") == "1" ? "In" : "Out")} {Text(u, "Amount")} {(Text(u, "ProductKey") == "3" ? "R32" : "?")} {Text(u, "Purity")} {Text(u, "WasteConsignmentNotes")}").OrderBy(t => t).ToArray());
        }

        // ---- the rules ----

        [Fact]
        public async Task ADisposableOrACylinderNotInTheStore_CannotBeMadeReadyForPickup()
        {
            // Neither a disposable nor a cylinder at a customer site offers a ready-for-pickup
            // choice; both action sheets list only Pickup, Edit Cylinder and Cancel.
            using var app = await LoggedOn("rapid", "Rapid#1");
            app.Tap("fleetManager");
            var cfm = await Loaded(app.WaitFor<CFMView2>());
            await Until(() => Expand(cfm, "Stock"));
            await TapRow(cfm, "CylinderNumber", "RR-21401");
            await Until(() => app.Output.Contains("[action sheet] RR-21401: [Pickup | Edit Cylinder | Cancel]"));
            await Until(() => Expand(cfm, "VALLEY COLD STORAGE - VALLEY COLD STORE 1"));
            await TapRow(cfm, "CylinderNumber", "RR-21402");
            await Until(() => app.Output.Contains("[action sheet] RR-21402: [Pickup | Edit Cylinder | Cancel]"));

            var (page, model) = await AddSnapshot(app, await OpenRfp(app));
            // Among the RR-214 numbers, the snapshot page offers only RR-21400.
            Assert.Equal(new[] { "RR-21400" }, Ui(() => model.CylinderGroupList.Select(c => c.CylinderNumber).Where(n => n.StartsWith("RR-214")).ToArray()));
            // Typing RR-21402 directly is rejected with a warning and clears the cylinder number,
            // so the save below fails for lack of one.
            Ui(() => TypeCylinder(page.FindByName<AutoCompleteEntry>("cylinderEntry"), "RR-21402"));
            await Until(() => app.Output.Contains("[alert] Warning: This cylinder is not in stock."));
            Assert.Equal("", Ui(() => model.CylinderNumber));
            TapIcon(page, "AutoID_SnapshotSave");
            await Until(() => app.Output.Contains("[alert] Warning: Cylinder number is required."));
            // Nothing was written locally as a snapshot.
            Assert.Empty(ServiceLocator.Current.GetInstance<IGTO>().Database.GetList<VesselSnapshot>(s => s.ModifiedLocally));
        }

        [Fact]
        public async Task Consolidation_WarnsOfOverfillAndContamination_AndMovesNoMoreThanTheSourceHolds()
        {
            using var app = await LoggedOn("rapid", "Rapid#1");
            var page = await OpenConsolidation(app);
            var model = (ConsolidationViewModel)page.BindingContext;
            // The source is picked through the fleet manager: RR-20001, 18.4 kg of R404A.
            TapIcon(page, model.OpenCFM_Source);
            await TapRow(await Loaded(app.WaitFor<CFMView2>()), "CylinderNumber", "RR-20001");
            await app.WaitFor<ConsolidationView>();
            Ui(() => PickCylinder(page, "RR-214", "RR-21405", "targetEntry"));
            await Until(() => model.Source?.CylinderNumber == "RR-20001" && model.Target != null);

            Ui(() => Mass(page, "3"));
            // The target RR-21405 holds R32, so contamination shows at any mass. Its 15 of 20 kg
            // leave 5 kg of room, so 3 fits and 10 overfills.
            Assert.Equal("False True", Ui(() => $"{model.OverfillVisible} {model.ContaminationVisible}"));
            Ui(() => Mass(page, "10"));
            Assert.Equal("True True", Ui(() => $"{model.OverfillVisible} {model.ContaminationVisible}"));
            // Both red warning labels are visible.
            Assert.Equal(new[] { true, true }, Ui(() => All(page).OfType<Label>().Where(l => l.TextColor == Color.Red).Select(l => l.IsVisible).ToArray()));

            Ui(() => Mass(page, "25"));
            // 25 exceeds the 18.4 kg the source holds, so both the text and the slider are capped
            // to 18.4.
            Assert.Equal("18.4 18.4", Ui(() => $"{model.ConsolidateMassText} {page.FindByName<Slider>("slider").Value}"));
        }

        // ---- a person's steps ----

        const string Stock1400 = "77777777-0102-4000-8000-000000001400";

        /// <summary>
        /// Returns null when the property is absent; GetString throws for a JSON value that is
        /// neither string nor null.
        /// </summary>
        static string Text(System.Text.Json.JsonElement row, string name) => row.TryGetProperty(name, out var v) ? v.GetString() : null;

        /// <summary>Types the start of the number into the cylinder entry (of that x:Name) and picks the cylinder from the suggestions.</summary>
        static void PickCylinder(Page page, string start, string number, string entry = "cylinderEntry")
        {
            var cylinder = page.FindByName<AutoCompleteEntry>(entry);
            // The typed start fills the suggestion list; First throws if no suggestion has that
            // number.
            Descendants(cylinder).OfType<Entry>().First().Text = start;
            var suggestions = Descendants(cylinder).OfType<ListView>().First();
            suggestions.SelectedItem = suggestions.ItemsSource.Cast<object>().First(c => Prop(c, "CylinderNumber") == number);
        }

        /// <summary>Types the mass to move and leaves the entry.</summary>
        static void Mass(Page page, string mass)
        {
            var entry = page.FindByName<Entry>("massEntry");
            // Focus, then text, then unfocus, so whatever the page does on leaving the entry runs
            // with the new mass.
            entry.Focus();
            entry.Text = mass;
            entry.Unfocus();
        }

        static async Task<ConsolidationView> OpenConsolidation(AppDriver app)
        {
            // The consolidation tile shows only after loading, so the test waits for it before
            // tapping.
            await Until(() => ((LandingView)app.CurrentPage).FindByName<Button>("consolidation").IsVisible);
            app.Tap("consolidation");
            var page = await app.WaitFor<ConsolidationView>();
            // Cylinders must be loaded before any can be picked.
            await Until(() => ((ConsolidationViewModel)page.BindingContext).CylinderGroupList?.Count > 0);
            return page;
        }

        /// <summary>Opens the list's group of that heading (a tap on its header when it is closed); true once it is open.</summary>
        static bool Expand(Page page, string group)
        {
            // Looks only at the page's first ListView. Returns true only when the header's
            // IsExpanded reads "True", so it is meant to be retried inside Until.
            var header = Descendants(page).OfType<ListView>().First().TemplatedItems.FirstOrDefault(c => Prop(c.BindingContext, "Key") == group);
            // Taps only a closed group, so repeated calls never close an open one.
            if (Prop(header?.BindingContext, "IsExpanded") == "False") Tap(((ViewCell)header).View);
            return Prop(header?.BindingContext, "IsExpanded") == "True";
        }

        /// <summary>Back to the landing page and its RFP tile.</summary>
        static async Task<SnapshotListView> OpenRfp(AppDriver app)
        {
            // The pop is not awaited; the wait for LandingView covers it.
            Ui(() => app.Navigation.PopToRootAsync());
            await app.WaitFor<LandingView>();
            app.Tap("rfpStock");
            return await Loaded(app.WaitFor<SnapshotListView>());
        }

        /// <summary>The RFP list's add icon: the snapshot page, once it has its cylinders and products.</summary>
        static async Task<(SnapshotView, SnapshotViewModel)> AddSnapshot(AppDriver app, SnapshotListView rfp)
        {
            TapCommand(rfp, ((SnapshotListViewModel)rfp.BindingContext).AddItem);
            var page = await app.WaitFor<SnapshotView>();
            var model = (SnapshotViewModel)page.BindingContext;
            // Both cylinder and product lists must be loaded before the page is used.
            await Until(() => model.CylinderGroupList != null && model.ProductList != null);
            return (page, model);
        }

        /// <summary>Back to the landing page and its sync button; waits until the sync has ended.</summary>
        static async Task Sync(AppDriver app)
        {
            Ui(() => app.Navigation.PopToRootAsync());
            await app.WaitFor<LandingView>();
            // Waits for a first sync result before tapping, then waits until the last result is a
            // success.
            var status = ServiceLocator.Current.GetInstance<IGTO>().Sync.Status;
            await Until(() => status.LastSyncStatus.HasValue);
            app.Tap("sync");
            await Until(() => status.LastSyncStatus == true);
        }
    }
}
