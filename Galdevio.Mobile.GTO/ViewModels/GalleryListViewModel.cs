/*
 * Loads cylinder group rows from the local database and folds them into one Project per customer
 * order for the bound OrderList. Each Project takes its name, number and group row from the first
 * row of its order. Search filters the cached rows by GroupName, ignoring case, then regroups
 * them, while blank text restores the full list. Tapping an item opens the gallery page for that
 * item's group row. InitModels must run before searching, because Search reads the cached rows it
 * loads.
 */
using Galdevio.Mobile.DataAccess.VCS;
using Galdevio.Mobile.GTO.Data.Models.OtherTables;
using Galdevio.Mobile.GTO.Interfaces;
using Galdevio.Mobile.GTO.Interfaces.ViewModels;
using Galdevio.Mobile.GTO.Models.Core;
using Galdevio.Mobile.GTO.Models.Stock;
using Galdevio.Mobile.GTO.ViewModels;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace Galdevio.Mobile.GTO.ViewModels
{
    public class GalleryListViewModel : BaseViewModel, IBaseViewModel
    {
        #region Public members

        #region Get Set for XAML binding

        /// <summary>
        /// Never mutated in place: every rebuild assigns a new collection so that SetProperty
        /// raises a change notification for the binding.
        /// </summary>
        private ObservableCollection<Project> orderList;
        public ObservableCollection<Project> OrderList
        {
            get
            {
                return orderList;
            }
            set
            {
                SetProperty(ref orderList, value);
            }
        }

        /// <summary>
        /// Raw rows from the last database load, kept so that search and reset can regroup them
        /// without querying again.
        /// </summary>
        private List<CylinderGroup> CylinderGroupList
        {
            get;
            set;
        }

        private EngineerData edat;

        private string RefreshMessage;

        /// <summary>
        /// Bound selection only; ItemClicked navigates with its command parameter, not with this
        /// value.
        /// </summary>
        private Project selectedItem;
        public Project SelectedItem
        {
            get
            {
                return selectedItem;
            }
            set
            {
                SetProperty(ref selectedItem, value);
            }
        }


        #endregion

        #endregion

        #region Private members

        /// <summary>
        /// Holds the last non-blank search text, or empty; ResetOrderList uses it to choose between
        /// the full list and the filtered one.
        /// </summary>
        private string currentSearchTerm = string.Empty;
        private Interfaces.IGTO _gto;

        #endregion


        #region Constructor

        public GalleryListViewModel(IGTO gTO)
        {
            _gto =  gTO;
        }

        #endregion

        #region Fetching the active RequestModel + initializing all lists


        /// <summary>
        /// Loads the orders from the local database and binds them to the list.
        /// </summary>
        /// <returns></returns>
        public async Task InitModels()
        {
            IsBusy = true;

            // InitModels contains no await, so it completes synchronously and sets and clears
            // IsBusy within the same call.
            RebindOrders();

            Subscribe();

            IsBusy = false;
        }

        private void RebindOrders()
        {
            CylinderGroupList = _gto.Database.GetList<CylinderGroup>(VesselStockCore.ListOfGalleryListView_Query);
            // Rows A1 and A2 with CustomerOrder "X" and B1 with "Y" give two Projects, the first
            // built from A1; a null query result gives an empty collection through the ??
            // fallback.
            OrderList = new ObservableCollection<Project>(CylinderGroupList?.GroupBy(x => x.CustomerOrder)?.Select(x => new Project() { ProjectName = x.First().ProjectName, ProjectNumber = x.First().ProjectNumber, Cylinder = x.First() })?.Distinct() ?? new List<Project>());
        }

        #endregion

        #region Subscribe

        void Subscribe()
        {
        }

        #endregion


        #region Unsubscribe

        public void Unsubscribe()
        {
        }

        #endregion

        #region ICommand

        private ICommand _itemClicked;
        public ICommand ItemClicked
        {
            get
            {
                // Created on the first get and cached, so the binding always receives the same
                // command instance.
                return _itemClicked ?? (_itemClicked = new Command<Project>(async (Project item) =>
                {
                    // Taps are ignored while the base class flag blocks list selection.
                    if (ListSelectionBlocked)
                    {
                        return;
                    }

                    if (item == null)
                    {
                        return;
                    }

                    IsBusy = true;

                    // IsBusy stays true until the page push completes.
                    await Navigation.PushAsync(new Views.Stock.GalleryView(_gto, item.Cylinder));

                    IsBusy = false;
                }));
            }
        }

        private ICommand _searchCommand;
        public ICommand SearchCommand
        {
            get
            {
                return _searchCommand ?? (_searchCommand = new Command<string>(async (string text) =>
                {
                    IsBusy = true;

                    await Search(text);

                    IsBusy = false;

                }));
            }
        }

        private async Task Search(string text)
        {
            // Null, empty or whitespace-only text counts as clearing the search.
            if (!string.IsNullOrWhiteSpace(text))
            {
                currentSearchTerm = text;

                // The filter runs before grouping, so an order appears if any of its rows matches,
                // and its Project is built from the first matching row, not from the order's first
                // row overall.
                var projectList = CylinderGroupList.Where(n => n.GroupName.Contains(text, StringComparison.OrdinalIgnoreCase)).GroupBy(x => x.CustomerOrder)?.Select(x => new Project() { ProjectName = x.First().ProjectName, ProjectNumber = x.First().ProjectNumber, Cylinder = x.First() })?.Distinct() ?? new List<Project>();

                ResetOrderList(projectList.ToList());
            }
            else
            {
                currentSearchTerm = string.Empty;

                // The null list is never read, because the search term was just cleared.
                ResetOrderList(null);
            }
        }

        private void ResetOrderList(List<Project> projectList)
        {
            // The branch follows currentSearchTerm, not projectList, so Search must set the term
            // before calling this.
            if (string.IsNullOrWhiteSpace(currentSearchTerm))
            {
                // Same grouping as RebindOrders, but built from the cached rows without a new
                // database query.
                OrderList = new ObservableCollection<Project>(CylinderGroupList?.GroupBy(x => x.CustomerOrder)?.Select(x => new Project() { ProjectName = x.First().ProjectName, ProjectNumber = x.First().ProjectNumber, Cylinder = x.First() })?.Distinct() ?? new List<Project>());
            }
            else
            {
                OrderList = new ObservableCollection<Project>(projectList);
            }
        }

        #endregion
    }
}
