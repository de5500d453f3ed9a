/*
 * Lists cylinders that share a number, grouped by holder, and lets the person filter them. The
 * tapped cylinder is recorded in ItemChosen before the page closes, and no message is sent. Rebind
 * recomputes the groups from the full list on construction, in InitModels, on each search and on
 * each header tap.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Galdevio.Mobile.GTO.Helpers;
using Galdevio.Mobile.GTO.Interfaces;
using Galdevio.Mobile.GTO.Interfaces.ViewModels;
using Galdevio.Mobile.GTO.Models.Stock;
using Galdevio.Mobile.GTO.Pages.Web;
using Galdevio.Mobile.Locale;
using Xamarin.Forms;

namespace Galdevio.Mobile.GTO.ViewModels
{
    /// <summary>
    /// The choice between cylinders that share a number (a disposable's units, or one number held in several places),
    /// grouped by who holds them; the one tapped is ItemChosen, read by the opener when the page goes.
    /// </summary>
    public class DisposableSelectViewModel : BaseViewModel, IBaseViewModel
    {
        /// <summary>
        /// The caller's list is used as given; null becomes an empty list.
        /// </summary>
        private readonly List<CylinderGroup> _cylinders;
        private readonly IGTO GTO;
        private string currentSearchTerm = string.Empty;

        public DisposableSelectViewModel(List<CylinderGroup> cylinders, IGTO gTO)
        {
            GTO = gTO;
            _cylinders = cylinders ?? new List<CylinderGroup>();
            // Binding in the constructor gives the page its rows before InitModels runs;
            // InitModels then builds them again.
            Rebind();
        }

        public string WeightDifferenceWarning => AppResources.WeightDifferenceWarning;

        private ObservableCollection<Grouping<string, CylinderGroup>> _disposableList = new ObservableCollection<Grouping<string, CylinderGroup>>();
        public ObservableCollection<Grouping<string, CylinderGroup>> DisposableList
        {
            get => _disposableList;
            set => SetProperty(ref _disposableList, value);
        }

        private CylinderGroup _selectedItem;
        public CylinderGroup SelectedItem
        {
            get => _selectedItem;
            set => SetProperty(ref _selectedItem, value);
        }

        /// <summary>
        /// The cylinder the person chose; null when they went back without choosing.
        /// </summary>
        public CylinderGroup ItemChosen { get; private set; }

        public Task InitModels()
        {
            Rebind();
            return Task.CompletedTask;
        }

        public void Unsubscribe()
        {
        }

        private void Rebind(Grouping<string, CylinderGroup> tapped = null)
        {
            // A blank term keeps every cylinder. Otherwise the term is matched case-insensitively
            // within the number, the product or the holder. Groups keep the input order, with no
            // sorting.
            var groups = _cylinders
                .Where(x => string.IsNullOrWhiteSpace(currentSearchTerm)
                            || (x.CylinderNumber ?? string.Empty).IndexOf(currentSearchTerm, StringComparison.OrdinalIgnoreCase) >= 0
                            || (x.Product ?? string.Empty).IndexOf(currentSearchTerm, StringComparison.OrdinalIgnoreCase) >= 0
                            || x.Location.IndexOf(currentSearchTerm, StringComparison.OrdinalIgnoreCase) >= 0)
                .GroupBy(x => x.Location)
                .Select(x => new Grouping<string, CylinderGroup>(x.Key, x, x.Count()))
                .ToList();

            // Without a tapped header (construction, load or search) every group opens. A header
            // tap goes through the collapse helper, which is waited on synchronously because
            // Rebind is not async.
            DisposableList = tapped == null
                ? new ObservableCollection<Grouping<string, CylinderGroup>>(groups.Select(x => { x.IsExpanded = true; return x; }))
                : Utility.CollapseUnCollapseHeader(groups, ListGroupCollapseMode, tapped, DisposableList).GetAwaiter().GetResult();
        }

        private ICommand _itemClicked;
        private ICommand _searchCommand;
        private ICommand _groupHeaderTapped;
        private ICommand _helpTapped;

        public ICommand ItemClicked => _itemClicked ?? (_itemClicked = new Command<CylinderGroup>(async item =>
        {
            if (ListSelectionBlocked || item == null)
            {
                return;
            }

            // Set before the pop so the value is in place when the opener reads it as the page
            // goes.
            ItemChosen = item;
            await Navigation.PopAsync();
        }));

        public ICommand SearchCommand => _searchCommand ?? (_searchCommand = new Command<string>(text =>
        {
            // Null text clears the filter; surrounding spaces are trimmed.
            currentSearchTerm = text?.Trim() ?? string.Empty;
            Rebind();
        }));

        public ICommand GroupHeaderTapped => _groupHeaderTapped ?? (_groupHeaderTapped = new Command<Grouping<string, CylinderGroup>>(group => Rebind(group)));

        /// <summary>
        /// Hides the base HelpTapped and opens the CFM help page.
        /// </summary>
        public new ICommand HelpTapped => _helpTapped ?? (_helpTapped = new Command(async () =>
        {
            IsBusy = true;
            await Navigation.PushAsync(new Web(WebUrl.CFM, GTO));
            IsBusy = false;
        }));
    }
}
