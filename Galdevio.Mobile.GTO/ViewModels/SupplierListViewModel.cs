/*
 * Backs a supplier picker. InitModels loads every supplier row once into a cached list, and Search
 * rebuilds the bound grouped collection from that cache for each text the search command passes. A
 * tap sends the chosen supplier through MessagingCenter, with returnTarget as the message and
 * propTarget as the argument, and then pops the page. The opener must therefore subscribe to that
 * message before it pushes this page.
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
    /// The supplier picker: suppliers by initial, searched by name; the one tapped is sent to the opener's view model
    /// (message modelTarget, with the name of the property to set) and the page closes.
    /// </summary>
    public class SupplierListViewModel : BaseViewModel, IBaseViewModel
    {
        private readonly string returnTarget;
        private readonly string propTarget;
        private readonly IGTO GTO;
        /// <summary>
        /// Search filters this cache rather than querying the database on each keystroke. It stays
        /// empty until InitModels runs, so a search before then yields an empty list.
        /// </summary>
        private List<Supplier> suppliers = new List<Supplier>();

        public SupplierListViewModel(string modelTarget, string propertyTarget, IGTO gTO)
        {
            GTO = gTO;
            returnTarget = modelTarget;
            propTarget = propertyTarget;
        }

        private ObservableCollection<IGrouping<string, Supplier>> _supplierList;
        public ObservableCollection<IGrouping<string, Supplier>> SupplierList
        {
            get => _supplierList;
            set => SetProperty(ref _supplierList, value);
        }

        private Supplier _selectedItem;
        public Supplier SelectedItem
        {
            get => _selectedItem;
            set => SetProperty(ref _selectedItem, value);
        }

        public Task InitModels()
        {
            suppliers = GTO.Database.GetList<Supplier>();
            Search(string.Empty);
            return Task.CompletedTask;
        }

        public void Unsubscribe()
        {
        }

        /// <summary>
        /// Null or blank text keeps every supplier. Otherwise the trimmed text must occur anywhere
        /// in the name, ignoring case, so " ab " matches "Cabot". Sorting before grouping keeps
        /// names in order within each group. It also orders the groups by their first name.
        /// </summary>
        private void Search(string text)
        {
            SupplierList = new ObservableCollection<IGrouping<string, Supplier>>(suppliers
                .Where(x => string.IsNullOrWhiteSpace(text) || x.SupplierName.IndexOf(text.Trim(), StringComparison.OrdinalIgnoreCase) >= 0)
                .OrderBy(x => x.SupplierName)
                .GroupBy(x => x.Initial.ToUpperInvariant()));
        }

        private ICommand _itemClicked;
        private ICommand _searchCommand;

        public ICommand ItemClicked => _itemClicked ?? (_itemClicked = new Command<Supplier>(async item =>
        {
            // A null or blocked tap returns before sending, so the opener gets nothing and the
            // page stays open.
            if (ListSelectionBlocked || item == null)
            {
                return;
            }

            // Sending comes before the pop, so the opener's subscriber has the supplier before
            // this page closes.
            MessagingCenter.Send(item, returnTarget, propTarget);
            await Navigation.PopAsync();
        }));

        public ICommand SearchCommand => _searchCommand ?? (_searchCommand = new Command<string>(Search));
    }
}
