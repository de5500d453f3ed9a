/*
 * Shows in-stock cylinder groups for the fleet view, grouped by location, with search and
 * collapsible group headers. InitModels loads rows through RebindStock, which caches them in
 * CylinderGroupList, groups them into _unfiltstockList and publishes them with ResetStockList. It
 * then subscribes to a refresh message whose handler repeats that load on the main thread. Search
 * filters the cached rows, while a header tap re-queries the database and reapplies the stored
 * search term. Every published list first passes through Filter, and currentSearchTerm decides
 * whether ResetStockList collapses headers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;

using Xamarin.Forms;

using Galdevio.Mobile.GTO.Models.Core;
using Galdevio.Mobile.GTO.Models.Stock;
using Galdevio.Mobile.GTO.Data.Models;
using Galdevio.Mobile.GTO.Interfaces;
using Galdevio.Mobile.GTO.Interfaces.ViewModels;
using Galdevio.Mobile.GTO.Data.Models.OtherTables;
using Galdevio.Mobile.GTO.Pages.Web;
using Galdevio.Mobile.GTO.Views.Stock;
using Galdevio.Mobile.GTO.Helpers;
using Galdevio.Mobile.Locale;
using System.Collections.ObjectModel;
using System.Threading.Tasks;

namespace Galdevio.Mobile.GTO.ViewModels 
{
	/// <summary>
    /// The Fleet Stock ViewModel.
    /// </summary>
    /// <seealso cref="Galdevio.Mobile.GTO.ViewModels.BaseViewModel" />
	public class FleetViewModel : BaseViewModel, IBaseViewModel
    {
        #region Commands
        private ICommand _groupHeaderTapped;
        private ICommand _searchCommand;
        #endregion

        /// <summary>
        /// The current refresh identify.
        /// </summary>
        string RefreshMessage;

        #region Private Properties
        private EngineerData edat;
        private IGTO _gto;
        /// <summary>
        /// Raw rows from the last RebindStock; Search filters this cache rather than the database,
        /// so a search only sees rows loaded by the last reload.
        /// </summary>
        private List<CylinderGroup> CylinderGroupList { get; set; }

        /// <summary>
        /// The engineer data.
        /// </summary>
        public EngineerData EngineerData
        {
            get { return edat; }
            set => SetProperty(ref edat, value);
        }

        ObservableCollection<Grouping<string, CylinderGroup>> _stockList = new ObservableCollection<Grouping<string, CylinderGroup>>();
        /// <summary>
        /// The stock list.
        /// </summary>
        public ObservableCollection<Grouping<string, CylinderGroup>> StockList
        {
            get { return _stockList; }
            set => SetProperty(ref _stockList, value);
        }

        /// <summary>
        /// _unfiltstockList holds the grouped result of the last reload and is reused when the
        /// search is cleared; _filtstockList holds the grouped search result. Filter trims both in
        /// place when they are published.
        /// </summary>
        List<Grouping<string, CylinderGroup>> _unfiltstockList = new List<Grouping<string, CylinderGroup>>();
        List<Grouping<string, CylinderGroup>> _filtstockList = new List<Grouping<string, CylinderGroup>>();
        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="FleetViewModel"/> class.
        /// </summary>
        /// <param name="gTO">The gto.</param>
        public FleetViewModel(IGTO gTO)
        {
            _gto = gTO;
            // Loads the first engineer record not marked deleted; Group compares each row's
            // EngineerKey to its ServerID, so this must be set before any grouping runs.
            EngineerData = _gto.Database.Get<EngineerData>(x => !x.Deleted);
        }

		/// <summary>
        /// Init the models.
        /// </summary>
        /// <returns></returns>
        public async Task InitModels()
        {
            IsBusy = true;

            RebindStock();

			// Subscribe runs after the first load and must come before Unsubscribe, which reuses
			// the message name built there.
			Subscribe();

            IsBusy = false;
        }

        /// <summary>
        /// Reloads the stock from the database and rebinds the list.
        /// </summary>
        private void RebindStock()
        {
            CylinderGroupList = _gto.Database.GetList<CylinderGroup>(VesselStockCore.ListOfFleetViewGroups_InStock_Query);
            _unfiltstockList = Group(CylinderGroupList);
            ResetStockList(_unfiltstockList);
        }

        List<Grouping<string, CylinderGroup>> Filter(List<Grouping<string, CylinderGroup>> data)
        {
            // Removes, from the list passed in, every location group whose items all have the
            // FleetVessel location type, then returns that same list. A group with at least one
            // other type stays whole, fleet rows included. For example, a group of three rows with
            // two FleetVessel rows is kept, but one where all three are FleetVessel is dropped.
            data.RemoveAll(z => z.Where(y => y.CurrentVesselStockLocationTypeKey == (int)LocationType.FleetVessel).Count() == z.Count);
            return data;

            
        }

        /// <summary>
        /// Gets or sets the search term so on rebind it will ait the search term
        /// </summary>
        string currentSearchTerm = string.Empty;

		/// <summary>
		/// Async void, so callers cannot await it and StockList may be set after they return. With
		/// no search term, the list goes through Utility.CollapseUnCollapseHeader with the current
		/// ListGroupCollapseMode and no tapped header. Search results are shown as they are.
		/// </summary>
		private async void ResetStockList(List<Grouping<string, CylinderGroup>> stockList)
        {
            var filteredList = Filter(stockList);

            if (string.IsNullOrWhiteSpace(currentSearchTerm))
            {
                StockList = await Utility.CollapseUnCollapseHeader(filteredList.ToList(), ListGroupCollapseMode, null, null);
            }
            else
            {
                StockList = new ObservableCollection<Grouping<string, CylinderGroup>>(filteredList);
            }

        }

        List<Grouping<string, CylinderGroup>> Group(IEnumerable<CylinderGroup> data)
        {
            // Puts rows whose EngineerKey matches the current engineer first, then IsEngineer
            // rows. The location equal to the stock page title, ignoring case, goes after the
            // other locations, then rows sort by location and upper-cased group name. GroupBy
            // keeps keys in order of first appearance, so a location holding one of the engineer's
            // own rows is listed ahead of all others.
            return data.OrderByDescending(x => x.EngineerKey == EngineerData.ServerID)
                  .ThenByDescending(x => x.IsEngineer)
                  .ThenBy(x => x.Location.Equals( AppResources.Pages_Stock_StockTitle,StringComparison.OrdinalIgnoreCase))
                  .ThenBy(x => x.Location)
                  .ThenBy(x => x.GroupName.ToUpperInvariant())
                  .GroupBy(x => x.Location)
                  .Select(x => new Grouping<string, CylinderGroup>(x.Key, x, x.Count()))
                  .ToList();
        }

		/// <summary>
        /// Subscribe to messages.
        /// </summary>
        private void Subscribe()
        {
              // The name is "Refresh" plus the type name of the top page on the navigation stack,
              // or just "Refresh" when Navigation is missing or the stack is empty.
              RefreshMessage = (@"Refresh" + Navigation?.NavigationStack?.LastOrDefault()?.GetType().Name);
            MessagingCenter.Subscribe<object>(this, RefreshMessage, (item) => OnRefresh(item));
        }

        /// <summary>
        /// Groups the header tapped.
        /// </summary>
        /// <value>The group header tapped.</value>
        public ICommand GroupHeaderTapped => _groupHeaderTapped ?? (_groupHeaderTapped = new Command<Grouping<string, CylinderGroup>>(async (comandObj) =>
        {
            IsBusy = true;
            // Re-queries the database instead of using the cached rows. Any stored search term is
            // applied with the same case-insensitive match on three fields; the non-short-circuit
            // | evaluates all three for each row. The result goes to the helper together with the
            // tapped header and the current StockList.
            var list = _gto.Database.GetList<CylinderGroup>(VesselStockCore.ListOfFleetViewGroups_InStock_Query);
            if (!string.IsNullOrWhiteSpace(currentSearchTerm)){
                var filList = list.Where(n => n.CylinderNumber.Contains(currentSearchTerm, StringComparison.OrdinalIgnoreCase) | n.Product.Contains(currentSearchTerm, StringComparison.OrdinalIgnoreCase) | n.Location.Contains(currentSearchTerm, StringComparison.OrdinalIgnoreCase)).ToList();
                StockList = await Utility.CollapseUnCollapseHeader(new List<Grouping<string, CylinderGroup>>(Filter(Group(filList))), ListGroupCollapseMode, comandObj, StockList);

            }else
            {
                StockList = await Utility.CollapseUnCollapseHeader(new List<Grouping<string, CylinderGroup>>(Filter(Group(list))), ListGroupCollapseMode, comandObj, StockList);
            }
            IsBusy = false;


		}));

        /// <summary>
        /// Search the stock
        /// </summary>
        /// <value>The command to search.</value>
        public ICommand SearchCommand => _searchCommand ?? (_searchCommand = new Command<string>(async (text) =>
        {
            IsBusy = true;

            await Search(text);
            
            IsBusy = false;
        }));

        private async Task Search(string text)
        {

                    if (!string.IsNullOrWhiteSpace(text))
            {
                currentSearchTerm = text;
                // Matches the text, ignoring case, against cylinder number, product or location in
                // the cached rows. The term is stored so later header taps keep the filter.
                var list = CylinderGroupList.Where(n => n.CylinderNumber.Contains(text, StringComparison.OrdinalIgnoreCase) | n.Product.Contains(text, StringComparison.OrdinalIgnoreCase) | n.Location.Contains(text, StringComparison.OrdinalIgnoreCase));

                _filtstockList = Group(list);


                ResetStockList(_filtstockList);

            }
            else
            {
                // An empty or whitespace term clears the stored search and republishes the last
                // grouped reload, which then goes through the collapse helper again.
                currentSearchTerm = string.Empty;
                ResetStockList(_unfiltstockList);
            }
        }

        /// <summary>
        /// Unsubscribes the specified message. 
        /// </summary>
        public void Unsubscribe()
        {
            // Uses the name stored by Subscribe, so it only matches once InitModels has run.
            MessagingCenter.Unsubscribe<object>(this, RefreshMessage);
        }

        /// <summary>
        /// Posts the reload to the main thread, where the bound StockList is replaced.
        /// ResetStockList still sees any stored search term, so with a search active the full
        /// reloaded list is shown without collapsing.
        /// </summary>
        private void OnRefresh(object item) => Device.BeginInvokeOnMainThread(() =>
        {
            IsBusy = true;
            RebindStock();
            IsBusy = false;
        });
    }
}
