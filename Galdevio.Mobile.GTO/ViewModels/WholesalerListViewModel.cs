/*
 * Backs a wholesaler picker. InitModels reads all wholesaler rows once into a cached list, and
 * each text from the search command rebuilds the bound grouped collection from that cache. Tapping
 * a wholesaler sends it through MessagingCenter, with returnTarget as the message and propTarget
 * as the argument, and then pops the page. The opening page's view model must already be
 * subscribed to that message.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Galdevio.Mobile.GTO.Data.Models.StaticTables;
using Galdevio.Mobile.GTO.Interfaces;
using Galdevio.Mobile.GTO.Interfaces.ViewModels;
using Xamarin.Forms;

namespace Galdevio.Mobile.GTO.ViewModels
{
    /// <summary>
    /// The wholesaler picker: wholesalers by initial, searched by name; the one tapped is sent to the opener's view model
    /// (message modelTarget, with the name of the property to set) and the page closes.
    /// </summary>
    public class WholesalerListViewModel : BaseViewModel, IBaseViewModel
    {
        private readonly string returnTarget;
        private readonly string propTarget;
        private readonly IGTO GTO;
        /// <summary>
        /// The cache that Search works on. Before InitModels fills it, any search shows nothing.
        /// </summary>
        private List<Wholesaler> wholesalers = new List<Wholesaler>();

        public WholesalerListViewModel(string modelTarget, string propertyTarget, IGTO gTO)
        {
            GTO = gTO;
            returnTarget = modelTarget;
            propTarget = propertyTarget;
        }

        private ObservableCollection<IGrouping<string, Wholesaler>> _wholesalerList;
        public ObservableCollection<IGrouping<string, Wholesaler>> WholesalerList
        {
            get => _wholesalerList;
            set => SetProperty(ref _wholesalerList, value);
        }

        private Wholesaler _selectedItem;
        public Wholesaler SelectedItem
        {
            get => _selectedItem;
            set => SetProperty(ref _selectedItem, value);
        }

        public Task InitModels()
        {
            wholesalers = GTO.Database.GetList<Wholesaler>();
            Search(string.Empty);
            return Task.CompletedTask;
        }

        public void Unsubscribe()
        {
        }

        /// <summary>
        /// Whitespace or null text keeps every wholesaler. Any other text is trimmed and matched as
        /// a case-insensitive substring, so "  ab" finds "Abbott" and "Tabor". Ordering by name
        /// before grouping sorts the members of each group by name. It also orders the groups by
        /// where their first member falls.
        /// </summary>
        private void Search(string text)
        {
            WholesalerList = new ObservableCollection<IGrouping<string, Wholesaler>>(wholesalers
                .Where(x => string.IsNullOrWhiteSpace(text) || x.WholesalerName.IndexOf(text.Trim(), StringComparison.OrdinalIgnoreCase) >= 0)
                .OrderBy(x => x.WholesalerName)
                .GroupBy(x => x.Initial.ToUpperInvariant()));
        }

        private ICommand _itemClicked;
        private ICommand _searchCommand;

        public ICommand ItemClicked => _itemClicked ?? (_itemClicked = new Command<Wholesaler>(async item =>
        {
            // Returning here on a null or blocked tap means no message is sent and the page is not
            // popped.
            if (ListSelectionBlocked || item == null)
            {
                return;
            }

            // The message goes out before the pop, so the subscriber receives the wholesaler while
            // this page is still on the stack.
            MessagingCenter.Send(item, returnTarget, propTarget);
            await Navigation.PopAsync();
        }));

        public ICommand SearchCommand => _searchCommand ?? (_searchCommand = new Command<string>(Search));
    }
}
