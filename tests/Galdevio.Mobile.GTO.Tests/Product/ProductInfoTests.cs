/*
 * Tests for the product page's GWP calculator, reached from the landing page's productInfo tile.
 * Open waits until the searchable drop-down's list has items. A product is picked either in that
 * drop-down or on a separate grouped product list page. Calculate writes the charge into the first
 * editable entry, and Read collects the calculator's entries by placeholder as tonnes CO2e, then
 * leak-check interval without and with fixed detection. Favourites are checked both in the list
 * order and in the logon database.
 */
using System.Linq;
using System.Threading.Tasks;
using CommonServiceLocator;
using Galdevio.Mobile.GTO.Interfaces;
using Galdevio.Mobile.GTO.Tests.App;
using Galdevio.Mobile.GTO.UserControls;
using Galdevio.Mobile.GTO.Views.Logon;
using Galdevio.Mobile.GTO.Views.Stock;
using Galdevio.Mobile.Locale;
using Xamarin.Forms;
using Xunit;
using ProductRow = Galdevio.Mobile.GTO.Data.Models.StaticTables.Product;

namespace Galdevio.Mobile.GTO.Tests.ProductInfo
{
    /// <summary>Product information and the GWP / leak-check calculator, from the landing page.</summary>
    [Collection("App")]
    public class ProductInfoTests
    {
        /// <summary>
        /// The expected interval texts exactly as the calculator shows them, with NA for charges
        /// below the lowest band.
        /// </summary>
        const string NA = "N/A", M3 = "Every 3 months", M6 = "Every 6 months", M12 = "Every 12 months", M24 = "Every 24 months";

        static async Task<ProductView> Open(AppDriver app)
        {
            app.Tap("productInfo");
            var page = await app.WaitFor<ProductView>();
            // ItemsSource can be null before loading; comparing with true counts null as not
            // ready.
            await AppDriver.Until(() => DropDownList(page).ItemsSource?.Cast<object>().Any() == true);
            return page;
        }

        static SearchableDropDown DropDown(Page page) => AppDriver.Descendants(page).OfType<SearchableDropDown>().Single();

        static ListView DropDownList(Page page) => AppDriver.Descendants(DropDown(page)).OfType<ListView>().Single();

        /// <summary>
        /// Keeps the drop-down's order, so the first element shows which product is listed first.
        /// </summary>
        static ProductRow[] Listed(Page page) =>
            AppDriver.Ui(() => DropDownList(page).ItemsSource.Cast<ProductRow>().ToArray());

        /// <summary>Opens the drop-down (a tap on it) and picks the product of that name.</summary>
        static void PickInDropDown(Page page, string name) => AppDriver.Ui(() =>
        {
            // Tapping the first label opens the drop-down before its list's SelectedItem is set.
            // Single throws if no product, or more than one, has that name.
            var display = AppDriver.Descendants(DropDown(page)).OfType<Label>().First();
            ((TapGestureRecognizer)display.GestureRecognizers[0]).SendTapped(display);
            var list = DropDownList(page);
            list.SelectedItem = list.ItemsSource.Cast<ProductRow>().Single(p => p.ProductName == name);
        });

        /// <summary>
        /// The calculator's result entries are read-only, so the first editable DismissableEntry is
        /// the charge.
        /// </summary>
        static Entry Charge(Page page) => AppDriver.Descendants(page).OfType<DismissableEntry>().First(e => !e.IsReadOnly);

        /// <summary>Types the charge and reads the calculator: tonnes CO2e, leak checks without and with fixed detection.</summary>
        static string[] Calculate(ProductView page, string charge)
        {
            // Read follows without any wait, so the results are whatever the text change has
            // produced by then.
            AppDriver.Ui(() => Charge(page).Text = charge);
            return Read(page);
        }

        static string[] Read(ProductView page) => AppDriver.Ui(() =>
        {
            // Entries are keyed by placeholder from AppResources, so the lookup follows the
            // resource texts. ToDictionary throws if two entries share a placeholder.
            var fields = page.FindByName<GWPCalculator>("gwpCalculator").Children.OfType<Entry>().ToDictionary(e => e.Placeholder, e => e.Text);
            return new[]
            {
                fields[AppResources.UserControls_GWPCalculator_RequirementsCO2Equivalent],
                fields[AppResources.UserControls_GWPCalculator_RequirementsWithoutLeakDetection],
                fields[AppResources.UserControls_GWPCalculator_RequirementsWithLeakDetection],
            };
        });

