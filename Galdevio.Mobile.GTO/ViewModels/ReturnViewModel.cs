/*
 * Drives a return flow in two steps: pick a store, then pick one of that store's projects to open
 * the return form. InitModels loads in-stock cylinder groups once and derives one Store entry per
 * store number. Setting SelectedStore, whether directly or through StoreSelected, rebuilds
 * ProjectList from the same cached groups, filtered to that store. ItemClicked then gathers the
 * groups for the clicked project and the current store and hands them to ReturnForm.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using Galdevio.Mobile.GTO.Interfaces;
using Galdevio.Mobile.GTO.Interfaces.ViewModels;
using Galdevio.Mobile.GTO.Models.Core;
using Galdevio.Mobile.GTO.Models.Stock;
using Galdevio.Mobile.GTO.Views.Stock;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Galdevio.Mobile.GTO.ViewModels
{
    public class ReturnViewModel : BaseViewModel, IBaseViewModel
    {

        #region Properties
       
        private ObservableCollection<Store> storeList;

        public ObservableCollection<Store> StoreList
        {
            get
            {
                return storeList;
            }
            set
            {
                SetProperty(ref storeList, value);
            }
        }

        private ObservableCollection<Project> projectList;

        public ObservableCollection<Project> ProjectList
        {
            get
            {
                return projectList;
            }
            set
            {
                SetProperty(ref projectList, value);
            }
        }

        #region Private Fields

        private bool _isGotToNextCommandVisible;

        public bool IsGotToNextCommandVisible
        {
            get
            {
                return _isGotToNextCommandVisible;
            }
            set
            {
                SetProperty(ref _isGotToNextCommandVisible, value);
            }
        }

        private Store _selectedStore;

        /// <summary>
        /// The setter always rebuilds ProjectList, even when the same store is set again, so the
        /// project list never lags behind the store.
        /// </summary>
        public Store SelectedStore
        {
            get
            {
                return _selectedStore;
            }
            set
            {
                SetProperty(ref _selectedStore, value); LoadProjects();
            }
        }
        private IGTO GTO;
        private Project selectedItem;
        private ICommand _storeSelected;


        /// <summary>
        /// Cache filled by InitModels; LoadProjects and ItemClicked filter it in memory rather than
        /// querying again.
        /// </summary>
        private List<CylinderGroup> CylinderGroupList { get; set; }

        #endregion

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

        #region CTOR

        public ReturnViewModel(IGTO gTO)
        {
            this.GTO = gTO;
        }

        #endregion

        #region Methods

        public async Task InitModels()
        {
            IsBusy = true;

            CylinderGroupList = GTO.Database.GetList<CylinderGroup>(VesselStockCore.ListOfReturnViewGroups_InStock_Query);

            // Stores are grouped by StoreNo, and the name comes from the first group of each
            // store, so groups sharing a number but differing in name give a single entry.
            StoreList = new ObservableCollection<Store>(CylinderGroupList?.GroupBy(x => x.StoreNo).Select(x => new Store { StoreName = x.First().StoreName, StoreNumber = x.First().StoreNo }) ?? new List<Store>());
            IsGotToNextCommandVisible = CylinderGroupList?.Any() ?? false;

            // Clearing the store here also runs LoadProjects, which empties ProjectList, so a
            // re-init never shows projects of an earlier store.
            SelectedStore = null;
            IsBusy = false;
        }


        private void LoadProjects()
        {
            if (SelectedStore != null)
            {
                // Example: if store 1 holds groups with projects P1, P1 and P2, the list becomes
                // P1 and P2, each named after its first group.
                ProjectList = new ObservableCollection<Project>(CylinderGroupList?.Where(x => x.StoreNo == SelectedStore?.StoreNumber).GroupBy(x => x.ProjectNumber).Select(x => new Project { ProjectName = x.First().ProjectName, ProjectNumber = x.First().ProjectNumber }).Distinct() ?? new List<Project>());
            }
            else
            {
                // With no store there are no projects to offer, so the list is empty rather than
                // null.
                ProjectList = new ObservableCollection<Project>();
            }

        }

        private void Subscribe()
        {
        }

        public void Unsubscribe()
        {
        }

        #endregion


        #region Commands



        public ICommand StoreSelected => _storeSelected ??= new Command<Store>(async (Store selectedStore) =>
                                                    {
                                                        SelectedStore = selectedStore;

                                                    });

        public ICommand ItemClicked => _itemClicked ??= new Command<Project>(async item =>
                                                        {
                                                            // Returns before any work while the base class
                                                            // blocks list selection.
                                                            if (ListSelectionBlocked) { return; }

                                                            if (item == null) return;

                                                            IsBusy = true;

                                                            // Keeps only groups matching both the clicked
                                                            // project's number and the current store, because
                                                            // one project number can appear under several
                                                            // stores; clicking P1 in the example sends its two
                                                            // groups.
                                                            var selectedProject = ProjectList.Where(x => x == item).SelectMany(x => CylinderGroupList.Where(y => y.ProjectNumber == x.ProjectNumber && y.StoreNo == SelectedStore?.StoreNumber))?.ToList();
                                                            // An empty match, such as when no store is selected,
                                                            // shows a warning, resets IsBusy and stops before
                                                            // navigation.
                                                            if (!selectedProject.Any())                                                                    {
                                                                await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("Warning", "Please Select Store and then Project", "Ok");
                                                                IsBusy = false;
                                                                return;
                                                            }
                                                            // IsBusy is cleared only after the push completes,
                                                            // so the busy state spans the navigation.
                                                            await Navigation.PushAsync(new ReturnForm(GTO, selectedProject));
                                                            IsBusy = false;
                                                        });


        private ICommand _itemClicked;

        #endregion
    }
}
