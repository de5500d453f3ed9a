/*
 * UI tests that drive the logged-on app through AppDriver. The help test taps the landing page's
 * help tile, or the help icon on a page's connection bar, then waits for the Web page. It checks
 * the address that page loads against a pattern built for each topic and pops back. The voucher
 * tests open the voucher list from the landing tile and read its collapsible list as group
 * headings with counts, or voucher codes. They also tap the Valid header to show that group's
 * voucher, and check that a logon without voucher permission sees no tile.
 */
using System.Linq;
using System.Threading.Tasks;
using Galdevio.Mobile.GTO.Data.Models;
using Galdevio.Mobile.GTO.Helpers;
using Galdevio.Mobile.GTO.Pages.Web;
using Galdevio.Mobile.GTO.Tests.App;
using Galdevio.Mobile.GTO.UserControls;
using Galdevio.Mobile.GTO.Views;
using Galdevio.Mobile.GTO.Views.Customer;
using Galdevio.Mobile.GTO.Views.Logon;
using Galdevio.Mobile.GTO.Views.Stock;
using Xamarin.Forms;
using Xunit;

namespace Galdevio.Mobile.GTO.Tests.ProductInfo
{
    /// <summary>Help from the landing page and the pages' help icons; the engineer's vouchers.</summary>
    [Collection("App")]
    public class HelpAndVoucherTests
    {
        /// <summary>Taps the help icon on the page's connection bar, or the landing's help tile, and reads the address the help page loads.</summary>
        static async Task<string> Help(AppDriver app)
        {
            // On the landing page the help Button is clicked and the lambda returns early. On any
            // other page the icon is looked for only inside the page's XConnectionStatus bar.
            AppDriver.Ui(() =>
            {
                if (app.CurrentPage is LandingView) { ((LandingView)app.CurrentPage).FindByName<Button>("help").SendClicked(); return; }
                // Single throws unless the bar holds exactly one label with that glyph, so a page
                // with no help icon, or with two, fails here.
                var icon = AppDriver.Descendants(app.CurrentPage).OfType<XConnectionStatus>().SelectMany(AppDriver.Descendants).OfType<Label>().Single(l => l.Text == "\uf059");
                ((TapGestureRecognizer)icon.GestureRecognizers[0]).SendTapped(icon);
            });
            // The WebView is read only once the Web page is current.
            var web = await app.WaitFor<Web>();
            var url = AppDriver.Ui(() => AppDriver.Descendants(web).OfType<WebView>().Single().CurrentUrl);
            // The app's output log must hold the same address behind the "[web view] " prefix,
            // which ties what the page shows to what the app logged.
            Assert.Contains("[web view] " + url, app.Output);
            // Popping the help page returns the caller to the page it started from.
            await AppDriver.Ui(() => app.Navigation.PopAsync());
            return url;
        }

        /// <summary>
        /// The pattern is anchored at both ends and the topic is inserted unescaped, so a topic
        /// must hold no regex metacharacters. The last part accepts any 36 hex digits or hyphens, a
        /// value that varies from call to call.
        /// </summary>
        static string Address(string topic) =>
            @"^http://help\.product\.example/gtohelp/en/default\.html\?Topic=" + topic + @"&Platform=GTO_Android&Locale=1&[0-9a-f-]{36}$";

        [Fact]
        public async Task Help_FromTheLandingPage_AndAPagesHelpIcon_OpensThatTopicsAddress()
        {
            using var app = await AppDriver.LoggedOn();
            Assert.Matches(Address("Root"), await Help(app));

            app.Tap("customers");
            await app.WaitFor<CustomerListView>();
            Assert.Matches(Address("Customer_CustomerList"), await Help(app));
            // The customer list is popped as well, so the landing page's productInfo tile is on
            // screen for the next tap.
            await AppDriver.Ui(() => app.Navigation.PopAsync());

            app.Tap("productInfo");
            await app.WaitFor<ProductView>();
            Assert.Matches(Address("GWP_Calculator"), await Help(app));
        }

        [Fact]
        public async Task Vouchers_AreGroupedAwaitingPayment_Expired_Valid_ByTheirExpiryDate()
        {
            using var app = await AppDriver.LoggedOn();
            var landing = (LandingView)app.CurrentPage;
            // The vouchers tile is waited for until visible because tapping it before it shows
            // would not open the list.
            await AppDriver.Until(() => landing.FindByName<Button>("vouchers").IsVisible);
            app.Tap("vouchers");
            var page = await app.WaitFor<VoucherListView>();
            var list = AppDriver.Ui(() => AppDriver.Descendants(page).OfType<CollapsibleListView>().Single());
            // A cell bound to a Grouping adds its KeyWithCount heading; any other cell is cast to
            // Voucher and adds its code. For example, one open group with one voucher gives
            // "Heading ( 1 ) | CODE".
            string Rows() => string.Join(" | ", list.TemplatedItems.Select(c => c.BindingContext is Grouping<string, Voucher> g ? g.KeyWithCount : ((Voucher)c.BindingContext).VoucherCode));

            await AppDriver.Until(() => list.TemplatedItems.Count > 0);
            // Only Awaiting Payment lists its voucher; Expired and Valid show just their headings
            // with counts, closed.
            Assert.Equal("Awaiting Payment ( 1 ) | RFG-2025-0150 | Expired ( 1 ) | Valid ( 1 )", AppDriver.Ui(Rows));

            AppDriver.Ui(() =>
            {
                // Tapping the Valid header's first gesture recognizer opens it; the wait below
                // passes once its voucher code joins the rows.
                var header = (ViewCell)list.TemplatedItems.First(c => (c.BindingContext as Grouping<string, Voucher>)?.Key == "Valid");
                ((TapGestureRecognizer)header.View.GestureRecognizers[0]).SendTapped(header.View);
            });
            await AppDriver.Until(() => Rows().Contains("RFG-2025-0001"));
        }

        [Fact]
        public async Task TheVoucherTile_IsHiddenWithoutTheVoucherPermission()
        {
            // Waiting for the jobs tile lets the landing page finish showing its tiles first, so a
            // vouchers tile that simply had not appeared yet cannot make the assertion pass.
            using var app = await AppDriver.LoggedOn("external", "External#1");
            var landing = (LandingView)app.CurrentPage;
            await AppDriver.Until(() => landing.FindByName<Button>("jobs").IsVisible);
            Assert.False(AppDriver.Ui(() => landing.FindByName<Button>("vouchers").IsVisible));
        }
    }
}
