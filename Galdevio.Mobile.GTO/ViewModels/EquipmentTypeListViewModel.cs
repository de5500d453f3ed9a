/*
 * Loads equipment types from GTO.Database, drops those whose ServerID is 0 or 43, sorts them by
 * Initial then name, groups them under the upper-cased Initial, and shows the groups through
 * EquipmentTypeList after passing them through Utility.CollapseUnCollapseHeader with
 * ListGroupCollapseMode. InitModels must run first: it builds the list and subscribes to a refresh
 * message that rebuilds it. Searches filter the cached types by a case-insensitive name substring,
 * and a blank search restores the unfiltered groups. Tapping a group header reloads from the
 * database and reapplies the current search term. Tapping an item sends it through MessagingCenter
 * using the constructor's targets, then pops the page.
 */
using Galdevio.Mobile.GTO.Data.Models.StaticTables;
using Galdevio.Mobile.GTO.Helpers;
using Galdevio.Mobile.GTO.Interfaces;
using Galdevio.Mobile.GTO.Interfaces.ViewModels;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace Galdevio.Mobile.GTO.ViewModels
{
    public class EquipmentTypeListViewModel : BaseViewModel, IBaseViewModel
    {
        private string returnTarget;
        private string propTarget;
        /// <summary>
        /// Set only in Subscribe, so Unsubscribe matches the subscription only after Subscribe has
        /// run.
        /// </summary>
        private string RefreshMessage;

        private IGTO GTO;
        private ObservableCollection<Grouping<string, EquipmentType>> _equipmentTypeList = new ObservableCollection<Grouping<string, EquipmentType>>();
        private ICommand _itemClicked;
        private ICommand _groupHeaderTapped;
        private ICommand _searchCommand;
        private List<Grouping<string, EquipmentType>> _filteredEquipmentTypeList = new List<Grouping<string, EquipmentType>>();
        /// <summary>
        /// Kept so a blank search can restore the full grouping without querying the database
        /// again.
        /// </summary>
        private List<Grouping<string, EquipmentType>> _unfiliteredEquipmentTypeList = new List<Grouping<string, EquipmentType>>();

        private List<EquipmentType> _equipmentTypes = new List<EquipmentType>();

        /// <summary>
        /// Holds the last non-blank search text, or empty; GroupHeaderTapped reapplies it so a
        /// header tap does not drop the filter.
        /// </summary>
        private string serachTerm = string.Empty;

        public EquipmentTypeListViewModel(string modelTarget, string propertyTarget, IGTO gTO)
        {
            GTO = gTO;
            this.returnTarget = modelTarget;
            this.propTarget = propertyTarget;
        }

        public async Task InitModels()
        {
            IsBusy = true;
            RebindList();
            Subscribe();
            IsBusy = false;
        }

        private void Subscribe()
        {
            // A top page of type ListPage gives "RefreshListPage"; if Navigation or its stack is
            // null, the name is just "Refresh".
            RefreshMessage = "Refresh" + Navigation?.NavigationStack?.LastOrDefault()?.GetType()?.Name;
            MessagingCenter.Subscribe<object>(this, RefreshMessage, (sender) =>
            {
                // The rebind replaces a bound collection, so it is marshalled to the UI thread
                // whatever thread sent the message.
                Device.BeginInvokeOnMainThread(() =>
                {
                    IsBusy = true;
                    RebindList();
                    IsBusy = false;
                });
            });
        }

        public void Unsubscribe()
        {
            MessagingCenter.Unsubscribe<object>(this, RefreshMessage);
        }

        private void RebindList()
        {
            //Get initial equipment types from the database
            _equipmentTypes = GTO.Database.GetList<EquipmentType>();
            //Order and filter the equipment types
            _equipmentTypes = _equipmentTypes?.Where(e => (new[] { 0, 43 }).All(x => x != e.ServerID)).OrderBy(e => e.EquipmentTypeName).ToList();
            _unfiliteredEquipmentTypeList = Group(Order(_equipmentTypes));
            ResetEquipmentTypeList(_unfiliteredEquipmentTypeList);
        }

        /// <summary>
        /// Sorting by Initial first makes GroupBy, which keeps first-seen order, emit the groups
        /// alphabetically.
        /// </summary>
        private IEnumerable<EquipmentType> Order(IEnumerable<EquipmentType> data) => data.OrderBy(e => e.Initial).ThenBy(e => e.EquipmentTypeName);

        /// <summary>
        /// Keys are upper-cased, so initials "c" and "C" share one group; Crane, Drill and
        /// Compressor give C (Compressor, Crane) and D (Drill), with the count passed alongside.
        /// </summary>
        private List<Grouping<string, EquipmentType>> Group(IEnumerable<EquipmentType> data) =>
                   data.GroupBy(x => x.Initial.ToUpperInvariant()).Select(x => new Grouping<string, EquipmentType>(x.Key, x, x.Count(), "")).ToList();

        /// <summary>
        /// As an async void method, callers return before EquipmentTypeList is assigned.
        /// </summary>
        private async void ResetEquipmentTypeList(List<Grouping<string, EquipmentType>> list)
        {
            //Collapse/Uncollapse headers according to the choise in the settings.
            EquipmentTypeList = await Utility.CollapseUnCollapseHeader<string, EquipmentType>(list, ListGroupCollapseMode, null, null);
        }
        public ObservableCollection<Grouping<string, EquipmentType>> EquipmentTypeList
        {
            get { return _equipmentTypeList; }
            set
            {
                SetProperty(ref _equipmentTypeList, value);
            }
        }

        public ICommand ItemClicked => _itemClicked ?? (_itemClicked = new Command<EquipmentType>(async (item) =>
        {
            // Returns before touching IsBusy, so a blocked tap changes nothing.
            if (ListSelectionBlocked) { return; }
            IsBusy = true;
            // returnTarget is the message name and propTarget its argument, with the chosen item
            // as sender, so whoever subscribed under returnTarget receives the item.
            MessagingCenter.Send(item, returnTarget, propTarget);
            await Navigation.PopAsync();
            ResetListSelectionMode();
            IsBusy = false;
        }));

        public ICommand GroupHeaderTapped => _groupHeaderTapped ?? (_groupHeaderTapped = new Command<Grouping<string, EquipmentType>>(async (comandObj) =>
        {
            IsBusy = true;
            //Update the data in the lists using the latest information in the database.
            _equipmentTypes = GTO.Database.GetList<EquipmentType>();
            //Order and filter the equipment types
            _equipmentTypes = _equipmentTypes?.Where(e => (new[] { 0, 43 }).All(x => x != e.ServerID)).OrderBy(e => e.EquipmentTypeName).ToList();
            // With the term "dr", only names containing "DR" after upper-casing, such as Drill,
            // are kept.
            var headerItems = string.IsNullOrWhiteSpace(serachTerm) ? _equipmentTypes : _equipmentTypes.Where(n => n.EquipmentTypeName.ToUpperInvariant().Contains(serachTerm.ToUpperInvariant())).ToList();
            // The tapped group and current list are passed so the helper can toggle that group
            // against the list already shown.
            EquipmentTypeList = await Utility.CollapseUnCollapseHeader<string, EquipmentType>(Group(Order(headerItems)), ListGroupCollapseMode, comandObj, EquipmentTypeList);
            IsBusy = false;
        }));

        public ICommand SearchCommand => _searchCommand ?? (_searchCommand =  new Command<string>(async (text) =>
        {
            IsBusy = true;
            await Search(text);
            IsBusy = false;
        }));

        public async Task Search(string text)
        {
            if (!string.IsNullOrWhiteSpace(text))
            {
                serachTerm = text;
                IEnumerable<EquipmentType> filteredItems = null;
                // Filters the types cached by the last load or header tap; the database is not
                // read again.
                filteredItems = _equipmentTypes.Where(n => n.EquipmentTypeName.ToUpperInvariant().Contains(text.ToUpperInvariant()));
                _filteredEquipmentTypeList = Group(Order(filteredItems));
                ResetEquipmentTypeList(_filteredEquipmentTypeList);
            }
            else
            {
                serachTerm = string.Empty;
                ResetEquipmentTypeList(_unfiliteredEquipmentTypeList);
            }
        }
    }
}
