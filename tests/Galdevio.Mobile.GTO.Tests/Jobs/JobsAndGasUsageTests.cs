/*
 * Drives the app's job pages end to end: creating, finding and editing a job, adding equipment,
 * flagging a leak, recording gas taken from a cylinder, and completing and signing it. It also
 * checks the rules that refuse edits to a completed job, deleting a job with equipment, overfills
 * and mixed gases. Tests queue answers to the app's prompts before the tap that raises them, then
 * wait on list rows, view-model properties, alerts in the app's output or rows of the server's
 * store.json. The internal static helpers are also imported by the job stock tests: NewJob,
 * OpenJobs, OpenJob and Tab carry a test from the landing page to a tab of an opened job, and
 * Rows, Prop and TapRow find and tap list items by property name through reflection.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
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
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xunit;
using static Galdevio.Mobile.GTO.Tests.App.AppDriver;

namespace Galdevio.Mobile.GTO.Tests.Jobs
{
    /// <summary>The job list, create a job, its equipment and leak flag, gas usage, complete and sign.</summary>
    [Collection("App")]
    public class JobsAndGasUsageTests
    {
        [Fact]
        public async Task CreateAJob_ItIsListedAsActive_FoundAndEdited()
        {
            using var app = await AppDriver.LoggedOn();
            // NewJob returns only after the sync started by saving has reported a status.
            await NewJob(app, "WO-1001");
            var list = await app.WaitFor<JobListView>();
            await Until(() => InGroup(list, "Active").Contains("WO-1001"));
            // Typing "1001" narrows the list to the one new job under its Active group.
            Ui(() => list.FindByName<SearchBar>("searchBar").Text = "1001");
            await Until(() => Shown(list).SequenceEqual(new[] { "Active:WO-1001" }));
            // A tap on the group's header keeps the search.
            var rows = Ui(() => Descendants(list).OfType<ListView>().First());
            // The Active group's header cell is found by its Key and tapped to toggle it.
            Ui(() => Tap(((ViewCell)rows.TemplatedItems.First(c => Prop(c.BindingContext, "Key") == "Active")).View));
            // The header tap changes the first group's IsExpanded, yet the shown jobs still match
            // the search.
            await Until(() => Prop(rows.ItemsSource.Cast<object>().First(), "IsExpanded") == "True");
            Assert.Equal(new[] { "Active:WO-1001" }, Ui(() => Shown(list)));

            // Swipe invokes the job row's swipe item labelled Edit, which opens the create page in
            // edit mode.
            Swipe(list, "WO-1001", "Edit");
            var edit = await Loaded(app.WaitFor<CreatJobView>());
            // Single throws unless the page has exactly one XEditor, the job description.
            Ui(() => All(edit).OfType<XEditor>().Single().Text = "Fan motor noisy");
            TapIcon(edit, "AutoID_ButtonSaveJob");
            await app.WaitFor<JobListView>();
            // The edited text shows in the row's combined type and description.
            await Until(() => Rows(list).Any(r => Prop(r, "JobTypeAndDescription")?.Contains("Fan motor noisy") == true));
        }

        [Fact]
        public async Task JobEquipment_LeakFlag_AndGasOutOfACylinder()
        {
            using var app = await AppDriver.LoggedOn();
            await NewJob(app, "WO-1002");
            var tabs = await OpenJob(app, "WO-1002");
            var equipment = await AddEquipment(app, tabs, "Cold room 1");

            // The answer is queued so the menu raised by tapping the equipment row picks the leak
            // flag.
            app.Answer("Set Leak Detected");
            await TapRow(equipment, "EquipmentName", "Cold room 1");
            await Until(() => Rows(equipment).Any(r => Prop(r, "LeakDetectedVisible") == "True"));

            app.Answer("Add Cylinder");
            await TapRow(equipment, "EquipmentName", "Cold room 1");
            var usage = await app.WaitFor<GasUsageView>();
            var model = (GasUsageViewModel)usage.BindingContext;
            await Until(() => model.VesselUsage != null);
            // The first cylinder's number typed whole, no suggestion chosen.
            Ui(() => TypeCylinder(All(usage).OfType<AutoCompleteEntry>().First(), "RC-10001"));
            await Until(() => model.SelectedProduct?.ProductName == "R404A");
            Ui(() =>
            {
                Pick(All(usage).OfType<SearchableDropDown>().First(), "Out");
                All(usage).OfType<Entry>().First(e => e.AutomationId == "AutoID_EntryAmount").Text = "2.5";
            });
            // Add saves and keeps the page open for the next usage, which the reset amount below
            // marks.
            app.Answer("Add");
            TapIcon(usage, "AutoID_FrameSaveGasUsage");

            // The next one: the cylinder from the engineer's list, the amount weighed gross and tare.
            await Until(() => model.VesselUsage.VesselUsage.Amount == 0);
            TapIcon(usage, model.OpenCFM);
            // The cylinder comes from the list the OpenCFM icon opens instead of the entry.
            await TapRow(await app.WaitFor<Views.Stock.CFMView2>(), "CylinderNumber", "RC-10001");
            await app.WaitFor<GasUsageView>();
            await Until(() => model.SelectedProduct?.ProductName == "R404A");
            TapIcon(usage, model.OpenGrossTare);
            // The weighing popup is the newest one on the popup stack.
            var weigh = Ui(() => PopupNavigation.Instance.PopupStack.Last());
            Ui(() =>
            {
                var weights = Descendants(weigh).OfType<Entry>().ToList();
                // Gross 20 and tare 18.5 give the 1.5 kg the model shows, with direction Out.
                weights[0].Text = "20";
                weights[1].Text = "18.5";
                Descendants(weigh).OfType<Button>().Last().SendClicked();
            });
            await Until(() => model.SelectedDirection?.InOutName == "Out" && model.Amount_Culture == "1.5");
            // Close saves and returns to the job, unlike Add.
            app.Answer("Close");
            TapIcon(usage, "AutoID_FrameSaveGasUsage");
            await app.WaitFor<JobViewTabbed>();
            // The equipment row now counts both usages.
            await Until(() => Rows(equipment).Any(r => Prop(r, "VesselUsageCount") == "2"));

            app.Answer("View");
            await TapRow(equipment, "EquipmentName", "Cold room 1");
            var used = await Loaded(app.WaitFor<GasUsageListView>());
            // InOutKey 2 is shown as Out; both usages come from the same cylinder, 2.5 and then
            // 1.5 kg.
            Assert.Equal(new[] { "2.5 Out R404A RC-10001", "1.5 Out R404A RC-10001" }, Ui(() => ((GasUsageListViewModel)used.BindingContext).GasUsageList
                .Select(u => $"{u.Amount} {(u.InOutKey == 2 ? "Out" : "In")} {u.ProductName} {u.CylinderNumber}").ToArray()));
        }

        [Fact]
        public async Task CompleteAndSign_IsPending_ThenCompleteOnTheServerAfterASync()
        {
            using var app = await AppDriver.LoggedOn();
            await NewJob(app, "WO-1003");
            var tabs = await OpenJob(app, "WO-1003");
            await AddEquipment(app, tabs, "Cold room 1");
            var detail = await Tab<JobDetailView>(tabs);
            Ui(() =>
            {
                // The first switch marks the job complete, and three points give the signature pad
                // a drawing, which the server stores as a string over 100 characters.
                All(detail).OfType<SwitchCellView>().First().On = true;
                detail.FindByName<SignaturePad.Forms.SignaturePadView>("signaturePad").Points = new[] { new Point(0, 0), new Point(120, 40), new Point(200, 10) };
            });
            // With the job complete and signed, the action icon finishes the job and returns to
            // the list.
            TapIcon(tabs, "AutoID_FrameJobAction");
            var list = await app.WaitFor<JobListView>();
            // Until a sync the finished job sits in Pending.
            await Until(() => InGroup(list, "Pending").Contains("WO-1003"));

            // Syncing is started from the landing page, one page back from the job list.
            Ui(() => app.Navigation.PopAsync());
            await app.WaitFor<LandingView>();
            app.Tap("sync");
            // Waits until the server holds the job as completed and signed, with 30 passed to
            // Until as its limit.
            await Until(() => ServerRows(app, "ClientRefrigerantJob").Any(j => j.GetProperty("ClientWorkOrderNumber").GetString() == "WO-1003"
                && j.GetProperty("Completed").GetString() == "1" && j.GetProperty("Signature").GetString().Length > 100), 30);
            var job = ServerRows(app, "ClientRefrigerantJob").Single(j => j.GetProperty("ClientWorkOrderNumber").GetString() == "WO-1003").GetProperty("LocalGuid").GetString();
            // The equipment link is checked by the job's server guid, which the first wait made
            // sure exists.
            await Until(() => ServerRows(app, "JobEquipmentLink").Any(l => l.GetProperty("ClientRefrigerantJob_Guid").GetString() == job), 30);
            app.Tap("jobs");
            list = await app.WaitFor<JobListView>();
            // After the sync the job list shows the job under Completed.
            await Until(() => InGroup(list, "Completed").Contains("WO-1003"));
        }

        // ---- the rules ----

        [Fact]
        public async Task ACompletedJob_RefusesEdits()
        {
            using var app = await AppDriver.LoggedOn();
            var list = await OpenJobs(app);
            // The completed job is in the data the app starts with.
            await Until(() => InGroup(list, "Completed").Contains("WO-0900"));
            var tabs = await OpenJob(app, "WO-0900");
            var equipment = await Tab<JobEquipmentView>(tabs);
            // The action icon is tapped as well as the row, and each attempt is refused with the
            // same alert.
            TapIcon(tabs, "AutoID_FrameJobAction");
            app.Answer("Add Cylinder");
            await TapRow(equipment, "EquipmentName", "Cold room 1");
            // Split on the alert text giving 3 parts means the alert appeared exactly twice, once
            // per attempt.
            await Until(() => app.Output.Split("[alert] Job Complete: This job is complete and cannot be edited.").Length == 3);
            Assert.IsType<JobViewTabbed>(app.CurrentPage);
        }

        [Fact]
        public async Task AJobWithEquipment_CannotBeDeleted_OneWithoutIs()
        {
            using var app = await AppDriver.LoggedOn();
            var list = await OpenJobs(app);
            Swipe(list, "WO-0901", "Delete");
            // The job with equipment is refused with a warning and stays listed under Active.
            await Until(() => app.Output.Contains("[alert] Job Warning: Job is already in use."));
            Swipe(list, "WO-0902", "Delete");
            // The job without equipment disappears from Active.
            await Until(() => !InGroup(list, "Active").Contains("WO-0902"));
            Assert.Contains("WO-0901", Ui(() => InGroup(list, "Active")));
        }

        [Fact]
        public async Task GasUsage_OverfillAndMixedGas_AreWarned()
        {
            using var app = await AppDriver.LoggedOn();
            await OpenJobs(app);
            var tabs = await OpenJob(app, "WO-0901");
            var equipment = await Tab<JobEquipmentView>(tabs);
            app.Answer("Add Cylinder");
            await TapRow(equipment, "EquipmentName", "Office AC");
            var usage = await app.WaitFor<GasUsageView>();
            var model = (GasUsageViewModel)usage.BindingContext;
            await Until(() => model.VesselUsage != null);
            // PickCylinder types the start of the number and selects the match from the
            // suggestions.
            Ui(() => PickCylinder(usage, "RC-11001"));
            // The cylinder holds R404A, so no mix error yet.
            await Until(() => model.SelectedProduct?.ProductName == "R404A" && !model.MixError);
            // The second drop-down is the product; picking R32 for a cylinder holding R404A raises
            // the mix error.
            Ui(() => Pick(All(usage).OfType<SearchableDropDown>().ElementAt(1), "R32"));
            await Until(() => model.MixError && model.MixMessage.EndsWith("Contains: R404A"));

            Ui(() =>
            {
                // The gas is set back to match, the direction to In and the amount to 5, so only
                // the overfill remains.
                Pick(All(usage).OfType<SearchableDropDown>().ElementAt(1), "R404A");
                Pick(All(usage).OfType<SearchableDropDown>().First(), "In");
                All(usage).OfType<Entry>().First(e => e.AutomationId == "AutoID_EntryAmount").Text = "5";
            });
            TapIcon(usage, "AutoID_FrameSaveGasUsage");
            // The overfill warning is shown in an EnterReferenceView popup.
            await Until(() => PopupNavigation.Instance.PopupStack.LastOrDefault() is EnterReferenceView);
            var warning = Ui(() => PopupNavigation.Instance.PopupStack.Last());
            // The warning text is the first label with non-empty formatted text.
            Assert.Equal("Overfill: RC-11001 15/12.5", Ui(() => Descendants(warning).OfType<Label>().Select(l => l.FormattedText?.ToString()).First(t => !string.IsNullOrEmpty(t))));
            Ui(() => Descendants(warning).OfType<Button>().First(b => b.Text == "Cancel").SendClicked());
            await Until(() => !(PopupNavigation.Instance.PopupStack.LastOrDefault() is EnterReferenceView));
            Assert.IsType<GasUsageView>(app.CurrentPage);
            // Cancel leaves nothing behind: the local database has no usage with the model's guid.
            Assert.Null(ServiceLocator.Current.GetInstance<IGTO>().Database.Get<Galdevio.Mobile.GTO.Data.Models.VesselUsage>(u => u.LocalGuid == model.VesselUsage.VesselUsage.LocalGuid));
        }

        [Fact]
        public async Task GasUsage_ANumberTwoCylindersShare_TakesTheOnePicked()
        {
            using var app = await AppDriver.LoggedOn();
            // The second cylinder's location carries engineer key 101.
            var second = HoldAnotherWithR32("RC-11001", 101);
            await OpenJobs(app);
            var tabs = await OpenJob(app, "WO-0901");
            app.Answer("Add Cylinder");
            await TapRow(await Tab<JobEquipmentView>(tabs), "EquipmentName", "Office AC");
            var usage = await app.WaitFor<GasUsageView>();
            var model = (GasUsageViewModel)usage.BindingContext;
            await Until(() => model.VesselUsage != null);
            // The scanner reads the queued number when OpenScanner runs, raising the choice
            // between the two cylinders.
            Droid.Scanner.QueuedScans.Enqueue("RC-11001");
            TapCommand(usage, model.OpenScanner);
            await PickSharedNumber(app, "R32");
            await app.WaitFor<GasUsageView>();
            await Until(() => model.SelectedProduct?.ProductName == "R32");
            // The usage is tied to the added cylinder's guid, not the first one under the number.
            Assert.Equal(second, model.VesselUsage.VesselUsage.VesselStock_Guid);
        }

        /// <summary>A second cylinder under that number in the engineer's hands, holding 4 kg R32; its guid.</summary>
        internal static System.Guid HoldAnotherWithR32(string number, int engineerKey)
        {
            // The rows are written straight to the app's local database, not through its pages.
            var db = ServiceLocator.Current.GetInstance<IGTO>().Database;
            var r32 = db.Get<Galdevio.Mobile.GTO.Data.Models.StaticTables.Product>(p => p.ProductName == "R32");
            // Same number as the existing cylinder, a new guid, product R32 and capacity 12.5.
            var cylinder = new Galdevio.Mobile.GTO.Data.Models.VesselStock { LocalGuid = System.Guid.NewGuid(), CylinderNumber = number, VesselTypeKey = 1, ProductKey = r32.ServerID, Capacity = 12.5 };
            db.Save(cylinder);
            // The location row ties the cylinder to the given engineer key, so the app offers it
            // among that engineer's cylinders.
            db.Save(new Galdevio.Mobile.GTO.Data.Models.VesselStockLocation { LocalGuid = System.Guid.NewGuid(), VesselStock_Guid = cylinder.LocalGuid, VesselStockLocationTypeKey = 1, EngineerKey = engineerKey });
            // InOutKey 1, which ServerUsages prints as In, puts 4 kg of R32 at purity 98 into the
            // cylinder.
            db.Save(new Galdevio.Mobile.GTO.Data.Models.VesselUsage { LocalGuid = System.Guid.NewGuid(), VesselStock_Guid = cylinder.LocalGuid, CylinderNumber = number, InOutKey = 1, ProductKey = r32.ServerID, Amount = 4, Purity = 98 });
            return cylinder.LocalGuid;
        }

        /// <summary>The cylinder of that product picked on the page that asks which of the cylinders sharing a number is meant.</summary>
        internal static async Task PickSharedNumber(AppDriver app, string product)
        {
            var choice = await app.WaitFor<Views.Stock.DisposableSelectView>();
            // The choice list is grouped; the groups are flattened and the one cylinder with that
            // product selected, so Single throws unless exactly one matches.
            Ui(() => Descendants(choice).OfType<CollapsibleListView>().Single().SelectedItem = choice.BindingContext.DisposableList.SelectMany(g => g).Single(c => c.Product == product));
        }

        // ---- a person's steps ----

        internal static void Swipe(Page list, string workOrder, string action) => Ui(() =>
        {
            // The job's cell is found by its work order in the first ListView's templated cells.
            var cell = Descendants(list).OfType<ListView>().First().TemplatedItems.First(c => Prop(c.BindingContext, "ClientWorkOrderNumber") == workOrder);
            // The swipe item chosen is the one whose label reads the action, such as Edit or
            // Delete.
            Descendants(cell).OfType<SwipeItemView>().First(i => Descendants(i).OfType<Label>().Any(l => l.Text == action)).OnInvoked();
        });

        internal static async Task<JobListView> OpenJobs(AppDriver app)
        {
            // The current page must be the landing page, or the cast throws.
            var landing = (LandingView)app.CurrentPage;
            // The jobs button shows only once the landing page is ready, so it must be visible
            // before the tap.
            await Until(() => landing.FindByName<Button>("jobs").IsVisible);
            app.Tap("jobs");
            return await Loaded(app.WaitFor<JobListView>());
        }

        /// <summary>The server's rows of a table, as it last stored them.</summary>
        internal static List<System.Text.Json.JsonElement> ServerRows(AppDriver app, string table)
        {
            // Reads the whole store.json on each call; the document is disposed at the end, so
            // rows are cloned to outlive it.
            using var store = System.Text.Json.JsonDocument.Parse(System.IO.File.ReadAllText(System.IO.Path.Combine(app.Server.DataFolder, "store.json")));
            return store.RootElement.GetProperty("Tables").GetProperty(table).EnumerateArray().Select(r => r.Clone()).ToList();
        }

        /// <summary>The jobs shown, as group:work order.</summary>
        internal static List<string> Shown(Page page)
        {
            var list = Descendants(page).OfType<ListView>().First();
            // A job WO-1001 in the group keyed Active comes out as "Active:WO-1001".
            return list.ItemsSource.Cast<object>().SelectMany(g => ((IEnumerable)g).Cast<object>().Select(r => Prop(g, "Key") + ":" + Prop(r, "ClientWorkOrderNumber"))).ToList();
        }

        /// <summary>The work orders of a group of the job list, its header tapped open if it is closed.</summary>
        internal static List<string> InGroup(Page page, string group)
        {
            // The group's header cell is found by its Key; with no such group it is null.
            var header = Descendants(page).OfType<ListView>().First().TemplatedItems.FirstOrDefault(c => Prop(c.BindingContext, "Key") == group);
            // A closed header is tapped open so its jobs show; a missing header gives a null Prop
            // and no tap.
            if (Prop(header?.BindingContext, "IsExpanded") == "False") Tap(((ViewCell)header).View);
            // The "Active:" prefix is cut off, so "Active:WO-1001" becomes "WO-1001".
            return Shown(page).Where(j => j.StartsWith(group + ":")).Select(j => j.Substring(group.Length + 1)).ToList();
        }

        internal static async Task<JobViewTabbed> OpenJob(AppDriver app, string workOrder)
        {
            var list = await app.WaitFor<JobListView>();
            // TapRow waits until the work order is listed before tapping it.
            await TapRow(list, "ClientWorkOrderNumber", workOrder);
            return await app.WaitFor<JobViewTabbed>();
        }

        internal static async Task<JobEquipmentView> AddEquipment(AppDriver app, JobViewTabbed tabs, string name)
        {
            // The equipment tab is selected first, so the action icon opens the equipment list.
            var equipment = await Tab<JobEquipmentView>(tabs);
            TapIcon(tabs, "AutoID_FrameJobAction");
            var pick = await app.WaitFor<EquipmentListView>();
            await TapRow(pick, "EquipmentName", name);
            await app.WaitFor<JobViewTabbed>();
            // The returned tab has the new equipment row before the caller uses it.
            await Until(() => Rows(equipment).Any(r => Prop(r, "EquipmentName") == name));
            return equipment;
        }

        internal static async Task NewJob(AppDriver app, string workOrder)
        {
            TapIcon(await OpenJobs(app), "AutoID_FrameAddJob");
            // Loaded waits until the create page's model is no longer busy.
            var create = await Loaded(app.WaitFor<CreatJobView>());
            await Until(() => All(create).OfType<SearchableDropDown>().Any());
            Ui(() =>
            {
                // workRef is the work order entry.
                create.FindByName<Entry>("workRef").Text = workOrder;
                Pick(All(create).OfType<SearchableDropDown>().First(), "Service");
            });
            TapIcon(create, "AutoID_IconSelectCustomer");
            var customers = await app.WaitFor<CustomerListView>();
            await TapRow(customers, "CustomerName", "Harbour Foods Ltd");
            await app.WaitFor<CreatJobView>();
            TapIcon(create, "AutoID_IconSelectSite");
            var sites = await app.WaitFor<LocationListView>();
            await TapRow(sites, "LocationName", "Bristol Depot");
            await app.WaitFor<CreatJobView>();
            // Queued so the save's confirmation prompt is answered with Create.
            app.Answer("Create");
            TapIcon(create, "AutoID_ButtonSaveJob");
            await app.WaitFor<JobListView>();
            // Saving starts a sync: it ends (the sync badge settles) before the person goes on with the job.
            await Until(() => ServiceLocator.Current.GetInstance<IGTO>().Sync.Status.LastSyncStatus != null);
        }

        /// <summary>The person taps the job's tab of that page.</summary>
        internal static async Task<T> Tab<T>(JobViewTabbed tabs) where T : Page
        {
            // The tab is the first child page of that type.
            var tab = Ui(() => tabs.Children.OfType<T>().First());
            Ui(() => tabs.CurrentPage = tab);
            // Task.FromResult lets Loaded wait on a page already found.
            return await Loaded(Task.FromResult(tab));
        }

        /// <summary>The page, once it has loaded what it shows.</summary>
        internal static async Task<T> Loaded<T>(Task<T> page) where T : Page
        {
            var shown = await page;
            // A page whose binding context is not a BaseViewModel never satisfies this wait.
            await Until(() => shown.BindingContext is BaseViewModel model && !model.IsBusy);
            return shown;
        }

        /// <summary>
        /// Taps the first view with that automation id anywhere on the page.
        /// </summary>
        internal static void TapIcon(Page page, string automationId) => Ui(() => Tap(All(page).OfType<View>().First(v => v.AutomationId == automationId)));

        /// <summary>
        /// Finds the icon by its bound command, compared by reference, for icons without an
        /// automation id.
        /// </summary>
        internal static void TapIcon(Page page, System.Windows.Input.ICommand command)
            => Ui(() => Tap(All(page).OfType<XIcon>().First(i => i.TapGestureCommand == command)));

        /// <summary>Types the start of the cylinder's number and picks it from the suggestions.</summary>
        internal static void PickCylinder(GasUsageView usage, string number)
        {
            var cylinder = All(usage).OfType<AutoCompleteEntry>().First();
            // Only the first four characters are typed, enough to raise suggestions.
            Descendants(cylinder).OfType<Entry>().First().Text = number.Substring(0, 4);
            var suggestions = Descendants(cylinder).OfType<ListView>().First();
            // The suggestion is taken from the list's ItemsSource and matched on the whole number.
            suggestions.SelectedItem = suggestions.ItemsSource.Cast<object>().First(c => Prop(c, "CylinderNumber") == number);
        }

        /// <summary>Types the whole number into the cylinder entry and leaves it.</summary>
        internal static void TypeCylinder(AutoCompleteEntry cylinder, string number)
        {
            var text = Descendants(cylinder).OfType<Entry>().First();
            // Focusing before and leaving after the text lets the entry act on the whole number as
            // it loses focus.
            text.Focus();
            text.Text = number;
            text.Unfocus();
        }

        internal static void Pick(SearchableDropDown dropDown, string text)
        {
            // Tapping the label opens the drop-down's list.
            Tap(Descendants(dropDown).OfType<Label>().First());
            var list = Descendants(dropDown).OfType<ListView>().First();
            // The item chosen is the one whose property named by ItemDisplayBinding shows that
            // text.
            list.SelectedItem = list.ItemsSource.Cast<object>().First(i => Prop(i, dropDown.ItemDisplayBinding) == text);
        }

        internal static List<object> Rows(Page page)
        {
            var list = Descendants(page).OfType<ListView>().First();
            // A list without an ItemsSource gives no rows instead of throwing.
            var items = list.ItemsSource?.Cast<object>() ?? Enumerable.Empty<object>();
            // Grouped lists are flattened to their rows, so callers never see the groups.
            return list.IsGroupingEnabled ? items.OfType<IEnumerable>().SelectMany(g => g.Cast<object>()).ToList() : items.ToList();
        }

        internal static async Task TapRow(Page page, string property, string value)
        {
            // Waits until the row is listed, since lists fill after the page opens.
            await Until(() => Rows(page).Any(r => Prop(r, property) == value));
            Ui(() =>
            {
                var list = Descendants(page).OfType<ListView>().First();
                // The row is looked up again inside the block, and its tap is raised on the list.
                list.NotifyRowTapped(Rows(page).First(r => Prop(r, property) == value));
            });
        }

        /// <summary>
        /// Reads a public property by name and returns its text, such as "True" for a bool; a null
        /// item, missing property or null value gives null.
        /// </summary>
        internal static string Prop(object item, string name) => item?.GetType().GetProperty(name)?.GetValue(item)?.ToString();
    }
}
