/*
 * Drives the customer's engineer through the app's screens as a user would, with a logged-on
 * AppDriver, taps, form entries, queued photo files and queued answers to dialogs. The helpers
 * find controls on the page on top, open the return and indirect-order flows, and sync. Every test
 * then checks what the screens show, the alerts written to app.Output, the local repository and,
 * after a sync, the rows the test server stored. Photos and answers are always queued before the
 * tap that takes them, and each test disposes its own driver.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using CommonServiceLocator;
using Galdevio.Mobile.GTO.Data.Models;
using Galdevio.Mobile.GTO.Interfaces;
using Galdevio.Mobile.GTO.Models.Stock;
using Galdevio.Mobile.GTO.Tests.App;
using Galdevio.Mobile.GTO.UserControls;
using Galdevio.Mobile.GTO.Views.Logon;
using Galdevio.Mobile.GTO.Views.Stock;
using Plugin.Media.Abstractions;
using Xamarin.Forms;
using Xunit;

namespace Galdevio.Mobile.GTO.Tests.Drarario
{
    /// <summary>
    /// The Drarario customer's screens, as its engineer (drarario, 117) uses them: cylinders DR-30001/2 (project
    /// P-5001, order PO-880101, store 214) and DR-30003 (P-5002, store 215) bought DIRECT; DR-30004/5 on INDIRECT orders PO-990201/2.
    /// </summary>
    [Collection("App")]
    public class DrararioTests
    {
        /// <summary>
        /// Every test starts here, logged on as the engineer.
        /// </summary>
        static Task<AppDriver> LoggedOn() => AppDriver.LoggedOn("drarario", "Drarario#1");

        /// <summary>
        /// Base64 content written into each queued photo file. The sync tests compare the server's
        /// Image column with this same string, so an upload must carry the file's bytes re-encoded
        /// unchanged.
        /// </summary>
        const string Png = "iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mP8z8BQDwAEhQGAhKmMIQAAAABJRU5ErkJggg==";

        /// <summary>
        /// Resolved anew on every access, so it reads the repository of whichever app is started.
        /// </summary>
        static IRepo Db => ServiceLocator.Current.GetInstance<IGTO>().Database;

        /// <summary>The texts the page on top shows (labels, cells and title bar).</summary>
        static string Shown(AppDriver app) => AppDriver.Ui(() => string.Join("\n", AppDriver.Descendants(app.Navigation.CurrentPage).OfType<Label>()
            .Select(l => l.FormattedText != null ? string.Concat(l.FormattedText.Spans.Select(s => s.Text)) : l.Text)));

        /// <summary>
        /// Walks the current page's tree in order and returns the first match. First throws when
        /// nothing matches, which fails the test at that call.
        /// </summary>
        static T On<T>(AppDriver app, Func<T, bool> which = null) where T : Element
            => AppDriver.Descendants(app.Navigation.CurrentPage).OfType<T>().First(x => which == null || which(x));

        /// <summary>
        /// The label's first gesture recognizer must be a TapGestureRecognizer; otherwise the cast
        /// throws.
        /// </summary>
        static void TapLabel(Label label) => ((TapGestureRecognizer)label.GestureRecognizers[0]).SendTapped(label);

        static void Press(AppDriver app, string text, params string[] answers)
        {
            // Answers are queued before the click so the dialogs the click opens take them in
            // order.
            app.Answer(answers);
            AppDriver.Ui(() => On<Button>(app, b => b.Text == text).SendClicked());
        }

        /// <summary>Small PNG files for the camera or gallery to hand over, then a tap on the camera of the list's group.</summary>
        static async Task TakePhotos(AppDriver app, int count, params string[] answers)
        {
            // Writes count fresh files into the app's data directory and queues their paths. A
            // count of 0 queues none, so the tap hands no photo over.
            for (var i = 0; i < count; i++)
            {
                var path = Path.Combine(app.DataDir, $"photo{Guid.NewGuid():N}.png");
                File.WriteAllBytes(path, Convert.FromBase64String(Png));
                MediaFile.QueuedPhotos.Enqueue(path);
            }
            app.Answer(answers);
            AppDriver.Ui(() => TapLabel(On<Label>(app, l => l.Text == "\uf030")));
            // Done only once every queued photo and every queued answer has been taken.
            await AppDriver.Until(() => MediaFile.QueuedPhotos.IsEmpty && Page.QueuedAnswers.IsEmpty);
        }

        /// <summary>Back to the landing page and a tap on Sync; done when nothing is left to send.</summary>
        static async Task Sync(AppDriver app)
        {
            // Popping to root brings back the landing page. The sync button is tapped once
            // enabled, and the wait ends when no locally modified rows remain.
            await AppDriver.Ui(() => app.Navigation.PopToRootAsync());
            var landing = await app.WaitFor<LandingView>();
            await AppDriver.Until(() => landing.FindByName<Button>("sync").IsEnabled);
            app.Tap("sync");
            await AppDriver.Until(() => ServiceLocator.Current.GetInstance<IGTO>().Sync.FetchLocallyModifiedItemCount() == 0);
        }

        /// <summary>Landing → Return: store Leeds Kirkstall, project P-5001 → the pickup form.</summary>
        static async Task<ReturnForm> OpenReturnForm(AppDriver app)
        {
            await AppDriver.Until(() => ((LandingView)app.CurrentPage).FindByName<Button>("returnView").IsVisible);
            app.Tap("returnView");
            await app.WaitFor<ReturnView>();
            // The store suggestions are awaited first, since a tap before they arrive finds no
            // store to pick.
            await AppDriver.Until(() => On<SearchableDropDown>(app).SuggestionItemSource?.Cast<object>().Count() == 2);
            AppDriver.Ui(() =>
            {
                var dropDown = On<SearchableDropDown>(app);
                // The first label's tap opens the store list, and the store row and then the
                // project row are tapped within the same UI call.
                TapLabel(AppDriver.Descendants(dropDown).OfType<Label>().First());
                var stores = AppDriver.Descendants(dropDown).OfType<ListView>().Single();
                stores.NotifyRowTapped(stores.ItemsSource.Cast<Store>().Single(s => s.StoreName == "Leeds Kirkstall"));
                var projects = On<ListView>(app, l => l.AutomationId == "AutoID_ProjectList");
                projects.NotifyRowTapped(projects.ItemsSource.Cast<Project>().Single(p => p.ProjectNumber == "P-5001"));
            });
            return await app.WaitFor<ReturnForm>();
        }

        static void Fill(ReturnForm form, string address, string name, string phone, string email) => AppDriver.Ui(() =>
        {
            form.FindByName<Entry>("address").Text = address;
            form.FindByName<Entry>("contactName").Text = name;
            form.FindByName<Entry>("contactNumber").Text = phone;
            form.FindByName<Entry>("contactEmail").Text = email;
        });

        static void Next(AppDriver app) => AppDriver.Ui(() => TapLabel(On<Label>(app, l => l.AutomationId == "AutoID_ReturnFormNext")));

        /// <summary>Landing → Indirect Photo Upload: the order switched on → its cylinders with a camera.</summary>
        static async Task OpenIndirectOrder(AppDriver app, string order)
        {
            await AppDriver.Until(() => ((LandingView)app.CurrentPage).FindByName<Button>("indirectPhotoUpload").IsVisible);
            app.Tap("indirectPhotoUpload");
            await app.WaitFor<IndirectReturnView>();
            await AppDriver.Until(() => Shown(app).Contains(order));
            AppDriver.Ui(() =>
            {
                // Only the cell bound to the given order is switched on. The label with that icon
                // character is then tapped, which opens IndirectReturnListView.
                AppDriver.Descendants(On<ViewCell>(app, c => ((Project)c.BindingContext).ProjectName == order)).OfType<Switch>().Single().IsToggled = true;
                TapLabel(On<Label>(app, l => l.Text == "\uf054"));
            });
            await app.WaitFor<IndirectReturnListView>();
            // Every cylinder number starts with DR-3000, so any cylinder row ends the wait.
            await AppDriver.Until(() => Shown(app).Contains("DR-3000"));
        }

        // ------------------------------------------------------------------------------------------------ the jobs

        [Fact]
        public async Task Landing_ShowsOnlyTheDrararioTiles_AndTheFleetViewListsTheCylinders()
        {
            using var app = await LoggedOn();
            var landing = (LandingView)app.CurrentPage;
            await AppDriver.Until(() => landing.FindByName<Button>("fleetView").IsVisible);
            // All thirteen tiles are checked. Only the five for this customer may be visible, in
            // the order of this array.
            var visible = AppDriver.Ui(() => new[] { "productInfo", "jobs", "customers", "external", "fleetManager", "consolidation", "rfpStock",
                    "vouchers", "fleetView", "returnView", "indirectPhotoUpload", "gallery", "help" }
                .Where(n => landing.FindByName<Button>(n).IsVisible).ToArray());
            Assert.Equal(new[] { "fleetView", "returnView", "indirectPhotoUpload", "gallery", "help" }, visible);
            Assert.Equal(32, (await ServiceLocator.Current.GetInstance<IGTO>().LogonDatabase.GetActiveItemAsync()).ThemeKey);
            app.Tap("help");
            // Help hands the manual's URI to the launcher, seen as a "[launcher]" line in the
            // output.
            await AppDriver.Until(() => app.Output.Contains("[launcher] " + GTO.DrararioMobileManualGuideUri));

            app.Tap("fleetView");
            await app.WaitFor<FleetView>();
            // The texts are read in one snapshot once DR-30005 has shown up.
            await AppDriver.Until(() => Shown(app).Contains("DR-30005"));
            var shown = Shown(app);
            Assert.All(new[] { "DR-30001", "DR-30002", "DR-30003", "DR-30004", "Store #214", "Store #215", "R-448A 60 kg refillable", "Days Out" },
                s => Assert.Contains(s, shown));
        }

        [Fact]
        public async Task DirectReturn_ForAProject_WithPickupFormAndTwoPhotos_IsSentAtTheNextSync()
        {
            using var app = await LoggedOn();
            var form = await OpenReturnForm(app);
            Fill(form, "Unit 2, Kirkstall Road, Leeds LS4 2AZ", "Morgan Hale", "113-496-0000", "morgan.hale@drarario.example");
            AppDriver.Ui(() =>
            {
                // Picker index 1 and two cages reach the server as "1" and "2" in the tailgate and
                // cages columns.
                form.FindByName<Picker>("tailgate").SelectedIndex = 1;
                form.FindByName<Entry>("cages").Text = "2";
            });
            Next(app);
            await app.WaitFor<ReturnProjectListView>();
            await AppDriver.Until(() => Shown(app).Contains("DR-30002"));
            // Only the cylinders of project P-5001 are listed; DR-30003 is on P-5002.
            Assert.DoesNotContain("DR-30003", Shown(app));

            // First a tap with no photo queued, which the flow goes on from. Then two files handed
            // over, with Capture and then Yes and No for the questions that follow.
            await TakePhotos(app, 0, "Capture");
            await TakePhotos(app, 2, "Capture", "Yes", "No");
            // After Yes the app returns to ReturnView with the form off the stack, and two
            // VesselStockLocation rows of type 18 are stored locally.
            Press(app, "Request Return", "Yes");
            await app.WaitFor<ReturnView>();
            Assert.Contains("[alert] Success", app.Output);
            Assert.DoesNotContain(app.Navigation.Navigation.NavigationStack, p => p is ReturnForm);
            Assert.Equal(2, Db.GetList<VesselStockLocation>(x => x.VesselStockLocationTypeKey == 18).Count);

            await Sync(app);
            // The synced form carries the project's order number and every field as text.
            var sent = app.Server.Store.Table("ReturnOrderForm").Single();
            Assert.Equal(("PO-880101", "Unit 2, Kirkstall Road, Leeds LS4 2AZ", "Morgan Hale", "113-496-0000", "morgan.hale@drarario.example", "1", "2"),
                (sent["CustomerOrder"], sent["ReturnAddress"], sent["ReturnSiteContactName"], sent["ReturnSiteContactNumber"], sent["ReturnSiteContactEmail"],
                 sent["ReturnTailgateRequired"], sent["ReturnNoOfCages"]));
            Assert.Equal(2, app.Server.Store.Table("VesselStockLocation").Count(r => r["VesselStockLocationTypeKey"] == "18"));
            Assert.Equal(2, app.Server.Store.Table("ProjectImageData").Count(r => r["CustomerOrder"] == "PO-880101" && r["Image"] == Png));
            Assert.DoesNotContain("Something went wrong", app.Output);
        }

        [Fact]
        public async Task IndirectOrder_PhotoUpload_IsKeptForTheNextSync()
        {
            using var app = await LoggedOn();
            await OpenIndirectOrder(app, "PO-990201");
            Assert.DoesNotContain("DR-30005", Shown(app));
            // The camera closed without a photo, then one from the gallery.
            await TakePhotos(app, 0, "Capture");
            await TakePhotos(app, 1, "Choose from Gallery", "No");
            Press(app, "Upload Photos", "Yes");
            await app.WaitFor<IndirectReturnView>();
            Assert.Contains("[alert] Success: Photo(s) Uploaded Successfully", app.Output);
            // The gallery photo is stored against its order and stays marked as modified until the
            // next sync.
            Assert.Equal("PO-990201", Db.GetList<ProjectImageData>().Single(x => x.ImagePayload == Png && x.ModifiedLocally).CustomerOrder);
            Assert.DoesNotContain("Something went wrong", app.Output);
        }

        [Fact]
        public async Task Gallery_AfterASync_ShowsTheOrdersUploadedPhotosWithTheirUploader()
        {
            using var app = await LoggedOn();
            await OpenIndirectOrder(app, "PO-990202");
            await TakePhotos(app, 2, "Capture", "Yes", "No");
            Press(app, "Upload Photos", "Yes");
            await app.WaitFor<IndirectReturnView>();
            // Synced before the gallery is opened, which then lists the order.
            await Sync(app);

            app.Tap("gallery");
            await app.WaitFor<GalleryListView>();
            await AppDriver.Until(() => Shown(app).Contains("PO-990202"));
            AppDriver.Ui(() =>
            {
                var orders = On<ListView>(app);
                orders.NotifyRowTapped(orders.ItemsSource.Cast<Project>().Single(p => p.Cylinder.CustomerOrder == "PO-990202"));
            });
            await app.WaitFor<GalleryView>();
            await AppDriver.Until(() => AppDriver.Descendants(app.CurrentPage).OfType<Image>().Count(i => i.Source != null) == 2);
            // Each of the two loaded photos shows its own uploader line.
            Assert.Equal(2, Shown(app).Split('\n').Count(t => t == "Uploaded by: Casey Drummond"));
        }

        // ------------------------------------------------------------------------------------------------ the rules

        [Fact]
        public async Task ReturnForm_NeedsAddressAndContactName_AndChecksPhoneAndEmail()
        {
            using var app = await LoggedOn();
            var form = await OpenReturnForm(app);
            // An empty form fails the address and contact-name check. Then a short phone number
            // fails the number check, and an email with nothing after the @ fails the email check.
            Next(app);
            Fill(form, "Unit 2, Kirkstall Road", "Morgan Hale", "0113 49", "");
            Next(app);
            Fill(form, "Unit 2, Kirkstall Road", "Morgan Hale", "", "morgan.hale@");
            Next(app);
            // Waiting on the last alert means all three are written before the asserts.
            await AppDriver.Until(() => app.Output.Contains("Valid Site Contact Email"));
            Assert.Contains("[alert] Error: Please Enter Pickup Address, Site Contact Name", app.Output);
            Assert.Contains("[alert] Error: Please Enter Valid Site Contact Number", app.Output);
            Assert.IsType<ReturnForm>(app.CurrentPage);

            // An empty phone and a full mixed-case email pass, so both fields may be left empty
            // and the email's case is accepted.
            Fill(form, "Unit 2, Kirkstall Road", "Morgan Hale", "", "Morgan.Hale@Drarario.example");
            Next(app);
            await app.WaitFor<ReturnProjectListView>();
        }

        [Fact]
        public async Task Photos_AreLimitedToThreeAnOrder()
        {
            using var app = await LoggedOn();
            await OpenIndirectOrder(app, "PO-990201");
            // A third photo reaches the limit and warns at capture. A further tap with none queued
            // warns again in the upload wording, and only three rows are stored.
            await TakePhotos(app, 3, "Capture", "Yes", "Yes");
            await AppDriver.Until(() => app.Output.Contains("[alert] Warning: You have reached maximum allowed images to capture."));
            await TakePhotos(app, 0);
            await AppDriver.Until(() => app.Output.Contains("[alert] Warning: You have reached maximum allowed images to capture/upload."));
            Press(app, "Upload Photos", "Yes");
            await app.WaitFor<IndirectReturnView>();
            Assert.Equal(3, Db.GetList<ProjectImageData>(x => x.CustomerOrder == "PO-990201").Count);
        }

        [Fact]
        public async Task ReturnWithoutPhotos_AsksFirst()
        {
            using var app = await LoggedOn();
            var form = await OpenReturnForm(app);
            Fill(form, "Unit 2, Kirkstall Road", "Morgan Hale", "", "");
            Next(app);
            await app.WaitFor<ReturnProjectListView>();
            // No to the no-photos warning stops the request, and no form row is written.
            Press(app, "Request Return", "No");
            await AppDriver.Until(() => app.Output.Contains("[alert] Warning: Are you sure you don't want to upload any pictures? [Yes | No] -> No"));
            Assert.Empty(Db.GetList<ReturnOrderForm>());

            // Two Yes answers get through the dialogs; one form is stored and no image rows.
            Press(app, "Request Return", "Yes", "Yes");
            await app.WaitFor<ReturnView>();
            Assert.Single(Db.GetList<ReturnOrderForm>());
            Assert.Empty(Db.GetList<ProjectImageData>());
        }
    }
}
