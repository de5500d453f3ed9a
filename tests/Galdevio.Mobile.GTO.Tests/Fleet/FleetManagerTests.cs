/*
 * Drives the cylinder fleet manager page (CFMView2) end to end: opening it from the landing tile,
 * reading its grouped list, and running collect, return, sell, transfer, pickup, weight edit and
 * empty actions, then syncing and checking the rows the back end stores. Helpers at the bottom
 * find controls by walking a page's elements, skip invisible ones, and tap, type, pick or tick as
 * a person would, with Ui running UI work and Until polling for asynchronous effects. Answers to
 * action sheets and dialogs are queued with app.Answer before the tap that raises them, and
 * app.Output records what was shown, which the rule tests search. Server tables hold every value
 * as a string, so assertions compare strings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CommonServiceLocator;
using Galdevio.Mobile.GTO.Data.Models;
using Galdevio.Mobile.GTO.Droid;
using Galdevio.Mobile.GTO.Interfaces;
using Galdevio.Mobile.GTO.Models.Stock;
using Galdevio.Mobile.GTO.Tests.App;
using Galdevio.Mobile.GTO.UserControls;
using Galdevio.Mobile.GTO.ViewModels;
using Galdevio.Mobile.GTO.Views.Logon;
using Galdevio.Mobile.GTO.Views.PopUps;
using Galdevio.Mobile.GTO.Views.Stock;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xunit;
using static Galdevio.Mobile.GTO.Tests.App.AppDriver;

namespace Galdevio.Mobile.GTO.Tests.Fleet
{
    /// <summary>
    /// The cylinder fleet manager, from the landing page's tile: the engineer (101) holds RC-10001, RC-13003
    /// (8.5 kg R404A, Refrigeration Wholesale) and two disposables DC-13001; RC-13002 is held by a colleague (113, Robin
    /// Hughes) and RC-13001 stands on Harbour Foods' Bristol Depot.
    /// </summary>
    [Collection("App")]
    public class FleetManagerTests
    {
        [Fact]
        public async Task StockView_GroupsCylindersByHolder_SearchesAndScans()
        {
            using var app = await LoggedOn();
            var cfm = await OpenFleetManager(app);
            // The engineer's own first and open, then other engineers', then the sites' (other engineers' seeded cylinders may be among them).
            var holders = new[] { "SAM TAYLOR", "ROBIN HUGHES", "HARBOUR FOODS LTD - BRISTOL DEPOT" };
            // Intersect keeps the order of the page's groups, so this checks both that the three
            // holders are listed and that they come in that order, while ignoring any other groups
            // between them.
            Assert.Equal(holders, Ui(() => Groups(cfm).Intersect(holders)));
            Assert.Equal(holders[0], Ui(() => Groups(cfm)[0]));
            // Cylinders reads only rows of open groups, so the engineer's own cylinders are listed
            // and the colleague's RC-13002 is not until a search shows it.
            Assert.Subset(Ui(() => Cylinders(cfm)).ToHashSet(), new HashSet<string> { "DC-13001", "RC-10001", "RC-13003" });
            Assert.DoesNotContain("RC-13002", Ui(() => Cylinders(cfm)));

            // The label with this glyph is tapped before the search bar is looked up, and On
            // returns only visible elements.
            Ui(() => Tap(All(cfm).OfType<Label>().First(l => l.Text == "\uf002")));
            Ui(() => On<SearchBar>(cfm).Text = "13002");
            // Part of the number is enough: only RC-13002 remains, under its holder's group alone.
            await Until(() => Cylinders(cfm).SequenceEqual(new[] { "RC-13002" }));
            Assert.Equal(new[] { "ROBIN HUGHES" }, Ui(() => Groups(cfm)));

            // The queued number is what the scanner returns when the icon with this glyph is
            // tapped; it becomes the search text and filters the list to that cylinder.
            Scanner.QueuedScans.Enqueue("RC-13001");
            Ui(() => Tap(On<XIcon>(cfm, i => i.FontAwesomeIcon == "\uf02a")));
            await Until(() => Cylinders(cfm).SequenceEqual(new[] { "RC-13001" }));
            Assert.Equal("RC-13001", Ui(() => On<SearchBar>(cfm).Text));
        }

        [Fact]
        public async Task CollectThreeFromASupplier_ReturnToTheWholesalerAndToStock_CollectFromStock()
        {
            using var app = await LoggedOn();
            var cfm = await OpenFleetManager(app);
            foreach (var number in new[] { "RC-13101", "RC-13102", "RC-13103" })
            {
                // Each pass opens the collect form from the add icon, fills every field by
                // placeholder and saves, landing back on the fleet page before the next number.
                Ui(() => TapIcon(cfm, "AutoID_AddItemBtn"));
                var collect = await app.WaitFor<MultiReturnView>();
                // Fields are picked only once the drop-down's suggestions have loaded.
                await Until(() => On<SearchableDropDown>(collect).SuggestionItemSource != null);
                Ui(() =>
                {
                    Pick(collect, "Supplier", "Coolant Supplies Ltd");
                    Type(collect, "Cylinder", number);
                    Pick(collect, "Wholesaler", "HVAC Parts Depot");
                    Type(collect, "Capacity", "12.5");
                    Pick(collect, "Product", "R404A");
                    Type(collect, "Amount (kg)", "10");
                    Type(collect, "Purity (%)", "99");
                    TapIcon(collect, "AutoID_SaveBtn");
                });
                await app.WaitFor<CFMView2>();
            }
            // The list refreshes after the last save, so the wait is for the third number before
            // the subset check.
            await Until(() => Cylinders(cfm).Contains("RC-13103"));
            Assert.Subset(Ui(() => Cylinders(cfm)).ToHashSet(), new HashSet<string> { "RC-10001", "RC-13101", "RC-13102", "RC-13103" });

            // One back to the wholesaler and two to the company's stock (bulk returns), then one of those collected from stock.
            foreach (var (icon, segment, numbers, reference) in new[] { ("AutoID_RemoveItemBtn", 0, new[] { "RC-13102" }, "Back to the depot"),
                ("AutoID_RemoveItemBtn", 1, new[] { "RC-13101", "RC-13103" }, "Yard"), ("AutoID_AddItemBtn", 1, new[] { "RC-13103" }, "Yard") })
            {
                // Each tuple gives the title icon, the segment of the bulk page, the cylinders to
                // tick and the reference typed into the popup; segment 0 on the remove icon
                // returns to the wholesaler, segment 1 works with stock.
                Ui(() => TapIcon(cfm, icon));
                var bulk = await app.WaitFor<MultiReturnView>();
                // The segment is set only once the view model's supplier list has loaded.
                await Until(() => ((MultiReturnViewModel)bulk.BindingContext).SupplierList != null);
                Ui(() => On<SegmentedControl.FormsPlugin.Abstractions.SegmentedControl>(bulk).SelectedSegment = segment);
                // Ticking waits until the first cylinder of the tuple is listed under the chosen
                // segment.
                await Until(() => Cylinders(bulk).Contains(numbers[0]));
                Ui(() => { foreach (var number in numbers) Tick(bulk, number); TapIcon(bulk, "AutoID_SaveBtn"); });
                await Reference(reference);
                await app.WaitFor<CFMView2>();
            }
            // Stock ends up as the last group, RC-13103 is listed again after its collect from
            // stock, and RC-13102 has gone back to the wholesaler.
            await Until(() => Groups(cfm).Last() == "Stock" && Cylinders(cfm).Contains("RC-13103") && !Cylinders(cfm).Contains("RC-13102"));

            await Sync(app);
            // StartsWith("RC-131") picks out the three cylinders collected above; all three must
            // carry supplier key 2, wholesaler key 2, capacity 12.5 and vessel type key 1.
            var sent = app.Server.Store.Table("VesselStock").Where(r => r["CylinderNumber"].StartsWith("RC-131")).ToList();
            Assert.Equal(3, sent.Count(r => r["SupplierKey"] == "2" && r["WholesalerKey"] == "2" && r["Capacity"] == "12.5" && r["VesselTypeKey"] == "1"));
            // Moves are matched to those stock rows by VesselStock_Guid and reduced to (type key,
            // wholesaler key, reference) tuples, sorted so the comparison ignores order.
            var moves = app.Server.Store.Table("VesselStockLocation").Where(r => sent.Any(s => s["LocalGuid"] == r["VesselStock_Guid"]))
                .Select(r => (r["VesselStockLocationTypeKey"], r["WholesalerKey"], r["Reference"])).OrderBy(x => x).ToArray();
            // Seven moves: three collects with wholesaler 2 and no reference, one wholesaler
            // return with its reference, the two stock returns under key 6 and the collect from
            // stock under key 4.
            Assert.Equal(new[] { ("1", "2", ""), ("1", "2", ""), ("1", "2", ""), ("2", "2", "Back to the depot"), ("4", "0", "Yard"), ("6", "0", "Yard"), ("6", "0", "Yard") }, moves);
            // Each of the three collects also recorded a usage row of 10 kg of product 1 at purity
            // 99 with InOutKey 1.
            Assert.Equal(3, app.Server.Store.Table("VesselUsage").Count(r => r["CylinderNumber"].StartsWith("RC-131") && r["Amount"] == "10" && r["InOutKey"] == "1" && r["ProductKey"] == "1" && r["Purity"] == "99"));
        }

        [Fact]
        public async Task SellADisposable_TransferACylinderToASite_ReturnOneToStock()
        {
            using var app = await LoggedOn();
            var cfm = await OpenFleetManager(app);
            // "Sell" is queued as the action sheet's answer before the row tap; the customer and
            // the location are then picked from their lists.
            TapCylinder(app, cfm, "DC-13001", "Sell");
            await TapRow(await app.WaitFor<Views.Customer.CustomerListView>(), "CustomerName", "Harbour Foods Ltd");
            await TapRow(await app.WaitFor<Views.Customer.LocationListView>(), "LocationName", "Bristol Depot");
            var sell = await app.WaitFor<SellStockView>();
            // The sell page opens with quantity 2, the number of DC-13001 disposables the engineer
            // holds.
            Assert.Equal("2", Ui(() => ((SellStockViewModel)sell.BindingContext).QuantityString));
            Ui(() => TapIcon(sell, "\uf0c7"));
            await Reference("INV-5521");
            await app.WaitFor<CFMView2>();
            // After one unit is sold the row's quantity drops from 2 to 1.
            await Until(() => Rows(cfm).Single(c => c.CylinderNumber == "DC-13001").Quantity == 1);

            TapCylinder(app, cfm, "RC-10001", "Site Transfer");
            await TapRow(await app.WaitFor<Views.Customer.CustomerListView>(), "CustomerName", "Harbour Foods Ltd");
            // An OK is queued for the next dialog before the location is picked.
            app.Answer("OK");
            await TapRow(await app.WaitFor<Views.Customer.LocationListView>(), "LocationName", "Bristol Depot");
            await app.WaitFor<CFMView2>();
            TapCylinder(app, cfm, "RC-13003", "Return - Stock");
            await Reference("To the yard");
            await Until(() => Groups(cfm).Last() == "Stock" && !Cylinders(cfm).Contains("RC-13003"));

            await Sync(app);
            // Rows whose LocalGuid starts with "aaaaaaaa-" come from the seed and are left out;
            // the four stock guids share one prefix and differ only in their last twelve digits.
            var moves = app.Server.Store.Table("VesselStockLocation").Where(r => !r["LocalGuid"].StartsWith("aaaaaaaa-") // not the seed's
                    && new[] { "000000000001", "000000001302", "000000001303", "000000001304" }.Any(g => r["VesselStock_Guid"] == "77777777-0101-4000-8000-" + g))
                .Select(r => (r["VesselStockLocationTypeKey"], r["VesselStock_Guid"][^4..], r["Location_Guid"][^4..], r["Reference"])).OrderBy(x => x).ToArray();
            // Three new moves: the sale under key 10 with the invoice reference, the transfer of
            // stock 0001 to location 0001 under key 3, and the return to stock under key 6. The
            // keys sort as strings, so "10" comes before "3".
            Assert.Equal(new[] { ("10", "1302", "0001", "INV-5521"), ("3", "0001", "0001", ""), ("6", "1304", "0000", "To the yard") }, moves);
        }

        [Fact]
        public async Task PickUpACylinderFromASite_SendsTheThirdPartysPickupPayload()
        {
            using var app = await LoggedOn("external", "External#1");
            var cfm = await OpenFleetManager(app);
            // This account sees a group for a site holding its cylinders, from which RC-13004 can
            // be picked up.
            Assert.Contains("QUAYSIDE BAKERY - QUAYSIDE BAKEHOUSE", Ui(() => Groups(cfm)));
            TapCylinder(app, cfm, "RC-13004", "Pickup");
            await Reference("Empty for refill");
            // After the pickup the cylinder sits in the engineer's own group, which is listed
            // first.
            await Until(() => Groups(cfm)[0] == "JO PATEL" && Cylinders(cfm).Contains("RC-13004"));
            var mine = new Guid("77777777-0103-4000-8000-000000001305");
            // The pickup is the move of type 4 on that stock guid; the local payload is found
            // through the move's LocalGuid and must name the cylinder.
            var pickup = Db.Get<VesselStockLocation>(x => x.VesselStock_Guid == mine && x.VesselStockLocationTypeKey == 4).LocalGuid;
            Assert.Contains("RC-13004", Db.Get<PayloadData>(x => x.VesselStockLocation_Guid == pickup).Payload);

            await Sync(app);
            var picked = app.Server.Store.Table("VesselStockLocation").Single(r => r["LocalGuid"] == pickup.ToString());
            // The server stores the move under engineer key 103 with the engineer's full name and
            // the typed reference.
            Assert.Equal(("103", "Jo Patel", "Empty for refill"), (picked["EngineerKey"], picked["FullName"], picked["Reference"]));
            // Exactly one server payload row belongs to that move, and the stub's deliveries
            // mention the cylinder.
            Assert.Single(app.Server.Store.Table("PayloadData"), r => r["VesselStockLocation_Guid"] == picked["LocalGuid"]);
            Assert.Contains("RC-13004", app.Server.Store.Data.ThirdParty["Deliveries"].ToJsonString());
        }

        [Fact]
        public async Task EditTheWeight_WithGrossAndTare()
        {
            using var app = await LoggedOn();
            var cfm = await OpenFleetManager(app);
            TapCylinder(app, cfm, "RC-13003", "Edit Weight");
            var edit = await app.WaitFor<EditStockWeightView>();
            // The form is filled only once the view model has loaded VesselUsage.
            await Until(() => ((EditStockWeightViewModel)edit.BindingContext).VesselUsage != null);
            Ui(() =>
            {
                Pick(edit, "Product", "R404A");
                // Tapping the icon with this glyph opens the gross and tare popup, which the next
                // wait looks for.
                Tap(On<XIcon>(edit, i => i.FontAwesomeIcon == "\uf24e"));
            });
            await Until(() => PopupNavigation.Instance.PopupStack.LastOrDefault() is GrossTareView);
            Ui(() =>
            {
                var weigh = PopupNavigation.Instance.PopupStack.Last();
                var entries = Descendants(weigh).OfType<Entry>().ToList();
                // Gross 20 in the first entry and tare 17.5 in the second give 2.5 kg; RC-13003
                // held 8.5 kg, so its row then reads 6 of 12.5.
                entries[0].Text = "20";
                entries[1].Text = "17.5";
                Descendants(weigh).OfType<Button>().Single(b => b.Text == "OK").SendClicked();
            });
            // Confirming the weights sets the in/out choice to server id 2, the value the server
            // row later carries as InOutKey.
            await Until(() => ((EditStockWeightViewModel)edit.BindingContext).SelectedInOut?.ServerID == 2);
            Ui(() =>
            {
                Type(edit, "Reference", "Decanted");
                TapIcon(edit, "AutoID_SaveBtn");
            });
            await app.WaitFor<CFMView2>();
            await Until(() => Rows(cfm).Single(c => c.CylinderNumber == "RC-13003").DetailByProduct == "R404A (6/12.5)");

            await Sync(app);
            var used = app.Server.Store.Table("VesselUsage").Single(r => r["CylinderNumber"] == "RC-13003" && r["InOutKey"] == "2");
            // The usage stores Amount 2.5, that is 20 − 17.5, product key 1, and the reference in
            // WasteConsignmentNotes.
            Assert.Equal(("2.5", "1", "Decanted"), (used["Amount"], used["ProductKey"], used["WasteConsignmentNotes"]));
        }

        [Fact]
        public async Task SetACylinderEmpty_AfterThePreview()
        {
            using var app = await LoggedOn();
            var cfm = await OpenFleetManager(app);
            TapCylinder(app, cfm, "RC-13003", "Edit Cylinder");
            var adjust = await app.WaitFor<AdjustStockItem>();
            await Until(() => ((AdjustStockViewModel)adjust.BindingContext).OriginalCylinder != null);
            Ui(() =>
            {
                // The Empty switch is found through its parent layout, which also holds a label
                // reading "Empty".
                On<Switch>(adjust, s => ((Layout<View>)s.Parent).Children.OfType<Label>().Any(l => l.Text == "Empty")).IsToggled = true;
                Type(adjust, "Reference", "Vented");
                TapIcon(adjust, "\uf0c7");
            });
            // Saving shows a preview popup first; the change is applied after its OK is clicked.
            await Until(() => PopupNavigation.Instance.PopupStack.LastOrDefault() is CylinderAdjustPreview);
            var preview = (CylinderAdjustPreview)Ui(() => PopupNavigation.Instance.PopupStack.Last());
            // The preview shows the cylinder before and after: 8.5 of 12.5 kg, then 0 of 12.5.
            Assert.Equal(("R404A (8.5/12.5)", "R404A (0/12.5)"), Ui(() => (preview.Original.DetailByProduct, preview.Adjusted.DetailByProduct)));
            Ui(() => Descendants(preview).OfType<Button>().Single(b => b.Text == "OK").SendClicked());
            await app.WaitFor<CFMView2>();
            await Until(() => Rows(cfm).Single(c => c.CylinderNumber == "RC-13003").DetailByProduct == "R404A (0/12.5)");

            await Sync(app);
            var reversal = app.Server.Store.Table("VesselUsage").Single(r => r["CylinderNumber"] == "RC-13003" && r["VesselUsageTypeKey"] == "5");
            // Emptying is stored as a usage of type 5 that removes the whole 8.5 kg with InOutKey
            // 2, product key 1 and the reference as its note.
            Assert.Equal(("8.5", "2", "1", "Vented"), (reversal["Amount"], reversal["InOutKey"], reversal["ProductKey"], reversal["WasteConsignmentNotes"]));
        }

        // ---------------------------------------------------------------- rules

        [Fact]
        public async Task AnotherEngineersCylinder_CannotBeMovedOrEdited()
        {
            using var app = await LoggedOn();
            var cfm = await OpenFleetManager(app);
            // The colleague's group starts closed; tapping the first Frame inside its header cell
            // opens it so its cylinder can be tapped.
            Ui(() => Tap(Descendants(Cell(cfm, g => (g as Helpers.Grouping<string, CylinderGroup>)?.Key == "ROBIN HUGHES")).OfType<Frame>().First()));
            await Until(() => Cylinders(cfm).Contains("RC-13002"));
            foreach (var action in new[] { "Sell", "Site Transfer", "Return - Stock", "Return - Wholesaler", "Edit Cylinder" })
            {
                TapCylinder(app, cfm, "RC-13002", action);
                // The log must show each action chosen in the sheet followed directly by the
                // refusal alert.
                await Until(() => app.Output.Contains($"] -> {action}\n[alert] Site Transfer: This cylinder is held by another engineer and cannot be moved."));
            }
            // The action sheet still offers all five actions; only their outcome is blocked.
            Assert.Contains("[action sheet] RC-13002: [Return - Stock | Return - Wholesaler | Sell | Site Transfer | Edit Cylinder | Cancel]", app.Output);
            Assert.Same(cfm, app.CurrentPage);
            var colleagues = new Guid("77777777-0101-4000-8000-000000001301");
            // The page stays on top, and the colleague's cylinder keeps its single location row,
            // so none of the five attempts recorded a move.
            Assert.Single(Db.GetList<VesselStockLocation>(x => x.VesselStock_Guid == colleagues));
        }

        [Fact]
        public async Task ACylinderOfADistributorLinkedWholesaler_CannotBeReturnedToTheWholesaler()
        {
            using var app = new AppDriver();
            // A linked distributor for engineer 101 with wholesaler key 3 is added to the server
            // store before Start, so it is there when the app first loads its data.
            app.Server.Store.Table("LinkedDistributor").Add(new Dictionary<string, string>
                { ["ServerID"] = "1300", ["Deleted"] = "0", ["_EngineerKeys"] = "101", ["LinkedDistributorName"] = "Coldline Distribution", ["LinkedWholesalerKey"] = "3" });
            app.Start();
            await app.SkipIntroduction();
            await app.LogOn(answers: "OK");
            await app.WaitFor<LandingView>();
            var cfm = await OpenFleetManager(app);
            TapCylinder(app, cfm, "RC-13003", "Return - Wholesaler");
            // The single return is refused with an error naming the distributor.
            await Until(() => app.Output.Contains("[alert] Error: Stock from Coldline Distribution cannot be returned."));

            Ui(() => TapIcon(cfm, "AutoID_RemoveItemBtn"));
            var giveBack = await app.WaitFor<MultiReturnView>();
            await Until(() => Cylinders(giveBack).Contains("RC-13003"));
            Ui(() =>
            {
                Tick(giveBack, "RC-13003");
                TapIcon(giveBack, "AutoID_SaveBtn");
            });
            // Splitting on the message gives three parts once it has appeared twice: once for the
            // single return, once for the bulk return.
            await Until(() => app.Output.Split("Stock from Coldline Distribution cannot be returned.").Length == 3);
            Assert.Same(giveBack, app.CurrentPage);
            var refused = new Guid("77777777-0101-4000-8000-000000001304");
            // The bulk page stays open and the cylinder keeps its single location row.
            Assert.Single(Db.GetList<VesselStockLocation>(x => x.VesselStock_Guid == refused));
        }

        [Fact]
        public async Task PermissionFlags_HideTheActionsTheyDoNotAllow()
        {
            using var app = await LoggedOn("colleague", "Colleague#1");
            var cfm = await OpenFleetManager(app);
            // This account may not move stock: choosing Sell raises a permission alert.
            TapCylinder(app, cfm, "RC-13005", "Sell");
            await Until(() => app.Output.Contains("[alert] You do not have permission to move stock."));
            // Its action sheet offers no return actions.
            Assert.Contains("[action sheet] RC-13005: [Sell | Site Transfer | Edit Cylinder | Cancel] -> Sell", app.Output);

            // The OK is queued for the warning that the add icon raises next.
            app.Answer("OK");
            Ui(() => TapIcon(cfm, "AutoID_AddItemBtn"));
            await Until(() => app.Output.Contains("[alert] Warning: You do not have permission to do this."));
            Assert.Same(cfm, app.CurrentPage);
            // Only one VesselStockLocation exists locally, so neither attempt recorded a move.
            Assert.Single(Db.GetList<VesselStockLocation>());
        }

        // ---------------------------------------------------------------- a person's moves

        static IRepo Db => ServiceLocator.Current.GetInstance<IGTO>().Database;

        /// <summary>The first element of that type on the page that a person can see (and that matches).</summary>
        static T On<T>(Page page, Func<T, bool> which = null) where T : Element
            => All(page).OfType<T>().First(x => (which == null || which(x)) && Visible(x));

        /// <summary>
        /// Walks up the parent chain: an element counts as visible only if it and every ancestor up
        /// to the page are visible; a null element or a Page ends the walk as visible, and elements
        /// that are not VisualElements pass. An Entry inside a hidden layout returns false.
        /// </summary>
        static bool Visible(Element element)
            => element == null || element is Page || ((element as VisualElement)?.IsVisible != false && Visible(element.Parent));

        /// <summary>Taps the title-bar icon or the view of that automation id, or the icon of that glyph.</summary>
        static void TapIcon(Page page, string idOrGlyph)
            => Tap(All(page).OfType<View>().First(v => v.AutomationId == idOrGlyph || (v as Label)?.Text == idOrGlyph));

        /// <summary>Taps the row of that cylinder (answering the action sheet it opens).</summary>
        static void TapCylinder(AppDriver app, Page page, string number, params string[] answers)
        {
            // Answers are queued before the tap so the action sheet the row opens takes them; the
            // row is found among the rows shown, so its group must be open.
            app.Answer(answers);
            Ui(() => List(page).NotifyRowTapped(Rows(page).First(c => c.CylinderNumber == number)));
        }

        static async Task TapRow(Page page, string property, string value)
        {
            // Reads the named property of a row's binding context by reflection and compares it as
            // a string; a null row or one without the property never matches.
            bool Match(object row) => row?.GetType().GetProperty(property)?.GetValue(row)?.ToString() == value;
            // The wait is on the cells the list has built, not on its source, so the tap only
            // happens once a matching cell exists.
            await Until(() => List(page).TemplatedItems.Any(c => Match(c.BindingContext)));
            Ui(() => List(page).NotifyRowTapped(Cell(page, Match).BindingContext));
        }

        /// <summary>
        /// Searches the list's templated cells by binding context, which lets callers reach a group
        /// header cell through its Grouping as well as a cylinder row.
        /// </summary>
        static Cell Cell(Page page, Func<object, bool> which) => List(page).TemplatedItems.First(c => which(c.BindingContext));

        /// <summary>Ticks the switch on that cylinder's row.</summary>
        static void Tick(Page page, string number)
            => Descendants(Cell(page, c => (c as CylinderGroup)?.CylinderNumber == number)).OfType<Switch>().First().IsToggled = true;

        /// <summary>Opens the drop-down that shows that placeholder and picks the item shown with that text.</summary>
        static void Pick(Page page, string placeholder, string text)
        {
            // The first label inside the drop-down is tapped to open it, then its inner list's
            // item is chosen by reading the property named by ItemDisplayBinding, so text must
            // equal the shown value exactly.
            var dropDown = On<SearchableDropDown>(page, d => d.PlaceHolder == placeholder);
            Tap(Descendants(dropDown).OfType<Label>().First());
            var list = Descendants(dropDown).OfType<ListView>().First();
            list.SelectedItem = list.ItemsSource.Cast<object>().First(i => i.GetType().GetProperty(dropDown.ItemDisplayBinding).GetValue(i)?.ToString() == text);
        }

        /// <summary>Types into the entry of that placeholder and leaves it.</summary>
        static void Type(Page page, string placeholder, string text)
        {
            var entry = On<Entry>(page, e => e.Placeholder == placeholder);
            // The text is set between Focus and Unfocus, so anything tied to the field losing
            // focus runs after the new value is in place.
            entry.Focus();
            entry.Text = text;
            entry.Unfocus();
        }

        /// <summary>Types the reference into the popup that asks for it and taps OK.</summary>
        /// <summary>Back to the landing page and a tap on Sync; done when nothing is left to send.</summary>
        static async Task Sync(AppDriver app)
        {
            // Pops to the root, waits for the sync button to be enabled, taps it and returns once
            // no locally modified items remain.
            await Ui(() => app.Navigation.PopToRootAsync());
            var landing = await app.WaitFor<LandingView>();
            await Until(() => landing.FindByName<Button>("sync").IsEnabled);
            app.Tap("sync");
            await Until(() => ServiceLocator.Current.GetInstance<IGTO>().Sync.FetchLocallyModifiedItemCount() == 0);
        }

        static async Task<CFMView2> OpenFleetManager(AppDriver app)
        {
            // The current page is cast to LandingView, so this must run while the landing page is
            // on top; the wait after opening ends once the view model is idle and at least one
            // group is listed.
            var landing = (LandingView)app.CurrentPage;
            await Until(() => landing.FindByName<Button>("fleetManager").IsVisible);
            app.Tap("fleetManager");
            var cfm = await app.WaitFor<CFMView2>();
            await Until(() => ((BaseViewModel)cfm.BindingContext).IsBusy == false && Groups(cfm).Any());
            return cfm;
        }

        /// <summary>
        /// Picks the page's main list: a CollapsibleListView, or any ListView not nested one or two
        /// levels inside a SearchableDropDown, since each drop-down carries a ListView of its own.
        /// </summary>
        static ListView List(Page page) => All(page).OfType<ListView>().First(l => l is CollapsibleListView || l.Parent is not SearchableDropDown && l.Parent?.Parent is not SearchableDropDown);

        /// <summary>
        /// Each source item is a group whose Key property is read by reflection and cast to string.
        /// </summary>
        static string[] Groups(Page page) => List(page).ItemsSource.Cast<object>().Select(g => (string)g.GetType().GetProperty("Key").GetValue(g)).ToArray();

        /// <summary>The cylinder numbers of the rows shown (open groups only).</summary>
        static string[] Cylinders(Page page) => Rows(page).Select(c => c.CylinderNumber).ToArray();

        /// <summary>
        /// Only cells bound to CylinderGroup count, so group header cells drop out and closed
        /// groups add nothing.
        /// </summary>
        static CylinderGroup[] Rows(Page page) => List(page).TemplatedItems.Select(c => c.BindingContext).OfType<CylinderGroup>().ToArray();
    }
}