        [Fact]
        public async Task PickAProductFromTheList_EnterACharge_ShowsTheTonnesAndLeakCheckIntervals()
        {
            using var app = await AppDriver.LoggedOn();
            var page = await Open(app);
            Assert.Equal("Amount (kg)", AppDriver.Ui(() => Charge(page).Placeholder));
            // With no product picked yet, a charge of 10 leaves all three results empty.
            Assert.Equal(new[] { "", "", "" }, Calculate(page, "10"));
            AppDriver.Ui(() =>
            {
                // The icon is found by its glyph text; tapping it opens the separate
                // ProductListView.
                var icon = AppDriver.Descendants(page).OfType<Label>().Single(l => l.Text == "\uf03a");
                ((TapGestureRecognizer)icon.GestureRecognizers[0]).SendTapped(icon);
            });
            var picker = await app.WaitFor<ProductListView>();
            await AppDriver.Until(() => AppDriver.Descendants(picker).OfType<ListView>().Single().ItemsSource != null);
            AppDriver.Ui(() =>
            {
                var list = AppDriver.Descendants(picker).OfType<ListView>().Single();
                // That page's items are groupings, so they are flattened to find R404A.
                list.SelectedItem = list.ItemsSource.Cast<IGrouping<string, ProductRow>>().SelectMany(g => g).Single(p => p.ProductName == "R404A");
            });
            await app.WaitFor<ProductView>();
            // Back on the product page the charge of 10 typed earlier still applies. 39.22 t
            // corresponds to 10 kg × 3922 / 1000, which falls in the 5–50 t band of 12 and 24
            // months.
            await AppDriver.Until(() => DropDown(page).DisplayText == "R404A");
            Assert.Equal(new[] { "39.22", M12, M24 }, Read(page));
        }

        [Fact]
        public async Task AFavouriteProduct_IsKeptForTheEngineer_AndListedFirst()
        {
            using var app = await AppDriver.LoggedOn();
            var page = await Open(app);
            AppDriver.Ui(() =>
            {
                var list = DropDownList(page);
                var row = list.TemplatedItems.Single(c => ((ProductRow)c.BindingContext).ProductName == "R22");
                // Invoking the swipe item on the R22 row is what marks it as favourite.
                AppDriver.Descendants(row).OfType<SwipeItemView>().Single().OnInvoked();
            });
            var gto = ServiceLocator.Current.GetInstance<IGTO>();
            // Null when no favourites record exists for the product type.
            async Task<string> Saved() => (await gto.LogonDatabase.GetFavoriteItems(typeof(ProductRow), gto))?.FavouriteItems;
            // Polls at most 200 times, 50 ms apart (about 10 s), until the stored value is "12";
            // the assertion then reports what was stored.
            for (var i = 0; i < 200 && await Saved() != "12"; i++) await Task.Delay(50);
            Assert.Equal("12", await Saved());

            await AppDriver.Ui(() => app.Navigation.PopAsync());
            await app.WaitFor<LandingView>();
            // Reopening the page reloads the list, so the order reflects the saved favourite.
            page = await Open(app);
            var listed = Listed(page);
            Assert.Equal("R22", listed[0].ProductName);
            Assert.Equal(new[] { "R22" }, listed.Where(p => p.IsFavourite).Select(p => p.ProductName));

            AppDriver.Ui(() => Charge(page).Text = "3");
            PickInDropDown(page, "R22");
            // 3 kg of R22 gives 5.43 t (3 × 1810 / 1000), which is again in the 12/24-month band.
            Assert.Equal(new[] { "5.43", M12, M24 }, Calculate(page, "3"));
        }

        [Fact]
        public async Task LeakCheckBands_FollowTheTonnesCO2Equivalent_WithAndWithoutFixedDetection()
        {
            using var app = await AppDriver.LoggedOn();
            var page = await Open(app);
            // Bands are decided on the unrounded tonnes: 1249 kg × 4 = 4.996 t shows as "5" but
            // stays below 5 t, hence N/A. Likewise 12499 kg (49.996 t) and 124999 kg (499.996 t)
            // stay in the lower band.
            PickInDropDown(page, "R1234yf"); // GWP 4: 1250 kg is 5 t
            Assert.Equal(new[] { "5", NA, NA }, Calculate(page, "1249"));
            Assert.Equal(new[] { "5", M12, M24 }, Calculate(page, "1250"));
            Assert.Equal(new[] { "50", M12, M24 }, Calculate(page, "12499"));
            // Thresholds: from 5 t every 12/24 months, from 50 t every 6/12, from 500 t every 3/6.
            Assert.Equal(new[] { "50", M6, M12 }, Calculate(page, "12500"));
            Assert.Equal(new[] { "500", M6, M12 }, Calculate(page, "124999"));
            Assert.Equal(new[] { "500", M3, M6 }, Calculate(page, "125000"));
        }

        [Fact]
        public async Task InRegion4_TheChargeIsInPounds_AndConvertedToKilograms()
        {
            // The "imperial" logon has no voucher tile and enters charges in pounds.
            using var app = await AppDriver.LoggedOn("imperial", "Imperial#1");
            var landing = (LandingView)app.CurrentPage;
            await AppDriver.Until(() => landing.FindByName<Button>("jobs").IsVisible);
            Assert.False(AppDriver.Ui(() => landing.FindByName<Button>("vouchers").IsVisible));

            var page = await Open(app);
            PickInDropDown(page, "R404A");
            Assert.Equal("Amount (lb)", AppDriver.Ui(() => Charge(page).Placeholder));
            // 22.0462 lb is about 10 kg, so R404A gives the same 39.22 t as 10 kg did in the first
            // test.
            Assert.Equal(new[] { "39.22", M12, M24 }, Calculate(page, "22.0462"));
        }
    }
}
