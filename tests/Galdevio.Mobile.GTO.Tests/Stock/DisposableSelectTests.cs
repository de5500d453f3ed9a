/*
 * Checks the page that chooses between disposable cylinders sharing a number. It pushes the page
 * onto a navigation stack above an opener page, selects one group in its list as a tap would, then
 * reads the result from the page's view model.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Galdevio.Mobile.GTO.Models.Stock;
using Galdevio.Mobile.GTO.Tests.UI;
using Galdevio.Mobile.GTO.UserControls;
using Galdevio.Mobile.GTO.Views.Stock;
using Xamarin.Forms;
using Xunit;

namespace Galdevio.Mobile.GTO.Tests.Stock
{
    // The choice between cylinders sharing a number: the opener reads the one tapped from the page's typed BindingContext.
    [Collection("UI")]
    public class DisposableSelectTests
    {
        [Fact]
        public async Task TheTappedCylinderIsChosenAndThePageCloses() => await TestApp.OnMainThread(async () =>
        {
            // A TestApp makes Application.Current with the theme and styles, which the page's
            // templates look up.
            var app = new TestApp();
            var opener = new ContentPage();
            var nav = new NavigationPage(opener);
            app.MainPage = nav;
            var mine = new CylinderGroup { CylinderNumber = "D1", Location = "ENG ONE", Quantity = 2, IsDisposable = true };
            var atSite = new CylinderGroup { CylinderNumber = "D1", Location = "ACME - MAIN ST", Quantity = 1, IsDisposable = true };

            var page = new DisposableSelectView("Cylinder Stock", new List<CylinderGroup> { mine, atSite }, null);
            await nav.PushAsync(page);
            // The list is grouped by Location in the order the groups were passed, so the two
            // groups sharing "D1" stay apart.
            Assert.Equal(new[] { "ENG ONE", "ACME - MAIN ST" }, page.BindingContext.DisposableList.Select(g => g.Key));

            var list = ((StackLayout)page.Content).Children.OfType<CollapsibleListView>().Single();
            // Setting SelectedItem raises the list's selection as a tap would.
            list.SelectedItem = atSite;

            Assert.Same(atSite, page.BindingContext.ItemChosen);
            // The page pops itself once the choice is made, which leaves the opener on top again.
            Assert.Same(opener, nav.CurrentPage);
        });
    }
}
