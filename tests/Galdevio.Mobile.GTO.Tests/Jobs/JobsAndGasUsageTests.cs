using System;
using System.Collections;
using System.Linq;
using System.Threading.Tasks;
using Galdevio.Mobile.GTO.Tests.App;
using Galdevio.Mobile.GTO.UserControls;
using Galdevio.Mobile.GTO.ViewModels;
using Galdevio.Mobile.GTO.Views.Customer;
using Galdevio.Mobile.GTO.Views.FGas;
using Galdevio.Mobile.GTO.Views.Logon;
using Xamarin.Forms;
using Xunit;
using static Galdevio.Mobile.GTO.Tests.App.AppDriver;

namespace Galdevio.Mobile.GTO.Tests.Jobs
{
    /// <summary>Jobs 16–20: the job list, create a job, its equipment and leak flag, gas usage, complete and sign.</summary>
    [Collection("App")]
    public class JobsAndGasUsageTests
    {
        [Fact]
        public async Task CreateAJob_ItIsListedAsActive()
        {
            using var app = await AppDriver.LoggedOn();
            await NewJob(app, "WO-1001");
            var list = await app.WaitFor<JobListView>();
            await Until(() => Rows(list).Any(r => Prop(r, "ClientWorkOrderNumber") == "WO-1001"));
        }

        [Fact]
        public async Task JobEquipment_LeakFlag_AndGasOutOfACylinder()
        {
            using var app = await AppDriver.LoggedOn();
            await NewJob(app, "WO-1002");
            var tabs = await OpenJob(app, "WO-1002");
            var equipment = await AddEquipment(app, tabs, "Cold room 1");

            app.Answer("Set Leak Detected");
            await TapRow(equipment, "EquipmentName", "Cold room 1");
            await Until(() => Rows(equipment).Any(r => Prop(r, "LeakDetectedVisible") == "True"));

            app.Answer("Add Cylinder");
            await TapRow(equipment, "EquipmentName", "Cold room 1");
            var usage = await app.WaitFor<GasUsageView>();
            var model = (GasUsageViewModel)usage.BindingContext;
            await Until(() => model.VesselUsage != null);
            Ui(() =>
            {
                var cylinder = All(usage).OfType<AutoCompleteEntry>().First();
                Descendants(cylinder).OfType<Entry>().First().Text = "RC-1";
                var suggestions = Descendants(cylinder).OfType<ListView>().First();
                suggestions.SelectedItem = suggestions.ItemsSource.Cast<object>().First();
                Pick(All(usage).OfType<SearchableDropDown>().First(), "Out");
                All(usage).OfType<Entry>().First(e => e.AutomationId == "AutoID_EntryAmount").Text = "2.5";
            });
            app.Answer("Add");
            TapIcon(usage, "AutoID_FrameSaveGasUsage");

            // The next one: the cylinder from the engineer's list, the amount weighed gross and tare.
            await Until(() => model.VesselUsage.VesselUsage.Amount == 0);
            TapIcon(usage, model.OpenCFM);
            await TapRow(await app.WaitFor<Views.Stock.CFMView2>(), "CylinderNumber", "RC-10001");
            await app.WaitFor<GasUsageView>();
            await Until(() => model.SelectedProduct?.ProductName == "R404A");
            TapIcon(usage, model.OpenGrossTare);
            var weigh = Ui(() => Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopupStack.Last());
            Ui(() =>
            {
                var weights = Descendants(weigh).OfType<Entry>().ToList();
                weights[0].Text = "20";
                weights[1].Text = "18.5";
                Descendants(weigh).OfType<Button>().Last().SendClicked();
            });
            await Until(() => model.SelectedDirection?.InOutName == "Out" && model.Amount_Culture == "1.5");
            app.Answer("Close");
            TapIcon(usage, "AutoID_FrameSaveGasUsage");
            await app.WaitFor<JobViewTabbed>();
            await Until(() => Rows(equipment).Any(r => Prop(r, "VesselUsageCount") == "2"));

            app.Answer("View");
            await TapRow(equipment, "EquipmentName", "Cold room 1");
            var used = await Loaded(app.WaitFor<GasUsageListView>());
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
            var detail = Ui(() => tabs.Children.OfType<JobDetailView>().First());
            Ui(() =>
            {
                tabs.CurrentPage = detail;
                All(detail).OfType<SwitchCellView>().First().On = true;
                detail.FindByName<SignaturePad.Forms.SignaturePadView>("signaturePad").Points = new[] { new Point(0, 0), new Point(120, 40), new Point(200, 10) };
            });
            TapIcon(tabs, "AutoID_FrameJobAction");
            var list = await app.WaitFor<JobListView>();
            await Until(() => Groups(list).Contains("Pending:WO-1003"));

            Ui(() => app.Navigation.PopAsync());
            await app.WaitFor<LandingView>();
            app.Tap("sync");
            await Until(() => ServerRows(app, "JobEquipmentLink").Any(), 30);
            app.Tap("jobs");
            list = await app.WaitFor<JobListView>();
            await Until(() => Groups(list).Contains("Completed:WO-1003"));
        }

