/*
 * Checks CollapsibleListView against a view model that regroups the way the stock pages do.
 * InitModels and each header tap call Utility.CollapseUnCollapseHeader with a freshly built group
 * list, the collapse mode and, on a tap, the tapped group and the current Groups. The result is
 * set back on Groups, and the list, bound to "Groups", rebuilds its rows. The theory reads the
 * rows as headers and items in order after the first load and after each tap.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Galdevio.Mobile.GTO.Helpers;
using Galdevio.Mobile.GTO.UserControls;
using Galdevio.Mobile.GTO.ViewModels;
using Xamarin.Forms;
using Xunit;

namespace Galdevio.Mobile.GTO.Tests.UI
{
    // A grouped list as the stock pages build it: the view model regroups through Utility.CollapseUnCollapseHeader,
    // the person taps group headers.
    [Collection("UI")]
    public class CollapsibleListViewTests
    {
        sealed class StockViewModel : BaseViewModel
        {
            ObservableCollection<Grouping<string, string>> groups;

            /// <summary>
            /// SetProperty raises the change that makes the bound ItemsSource rebuild after each
            /// regroup.
            /// </summary>
            public ObservableCollection<Grouping<string, string>> Groups { get => groups; set => SetProperty(ref groups, value); }

            /// <summary>
            /// A tap passes the tapped group and the groups now shown, so the utility can tell
            /// which groups are open and toggle only that one.
            /// </summary>
            public ICommand GroupHeaderTapped => new Command<Grouping<string, string>>(async group =>
                Groups = await Utility.CollapseUnCollapseHeader(Group(), ListGroupCollapseMode, group, Groups));

            public async Task InitModels() => Groups = await Utility.CollapseUnCollapseHeader(Group(), ListGroupCollapseMode);

            /// <summary>
            /// A new list on each call gives the utility full groups to rebuild from, whatever the
            /// shown Groups have collapsed.
            /// </summary>
            static List<Grouping<string, string>> Group() => new List<Grouping<string, string>>
            {
                new Grouping<string, string>("A", new[] { "a1", "a2" }, 2),
                new Grouping<string, string>("B", new[] { "b1" }, 1),
                new Grouping<string, string>("C", new[] { "c1" }, 1),
            };
        }

        /// <summary>
        /// Flattens the list's cells into one string: a header cell shows its group key and an item
        /// cell its text, for example "A a1 a2 B C".
        /// </summary>
        static string Rows(ListView list) =>
            string.Join(" ", list.TemplatedItems.Select(c => c.BindingContext is Grouping<string, string> g ? g.Key : (string)c.BindingContext));

        static void TapHeader(ListView list, string key)
        {
            // The first cell with that group as its BindingContext is the header. The tap is sent
            // through the first gesture recognizer on its view.
            var header = (ViewCell)list.TemplatedItems.First(c => (c.BindingContext as Grouping<string, string>)?.Key == key);
            ((TapGestureRecognizer)header.View.GestureRecognizers[0]).SendTapped(header.View);
        }

        /// <summary>
        /// The second argument picks the header template with a camera, which must still toggle
        /// groups. AllExpanded, for example, opens all three, then tapping B closes only B and
        /// tapping A closes A.
        /// </summary>
        [Theory]
        [InlineData(GroupCollapseMode.FirstExpanded, false, "A a1 a2 B C", "A a1 a2 B b1 C", "A B b1 C")]
        [InlineData(GroupCollapseMode.AllExpanded, false, "A a1 a2 B b1 C c1", "A a1 a2 B C c1", "A B C c1")]
        [InlineData(GroupCollapseMode.AllCollapsed, false, "A B C", "A B b1 C", "A a1 a2 B b1 C")]
        [InlineData(GroupCollapseMode.FirstExpanded, true, "A a1 a2 B C", "A a1 a2 B b1 C", "A B b1 C")]
        public async Task Groups_open_per_mode_and_toggle_when_their_header_is_tapped(GroupCollapseMode mode, bool cameraHeader,
            string opened, string afterTappingB, string afterTappingA) => await TestApp.OnMainThread(async () =>
        {
            new TestApp();
            var viewModel = new StockViewModel { ListGroupCollapseMode = mode };
            // RecycleElement reuses cells, so the rows must follow each new Groups value and not
            // keep stale cells.
            var list = new CollapsibleListView(ListViewCachingStrategy.RecycleElement);
            if (cameraHeader)
                list.GroupHeaderTemplate = (DataTemplate)Application.Current.Resources["collapsibleListGroupHeaderTemplateWithCamera"];
            list.SetBinding(ListView.ItemsSourceProperty, "Groups");
            new ContentPage { Content = list, BindingContext = viewModel };

            await viewModel.InitModels();
            Assert.Equal(opened, Rows(list));

            TapHeader(list, "B");
            Assert.Equal(afterTappingB, Rows(list));

            TapHeader(list, "A");
            Assert.Equal(afterTappingA, Rows(list));
        });
    }
}
