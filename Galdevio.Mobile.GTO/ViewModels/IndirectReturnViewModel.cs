/*
 * Lets the user choose customer orders for an indirect return and opens the list view with the
 * matching in-stock cylinder groups. InitModels loads the groups from the local database and
 * builds one selectable Project per distinct CustomerOrder. GoToNextPageCommand then collects
 * every group whose CustomerOrder matches a selected project and passes them on. InitModels must
 * run before the command is used, because the command reads both ProjectList and
 * CylinderGroupList.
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
    public class IndirectReturnViewModel : BaseViewModel, IBaseViewModel
    {

        #region Properties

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
        private IGTO GTO;
        private ICommand _goToNextPageCommand;


        /// <summary>
        /// Raw groups from the last InitModels call; the command filters these, so project entries
        /// only carry the order name.
        /// </summary>
        private List<CylinderGroup> CylinderGroupList { get; set; }

        #endregion


        #endregion

        #region CTOR

        public IndirectReturnViewModel(IGTO gTO)
        {
            this.GTO = gTO;
        }

        #endregion

        #region Methods

        public async Task InitModels()
        {
            IsBusy = true;

            // The query picks which in-stock groups count as indirect returns; a null result is
            // handled by the null-conditional fallbacks below.
            CylinderGroupList = GTO.Database.GetList<CylinderGroup>(VesselStockCore.ListOfIndirectReturnViewGroups_InStock_Query);

            // Each Project's name is the CustomerOrder of its group, so orders A, A, B give two
            // projects, A and B.
            ProjectList = new ObservableCollection<Project>(CylinderGroupList?.GroupBy(x => x.CustomerOrder).Select(x => new Project { ProjectName = x.First().CustomerOrder }).Distinct() ?? new List<Project>());
            // The next-page button shows only when at least one group was loaded.
            IsGotToNextCommandVisible = CylinderGroupList?.Any() ?? false;
            IsBusy = false;
        }

        private void LoadProjects()
        {

        }

        private void Subscribe()
        {
        }

        public void Unsubscribe()
        {
        }

        #endregion


        #region Commands

        public ICommand GoToNextPageCommand => _goToNextPageCommand ??= new Command(async () =>
                                                    {
                                                        IsBusy = true;
                                                        // Matches on ProjectName against CustomerOrder and
                                                        // flattens the result: selecting A from the example
                                                        // yields both A groups, and selecting nothing yields
                                                        // an empty list.
                                                        var selectedProject = ProjectList.Where(x => x.Selected).SelectMany(x => CylinderGroupList.Where(y => y.CustomerOrder == x.ProjectName))?.ToList();

                                                        await Navigation.PushAsync(new IndirectReturnListView(GTO, selectedProject));
                                                        IsBusy = false;
                                                    });
        #endregion
    }
}