        // ---- a person's steps ----

        /// <summary>The server's rows of a table, as it last stored them.</summary>
        internal static System.Collections.Generic.List<System.Text.Json.JsonElement> ServerRows(AppDriver app, string table)
        {
            using var store = System.Text.Json.JsonDocument.Parse(System.IO.File.ReadAllText(System.IO.Path.Combine(app.Server.DataFolder, "store.json")));
            return store.RootElement.GetProperty("Tables").GetProperty(table).EnumerateArray().Select(r => r.Clone()).ToList();
        }

        internal static System.Collections.Generic.List<string> Groups(Page page)
        {
            var list = Descendants(page).OfType<ListView>().First();
            return list.ItemsSource.Cast<object>().SelectMany(g => ((IEnumerable)g).Cast<object>().Select(r => Prop(g, "Key") + ":" + Prop(r, "ClientWorkOrderNumber"))).ToList();
        }

        internal static async Task<JobViewTabbed> OpenJob(AppDriver app, string workOrder)
        {
            var list = await app.WaitFor<JobListView>();
            await TapRow(list, "ClientWorkOrderNumber", workOrder);
            return await app.WaitFor<JobViewTabbed>();
        }

        internal static async Task<JobEquipmentView> AddEquipment(AppDriver app, JobViewTabbed tabs, string name)
        {
            var equipment = Ui(() => tabs.Children.OfType<JobEquipmentView>().First());
            Ui(() => tabs.CurrentPage = equipment);
            TapIcon(tabs, "AutoID_FrameJobAction");
            var pick = await app.WaitFor<EquipmentListView>();
            await TapRow(pick, "EquipmentName", name);
            await app.WaitFor<JobViewTabbed>();
            await Until(() => Rows(equipment).Any(r => Prop(r, "EquipmentName") == name));
            return equipment;
        }

        internal static async Task NewJob(AppDriver app, string workOrder)
        {
            var landing = (LandingView)app.CurrentPage;
            await Until(() => landing.FindByName<Button>("jobs").IsVisible);
            app.Tap("jobs");
            var list = await Loaded(app.WaitFor<JobListView>());
            TapIcon(list, "AutoID_FrameAddJob");
            var create = await Loaded(app.WaitFor<CreatJobView>());
            await Until(() => All(create).OfType<SearchableDropDown>().Any());
            Ui(() =>
            {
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
            app.Answer("Create");
            TapIcon(create, "AutoID_ButtonSaveJob");
        }

        /// <summary>The page, once it has loaded what it shows.</summary>
        internal static async Task<T> Loaded<T>(Task<T> page) where T : Page
        {
            var shown = await page;
            await Until(() => shown.BindingContext is BaseViewModel model && !model.IsBusy);
            return shown;
        }

        internal static System.Collections.Generic.IEnumerable<Element> All(Page page)
        {
            var title = NavigationPage.GetTitleView(page);
            var own = Descendants(page);
            return title == null ? own : own.Concat(new[] { title }).Concat(Descendants(title));
        }

        internal static void Tap(View view)
        {
            foreach (var tap in view.GestureRecognizers.OfType<TapGestureRecognizer>().ToList()) tap.SendTapped(view);
            if (view is Button button) button.SendClicked();
        }

        internal static void TapIcon(Page page, string automationId) => Ui(() =>
        {
            Tap(All(page).OfType<View>().First(v => v.AutomationId == automationId));
        });

        internal static void TapIcon(Page page, System.Windows.Input.ICommand command)
            => Ui(() => Tap(All(page).OfType<XIcon>().First(i => i.TapGestureCommand == command)));

        internal static void Pick(SearchableDropDown dropDown, string text)
        {
            Tap(Descendants(dropDown).OfType<Label>().First());
            var list = Descendants(dropDown).OfType<ListView>().First();
            list.SelectedItem = list.ItemsSource.Cast<object>().First(i => Prop(i, dropDown.ItemDisplayBinding) == text);
        }

        internal static System.Collections.Generic.List<object> Rows(Page page)
        {
            var list = Descendants(page).OfType<ListView>().First();
            var items = list.ItemsSource?.Cast<object>() ?? Enumerable.Empty<object>();
            return list.IsGroupingEnabled ? items.OfType<IEnumerable>().SelectMany(g => g.Cast<object>()).ToList() : items.ToList();
        }

        internal static async Task TapRow(Page page, string property, string value)
        {
            await Until(() => Rows(page).Any(r => Prop(r, property) == value));
            Ui(() =>
            {
                var list = Descendants(page).OfType<ListView>().First();
                list.NotifyRowTapped(Rows(page).First(r => Prop(r, property) == value));
            });
        }

        internal static string Prop(object item, string name) => item?.GetType().GetProperty(name)?.GetValue(item)?.ToString();
    }
}
