/*
 * Exercises the customer, site and equipment pages from the landing page's Customers button:
 * adding, searching, editing, bulk adding, refused names, permissions and generated names. Each
 * test checks the app's local store or, after a sync, the server's rows. Each test logs on with
 * AppDriver.LoggedOn and walks down the pages with the helpers at the end. Open waits for a page
 * and what its view model loads. ShowRow finds a row in the grouped list, opening its letter group
 * first. TapIcon and Type act on views by AutomationId, and Sync returns to the landing page and
 * taps sync.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CommonServiceLocator;
using Galdevio.Mobile.GTO.Data.Models;
using Galdevio.Mobile.GTO.Data.Models.StaticTables;
using Galdevio.Mobile.GTO.Helpers;
using Galdevio.Mobile.GTO.Interfaces;
using Galdevio.Mobile.GTO.Tests.App;
using Galdevio.Mobile.GTO.UserControls;
using Galdevio.Mobile.GTO.ViewModels;
using Galdevio.Mobile.GTO.Views.Customer;
using Galdevio.Mobile.GTO.Views.Logon;
using Galdevio.Mobile.GTO.Views.PopUps;
using Galdevio.Mobile.Locale;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xunit;

namespace Galdevio.Mobile.GTO.Tests.Customers
{
    /// <summary>Customers, sites and equipment, from the landing page's Customers tile.</summary>
    [Collection("App")]
    public class CustomerJobsTests
    {
        /// <summary>
        /// Resolved on each read rather than kept, so a test reads the store registered at the time
        /// of the call.
        /// </summary>
        static IRepo Db => ServiceLocator.Current.GetInstance<IGTO>().Database;

        [Fact]
        public async Task AddCustomer_SiteAndEquipment_AreListedAndReachTheServerAfterASync()
        {
            using var app = await AppDriver.LoggedOn();
            await OpenCustomers(app);
            TapIcon(app, "AutoID_FrameAddCustomer");
            await Open<CustomerView>(app);
            Type(app, "AutoID_EntryCustomerName", "Quayside Ices");
            Type(app, "AutoID_EntryAccountCode", "QI-7");
            TapIcon(app, "AutoID_FrameSaveCustomer");
            await Open<CustomerListView>(app);
            await ShowRow<EndCustomer>(app, c => c.CustomerName, "Quayside Ices", tap: true);

            await Open<LocationListView>(app);
            TapIcon(app, "AutoID_FrameAddSite");
            await Open<LocationView>(app);
            Type(app, "AutoID_EntrySiteName", "Pier Store");
            Type(app, "AutoID_EntryTown", "Whitby");
            // The Map button opens a page whose type is matched by name only. Its single pin must
            // carry the site's name at latitude and longitude 0. The page is then popped by hand,
            // back to the site form, before saving.
            AppDriver.Ui(() => app.FindByAutomationId<Button>("AutoID_ButtonMap").SendClicked());
            await AppDriver.Until(() => app.CurrentPage.GetType().Name == "Map");
            var pin = AppDriver.Ui(() => AppDriver.Descendants(app.CurrentPage).OfType<Xamarin.Forms.Maps.Map>().Single().Pins.Single());
            Assert.Equal(("Pier Store", 0d, 0d), (pin.Label, pin.Position.Latitude, pin.Position.Longitude));
            await AppDriver.Ui(() => app.Navigation.PopAsync());
            TapIcon(app, "AutoID_FrameSaveSite");
            await Open<LocationListView>(app);
            await ShowRow<Location>(app, l => l.LocationName, "Pier Store", tap: true);

            await Open<EquipmentListView>(app);
            // The queued answer picks the plain add item from the action sheet the add icon
            // raises; the bulk test answers the same title with the bulk suffix.
            app.Answer(AppResources.Pages_Customer_EquipmentListAddEquipmentTitle);
            TapIcon(app, "AutoID_FrameAddEquipment");
            await Open<EquipmentView>(app);
            Pick(app, AppResources.Pages_Customer_Equipment_EquipmentTypeTitle, "Chiller");
            Pick(app, AppResources.Pages_Customer_Equipment_ContentEquipmentProductLabel, "R404A");
            // The queued scan is what the scan icon delivers; the wait below passes once it lands
            // in the name entry.
            Droid.Scanner.QueuedScans.Enqueue("CH-SCAN-1");
            TapIcon(app, "AutoID_ScanEquipmentName");
            await AppDriver.Until(() => app.FindByAutomationId<Entry>("AutoID_EntryEquipmentName").Text == "CH-SCAN-1");
            Type(app, "AutoID_EntryCharge", "4.5");
            // The first save is answered with Add. The form then stays open with the name cleared,
            // as the wait below checks. Only the name is retyped, so the second piece keeps the
            // chosen type and product. The second save is answered with Close, which returns to
            // the list.
            app.Answer(AppResources.App_ActionSheet_Add);
            TapIcon(app, "AutoID_FrameSaveEquipment");
            await AppDriver.Until(() => app.FindByAutomationId<Entry>("AutoID_EntryEquipmentName").Text == "");
            Type(app, "AutoID_EntryEquipmentName", "Chiller 2");
            app.Answer(AppResources.Pages_Web_Web_CloseButtonText);
            TapIcon(app, "AutoID_FrameSaveEquipment");
            await Open<EquipmentListView>(app);
            await ShowRow<Equipment>(app, e => e.EquipmentName, "CH-SCAN-1");
            await ShowRow<Equipment>(app, e => e.EquipmentName, "Chiller 2");

            await Sync(app);
            // Server rows hold strings, so keys and the charge are compared as text. The site's
            // EndCustomer_Guid must equal the customer's LocalGuid, and the first equipment's
            // Location_Guid must equal the site's LocalGuid. Both pieces must carry type key "1",
            // the second by keeping the first's choice.
            await AppDriver.Until(() => OnServer(app, "EndCustomer", "CustomerName", "Quayside Ices") && OnServer(app, "Location", "LocationName", "Pier Store")
                && OnServer(app, "Equipment", "EquipmentName", "CH-SCAN-1") && OnServer(app, "Equipment", "EquipmentName", "Chiller 2"));
            var (customer, site) = (ServerRow(app, "EndCustomer", "CustomerName", "Quayside Ices"), ServerRow(app, "Location", "LocationName", "Pier Store"));
            var (first, second) = (ServerRow(app, "Equipment", "EquipmentName", "CH-SCAN-1"), ServerRow(app, "Equipment", "EquipmentName", "Chiller 2"));
            Assert.Equal(("QI-7", customer["LocalGuid"], "Whitby"), (customer["AccountCode"], site["EndCustomer_Guid"], site["Town"]));
            Assert.Equal((site["LocalGuid"], "1", "1", "4.5", "1"), (first["Location_Guid"], first["EquipmentTypeKey"], first["ProductKey"], first["Charge"], second["EquipmentTypeKey"]));
        }

        [Fact]
        public async Task SearchTheCustomers_ThenEditACustomerItsSiteAndEquipment_ReachTheServerAfterASync()
        {
            using var app = await AppDriver.LoggedOn();
            var list = await OpenCustomers(app);
            await ShowRow<EndCustomer>(app, c => c.CustomerName, "Harbour Foods Ltd");
            // "zz" must empty the list. "hf-0" is lowercase and not part of the customer's name,
            // so the test expects the search to match the account code regardless of case.
            AppDriver.Ui(() => { var bar = list.FindByName<SearchBar>("searchBar"); bar.Text = "zz"; bar.OnSearchButtonPressed(); });
            await AppDriver.Until(() => Rows<EndCustomer>(app).Count == 0);
            AppDriver.Ui(() => { var bar = list.FindByName<SearchBar>("searchBar"); bar.Text = "hf-0"; bar.OnSearchButtonPressed(); });
            await AppDriver.Until(() => Rows<EndCustomer>(app).Select(c => c.CustomerName).SequenceEqual(new[] { "Harbour Foods Ltd" }));

            await Edit<EndCustomer, CustomerView>(app, c => c.CustomerName, "Harbour Foods Ltd", "AutoID_EntryAccountCode", "HF-0009", "AutoID_FrameSaveCustomer");
            await ShowRow<EndCustomer>(app, c => c.AccountCode, "HF-0009", tap: true);
            await Open<LocationListView>(app);
            await Edit<Location, LocationView>(app, l => l.LocationName, "Bristol Depot", "AutoID_EntryTown", "Bath", "AutoID_FrameSaveSite");
            await ShowRow<Location>(app, l => l.LocationName, "Bristol Depot", tap: true);
            await Open<EquipmentListView>(app);
            await Edit<Equipment, EquipmentView>(app, e => e.EquipmentName, "Cold room 1", "AutoID_EntrySerialNumber", "CR-99", "AutoID_FrameSaveEquipment");
            await AppDriver.Until(() => Rows<Equipment>(app).Any(e => e.SerialNumber == "CR-99"));

            await Sync(app);
            await AppDriver.Until(() => OnServer(app, "EndCustomer", "AccountCode", "HF-0009") && OnServer(app, "Location", "Town", "Bath") && OnServer(app, "Equipment", "SerialNumber", "CR-99"));
            // Each edit changed one field, so values the edits did not touch must still be on the
            // server alongside the new ones.
            Assert.True(OnServer(app, "Equipment", "Charge", "12.5") && OnServer(app, "Location", "PostCode", "BS2 0TB"));
        }

        [Fact]
        public async Task BulkAdd_ThreeEquipment_WithSequentialDecommissionIds()
        {
            using var app = await AppDriver.LoggedOn();
            await OpenCustomers(app);
            await ShowRow<EndCustomer>(app, c => c.CustomerName, "Harbour Foods Ltd", tap: true);
            await Open<LocationListView>(app);
            await ShowRow<Location>(app, l => l.LocationName, "Bristol Depot", tap: true);
            await Open<EquipmentListView>(app);
            // The bulk choice is the add title followed by the bulk word in brackets, which opens
            // the sequential form instead of the single one.
            app.Answer($"{AppResources.Pages_Customer_EquipmentListAddEquipmentTitle} ({AppResources.App_Bulk})");
            TapIcon(app, "AutoID_FrameAddEquipment");
            await Open<SequentialEquipmentView>(app);
            // For a quantity of 3 and a start id of "0098", the expected names are the type name
            // without its space plus _1, _2 and _3. The ids are 0098, 0099 and 0100, keeping four
            // digits, and every piece has type key 3.
            Type(app, "AutoID_EntryQuantity", "3");
            TapIcon(app, "AutoID_OpenEquipmentTypes");
            await Open<EquipmentTypeListView>(app);
            await ShowRow<EquipmentType>(app, t => t.EquipmentTypeName, "Display cabinet", tap: true);
            await Open<SequentialEquipmentView>(app);
            Type(app, "AutoID_EntryMake", "Carrier");
            AppDriver.Ui(() => app.FindByAutomationId<Switch>("AutoID_SwitchSequentialDecomId").IsToggled = true);
            Type(app, "AutoID_EntryDecommissionId", "0098");
            TapIcon(app, "AutoID_FrameSaveSequentialEquipment");
            await AppDriver.Until(() => PopupNavigation.Instance.PopupStack.LastOrDefault() is EnterReferenceView);
            // The reference popup is confirmed with nothing typed; the save completes only once OK
            // is pressed.
            AppDriver.Ui(() => AppDriver.Descendants(PopupNavigation.Instance.PopupStack.Last()).OfType<Button>().First(b => b.AutomationId == "AutoID_Popup_Ok_btn").SendClicked());
            await Open<EquipmentListView>(app);

            // Ordered by name, which suits the single-digit suffixes here; the row text joins
            // name, id and type key for one comparison.
            var added = Db.GetList<Equipment>(e => e.Make == "Carrier").OrderBy(e => e.EquipmentName).Select(e => $"{e.EquipmentName} #{e.DecommissionId} {e.EquipmentTypeKey}");
            Assert.Equal(new[] { "Displaycabinet_1 #0098 3", "Displaycabinet_2 #0099 3", "Displaycabinet_3 #0100 3" }, added);
            await ShowRow<Equipment>(app, e => e.EquipmentName, "Displaycabinet_3");
        }

        [Fact]
        public async Task Customer_DuplicateOrEmptyName_IsRefusedWithItsMessage()
        {
            using var app = await AppDriver.LoggedOn();
            await OpenCustomers(app);
            TapIcon(app, "AutoID_FrameAddCustomer");
            await Open<CustomerView>(app);
            // The first name differs from the existing customer's name only in case, so the
            // duplicate check is expected to ignore case. Each queued OK closes that case's error
            // alert. Afterwards the form is still on top and the store holds exactly one live
            // customer, so neither refused save added a row.
            foreach (var (name, message) in new[] { ("harbour foods ltd", AppResources.Models_Customer_CustomerCustomerInUse), ("", AppResources.Models_Customer_CustomerCustomerNameRequired) })
            {
                Type(app, "AutoID_EntryCustomerName", name);
                app.Answer("OK");
                TapIcon(app, "AutoID_FrameSaveCustomer");
                await AppDriver.Until(() => app.Output.Contains($"[alert] {AppResources.App_Error}: {message}"));
            }
            Assert.IsType<CustomerView>(app.CurrentPage);
            Assert.Single(Db.GetList<EndCustomer>(c => !c.Deleted));
        }

        [Fact]
        public async Task WithoutThePermissions_AddAndEditAreRefused_AndWithAThirdPartyListAddIsHidden()
        {
            // Each refused action must add exactly one permission alert, counted in the whole
            // output. The four refusals are: add customer, the first row's swipe item, add site
            // and add equipment. The user stays on the equipment list.
            using (var app = await AppDriver.LoggedOn("viewer", "Viewer#1"))
            {
                var list = await OpenCustomers(app);
                var denied = $"[alert] {AppResources.Pages_Customer_Customer_CustomerListAddCustomerPermissionTitle}";
                TapIcon(app, "AutoID_FrameAddCustomer");
                await AppDriver.Until(() => Count(app.Output, denied) == 1);
                await ShowRow<EndCustomer>(app, c => c.CustomerName, "Moorland Dairy");
                AppDriver.Ui(() => AppDriver.Descendants(list).OfType<SwipeItemView>().First().OnInvoked());
                await AppDriver.Until(() => Count(app.Output, denied) == 2);
                await ShowRow<EndCustomer>(app, c => c.CustomerName, "Moorland Dairy", tap: true);
                await Open<LocationListView>(app);
                TapIcon(app, "AutoID_FrameAddSite");
                await AppDriver.Until(() => Count(app.Output, denied) == 3);
                await ShowRow<Location>(app, l => l.LocationName, "Moorland Creamery", tap: true);
                await Open<EquipmentListView>(app);
                TapIcon(app, "AutoID_FrameAddEquipment");
                await AppDriver.Until(() => Count(app.Output, denied) == 4);
                Assert.IsType<EquipmentListView>(app.CurrentPage);
            }
            using (var app = await AppDriver.LoggedOn("external", "External#1"))
            {
                // The third-party user's landing page shows its extra button once loaded. On the
                // customer list, the add icon exists but is hidden.
                await AppDriver.Until(() => ((LandingView)app.CurrentPage).FindByName<Button>("external").IsVisible);
                await OpenCustomers(app);
                Assert.False(AppDriver.Ui(() => app.FindByAutomationId<Label>("AutoID_FrameAddCustomer").IsVisible));
            }
        }

        [Fact]
        public async Task ForCustomerKey27_TheEquipmentNameIsGeneratedInSequence()
        {
            using var app = await AppDriver.LoggedOn("rapid", "Rapid#1");
            await OpenCustomers(app);
            await ShowRow<EndCustomer>(app, c => c.CustomerName, "Valley Cold Storage", tap: true);
            await Open<LocationListView>(app);
            await ShowRow<Location>(app, l => l.LocationName, "Valley Cold Store 1", tap: true);
            await Open<EquipmentListView>(app);
            for (var n = 1; n <= 2; n++)
            {
                app.Answer(AppResources.Pages_Customer_EquipmentListAddEquipmentTitle);
                TapIcon(app, "AutoID_FrameAddEquipment");
                await Open<EquipmentView>(app);
                // The name entry is disabled for this user. Picking the type fills it, counting up
                // per addition: Coldroom_1 on the first pass, Coldroom_2 on the second.
                Assert.False(AppDriver.Ui(() => app.FindByAutomationId<Entry>("AutoID_EntryEquipmentName").IsEnabled));
                Pick(app, AppResources.Pages_Customer_Equipment_EquipmentTypeTitle, "Cold room");
                await AppDriver.Until(() => app.FindByAutomationId<Entry>("AutoID_EntryEquipmentName").Text == $"Coldroom_{n}");
                app.Answer(AppResources.Pages_Web_Web_CloseButtonText);
                TapIcon(app, "AutoID_FrameSaveEquipment");
                await Open<EquipmentListView>(app);
            }
            await ShowRow<Equipment>(app, e => e.EquipmentName, "Coldroom_2");
        }

        // ---------------------------------------------------------------- a person's actions on these pages

        static async Task<CustomerListView> OpenCustomers(AppDriver app)
        {
            // The landing buttons appear only after the menu has loaded; tapping earlier would
            // find a hidden button.
            await AppDriver.Until(() => ((LandingView)app.CurrentPage).FindByName<Button>("customers").IsVisible);
            app.Tap("customers");
            return await Open<CustomerListView>(app);
        }

        /// <summary>Waits for the page and for what it loads on opening (a list page's busy spell, a form's record).</summary>
        static async Task<T> Open<T>(AppDriver app) where T : Page
        {
            var page = await app.WaitFor<T>();
            // Forms wait for their record or formatted charge, and the sequential form waits for
            // its product. Any other BaseViewModel, such as a list page, waits until it is no
            // longer busy. Pages with no such view model pass at once.
            await AppDriver.Until(() => page.BindingContext switch
            {
                CustomerViewModel vm => vm.CustomerProcess != null,
                LocationViewModel vm => vm.LocationProcess != null,
                EquipmentViewModel vm => vm.Charge_Culture != "",
                SequentialEquipmentViewModel vm => vm.SelectedProduct != null,
                BaseViewModel vm => !vm.IsBusy,
                _ => true
            });
            return page;
        }

        /// <summary>Taps a view (a title-bar icon, a scan button) by its AutomationId on the page on top.</summary>
        static void TapIcon(AppDriver app, string automationId) => AppDriver.Ui(() =>
        {
            var view = app.FindByAutomationId<View>(automationId);
            // The view itself is tapped if it has gestures; otherwise its first descendant that
            // has them is, as with a frame whose inner view holds the tap. The first recognizer is
            // cast to TapGestureRecognizer, and any other kind throws.
            var target = view.GestureRecognizers.Count > 0 ? view : AppDriver.Descendants(view).OfType<View>().First(v => v.GestureRecognizers.Count > 0);
            ((TapGestureRecognizer)target.GestureRecognizers[0]).SendTapped(target);
        });

        /// <summary>
        /// Sets the entry's text in one step, with no keystrokes, on the main thread.
        /// </summary>
        static void Type(AppDriver app, string automationId, string text) => AppDriver.Ui(() => app.FindByAutomationId<Entry>(automationId).Text = text);

        /// <summary>Opens the drop-down showing that placeholder and picks the item shown as that text.</summary>
        static void Pick(AppDriver app, string placeholder, string text) => AppDriver.Ui(() =>
        {
            // The drop-down is found by its placeholder text, and tapping its first label opens
            // it. The item is then selected by binding context, from the cell that has a label
            // showing that text. First throws if no drop-down or cell matches.
            var dropDown = AppDriver.Descendants(app.Navigation.CurrentPage).OfType<SearchableDropDown>().First(d => d.PlaceHolder == placeholder);
            var display = AppDriver.Descendants(dropDown).OfType<Label>().First();
            ((TapGestureRecognizer)display.GestureRecognizers[0]).SendTapped(display);
            var list = AppDriver.Descendants(dropDown).OfType<ListView>().First();
            list.SelectedItem = list.TemplatedItems.First(c => AppDriver.Descendants(c).OfType<Label>().Any(l => l.Text == text)).BindingContext;
        });

        /// <summary>
        /// The first collapsible list on the page on top; every list page here is expected to have
        /// one.
        /// </summary>
        static CollapsibleListView List(AppDriver app) => AppDriver.Ui(() => AppDriver.Descendants(app.Navigation.CurrentPage).OfType<CollapsibleListView>().First());

        /// <summary>The rows of type T the list on the page on top shows.</summary>
        static List<T> Rows<T>(AppDriver app) => AppDriver.Ui(() => List(app).TemplatedItems.Select(c => c.BindingContext).OfType<T>().ToList());

        /// <summary>Waits for the row showing that text, opening its group (by initial) as a person would; taps it if asked.</summary>
        static async Task<T> ShowRow<T>(AppDriver app, Func<T, string> name, string text, bool tap = false)
        {
            var list = List(app);
            // Groups are keyed by the uppercased first letter, so "pier store" looks for the group
            // "P". An empty text throws in Substring.
            Cell Header() => list.TemplatedItems.FirstOrDefault(c => c.BindingContext is Grouping<string, T> g && g.Key == text.Substring(0, 1).ToUpperInvariant());
            await AppDriver.Until(() => Header() != null || Rows<T>(app).Any(r => name(r) == text));
            // The group header is tapped only when the row is not yet shown, since tapping an open
            // group could close it.
            if (!Rows<T>(app).Any(r => name(r) == text))
                AppDriver.Ui(() => { var view = ((ViewCell)Header()).View; ((TapGestureRecognizer)view.GestureRecognizers[0]).SendTapped(view); });
            await AppDriver.Until(() => Rows<T>(app).Any(r => name(r) == text));
            var row = Rows<T>(app).First(r => name(r) == text);
            // NotifyRowTapped raises the list's row tap, which is what opens the next page.
            if (tap) AppDriver.Ui(() => list.NotifyRowTapped(row));
            return row;
        }

        /// <summary>Swipes the row's Edit, waits for its record, changes one entry and saves, back to the list.</summary>
        static async Task Edit<T, TPage>(AppDriver app, Func<T, string> name, string text, string entry, string value, string save) where TPage : Page
        {
            var row = await ShowRow(app, name, text);
            // The list page is kept so the end of the edit can be told by reference: the save must
            // bring back that same page.
            var listPage = app.CurrentPage;
            // The swipe item is taken from the cell bound to the row found, and the first one in
            // it is treated as Edit.
            AppDriver.Ui(() => AppDriver.Descendants(List(app).TemplatedItems.First(c => Equals(c.BindingContext, row))).OfType<SwipeItemView>().First().OnInvoked());
            await Open<TPage>(app);
            Type(app, entry, value);
            TapIcon(app, save);
            await AppDriver.Until(() => app.CurrentPage == listPage);
        }

        static async Task Sync(AppDriver app)
        {
            // Sync is only on the landing page, so the stack is popped to the root first, and sync
            // is tapped once enabled.
            await AppDriver.Ui(() => app.Navigation.PopToRootAsync());
            await app.WaitFor<LandingView>();
            await AppDriver.Until(() => ((LandingView)app.CurrentPage).FindByName<Button>("sync").IsEnabled);
            app.Tap("sync");
        }

        /// <summary>
        /// Counts non-overlapping occurrences by the length removed: text "ab-ab-" with part "ab"
        /// gives (6 - 2) / 2 = 2. An empty part divides by zero.
        /// </summary>
        static int Count(string text, string part) => (text.Length - text.Replace(part, "").Length) / part.Length;

        static bool OnServer(AppDriver app, string table, string attribute, string value) => ServerRow(app, table, attribute, value) != null;

        /// <summary>The server's row of that value (read while the server may be writing: a torn read counts as not yet there).</summary>
        static Dictionary<string, string> ServerRow(AppDriver app, string table, string attribute, string value)
        {
            // The matching row is copied into a new dictionary, or null when no row has that
            // value. An InvalidOperationException while the server writes also gives null, so
            // Until polls again.
            try { return app.Server.Store.Table(table).ToList().FirstOrDefault(r => r.TryGetValue(attribute, out var v) && v == value)?.ToDictionary(p => p.Key, p => p.Value); }
            catch (InvalidOperationException) { return null; }
        }
    }
}
