/*
 * Checks the two list behaviours against a small view model whose commands record their arguments.
 * EventToCommandBehavior turns a ListView's ItemSelected into the page's ItemClicked command,
 * using the app's SelectedItemConverter to pull out the item. SearchBarTextChangedBehavior runs
 * the bar's SearchCommand on each change to its text.
 */
using System.Collections.Generic;
using System.Windows.Input;
using Galdevio.Mobile.GTO.Behaviors;
using Xamarin.Forms;
using Xunit;

namespace Galdevio.Mobile.GTO.Tests.UI
{
    [Collection("UI")]
    public class BehaviorTests
    {
        sealed class ListViewModel
        {
            public List<object> Clicked { get; } = new List<object>();
            public List<string> Searched { get; } = new List<string>();
            /// <summary>
            /// Each get builds a new Command, but they all add to the same Clicked list, so what
            /// gets recorded does not depend on the instance.
            /// </summary>
            public ICommand ItemClicked => new Command<string>(item => Clicked.Add(item));
            public ICommand SearchCommand => new Command<string>(text => Searched.Add(text));
        }

        [Fact]
        public void EventToCommandBehavior_runs_the_pages_command_with_the_converted_event_argument()
        {
            // A TestApp must exist before Application.Current.Resources can supply the converter.
            new TestApp();
            var list = new ListView { ItemsSource = new[] { "R404A", "R410A" } };
            var behavior = new EventToCommandBehavior { Converter = (IValueConverter)Application.Current.Resources["SelectedItemConverter"] };
            behavior.SetValue(EventToCommandBehavior.EventNameProperty, "ItemSelected");
            // The Command is bound by path and resolved against the page's view model, which is
            // set as BindingContext below.
            behavior.SetBinding(EventToCommandBehavior.CommandProperty, "ItemClicked");
            list.Behaviors.Add(behavior);
            var viewModel = new ListViewModel();
            new ContentPage { Content = list, BindingContext = viewModel };

            // The tapped row raises ItemSelected with "R410A". The converter passes just that item
            // to the command.
            list.NotifyRowTapped("R410A");

            Assert.Equal(new object[] { "R410A" }, viewModel.Clicked);
        }

        [Fact]
        public void SearchBarTextChangedBehavior_runs_the_search_command_as_the_person_types()
        {
            var searchBar = new SearchBar();
            searchBar.SetBinding(SearchBar.SearchCommandProperty, "SearchCommand");
            searchBar.Behaviors.Add(new SearchBarTextChangedBehavior());
            var viewModel = new ListViewModel();
            searchBar.BindingContext = viewModel;

            searchBar.Text = "C";
            searchBar.Text = "CY1";
            // Clearing the text also runs the command, with an empty string, so a cleared search
            // can show the whole list again.
            searchBar.Text = string.Empty;

            Assert.Equal(new[] { "C", "CY1", string.Empty }, viewModel.Searched);
        }
    }
}
