/*
 * Shows a caller-supplied set of cylinders grouped by holder and filtered by a typed or scanned
 * search term. The tapped cylinder is broadcast as "CylinderForGas" and the page then closes. Show
 * rebuilds the groups from the full copy each time, so search and header taps always start from
 * the whole list.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Galdevio.Mobile.GTO.Helpers;
using Galdevio.Mobile.GTO.Interfaces.ViewModels;
using Galdevio.Mobile.GTO.Models.Stock;
using Xamarin.Forms;

namespace Galdevio.Mobile.GTO.ViewModels
{
    /// <summary>
    /// A given set of cylinders to pick from, grouped by who holds them, searched (or scanned) by number, product or holder;
    /// the one tapped goes to the waiting page as the CFM picker sends it ("CylinderForGas") and the list closes.
    /// </summary>
    public class CylinderListViewModel : BaseViewModel, IBaseViewModel
    {
        private readonly List<CylinderGroup> _cylinders;
        /// <summary>
        /// Empty matches every cylinder, because any string contains the empty string.
        /// </summary>
        private string currentSearchTerm = string.Empty;

        public CylinderListViewModel(IEnumerable<CylinderGroup> cylinderGroups)
        {
            // The groups are copied once here; a null input gives an empty list.
            _cylinders = cylinderGroups?.ToList() ?? new List<CylinderGroup>();
        }

        private ObservableCollection<Grouping<string, CylinderGroup>> _cylinderGroups = new ObservableCollection<Grouping<string, CylinderGroup>>();
        public ObservableCollection<Grouping<string, CylinderGroup>> CylinderGroups
        {
            get => _cylinderGroups;
            set => SetProperty(ref _cylinderGroups, value);
        }

        private CylinderGroup _selectedItem;
        public CylinderGroup SelectedItem
        {
            get => _selectedItem;
            set => SetProperty(ref _selectedItem, value);
        }

        public async Task InitModels()
        {
            await Show(null);
        }

        public void Unsubscribe()
        {
        }

        private async Task Show(Grouping<string, CylinderGroup> tapped)
        {
            // Case-insensitive substring test; a null field is treated as empty text.
            bool Matches(string value) => (value ?? string.Empty).IndexOf(currentSearchTerm, StringComparison.OrdinalIgnoreCase) >= 0;

            var groups = _cylinders
                .Where(x => Matches(x.CylinderNumber) || Matches(x.Product) || Matches(x.Location))
                .GroupBy(x => x.Location)
                .Select(x => new Grouping<string, CylinderGroup>(x.Key, x.OrderBy(c => c.CylinderNumber), x.Count()))
                .ToList();

            // With a search term and no tapped header, every group opens so the hits are visible.
            // Otherwise the collapse helper decides, and it gets the groups now shown only when a
            // header was tapped. For example, searching "R4" opens every group that holds a match.
            CylinderGroups = tapped == null && currentSearchTerm.Length > 0
                ? new ObservableCollection<Grouping<string, CylinderGroup>>(groups.Select(x => { x.IsExpanded = true; return x; }))
                : await Utility.CollapseUnCollapseHeader(groups, ListGroupCollapseMode, tapped, tapped == null ? null : CylinderGroups);
        }

        private ICommand _itemClicked;
        private ICommand _searchCommand;
        private ICommand _openScanner;
        private ICommand _groupHeaderTapped;

        public ICommand ItemClicked => _itemClicked ?? (_itemClicked = new Command<CylinderGroup>(async item =>
        {
            if (ListSelectionBlocked || item == null)
            {
                return;
            }

            // The chosen cylinder is broadcast first, then this list is popped.
            MessagingCenter.Send(item, "CylinderForGas");
            await Navigation.PopAsync();
        }));

        public ICommand SearchCommand => _searchCommand ?? (_searchCommand = new Command<string>(async text =>
        {
            IsBusy = true;
            // Null text clears the search; surrounding spaces are dropped.
            currentSearchTerm = text?.Trim() ?? string.Empty;
            await Show(null);
            IsBusy = false;
        }));

        public ICommand OpenScanner => _openScanner ?? (_openScanner = new Command(async () =>
        {
            // A blank scan leaves the current search as it is; otherwise the scanned text is
            // searched exactly like typed text.
            var result = await Scanner.GetScannerData();
            if (!string.IsNullOrWhiteSpace(result))
            {
                SearchCommand.Execute(result);
            }
        }));

        /// <summary>
        /// A header tap rebuilds the list with that group passed in, so the helper can toggle it
        /// against the groups currently shown.
        /// </summary>
        public ICommand GroupHeaderTapped => _groupHeaderTapped ?? (_groupHeaderTapped = new Command<Grouping<string, CylinderGroup>>(async group => await Show(group)));
    }
}
