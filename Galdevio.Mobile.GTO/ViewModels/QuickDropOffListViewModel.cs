/*
 * Backs a page where the user builds a list of cylinders to drop off and then moves on to the
 * quick collection list. InitModels loads the in-stock cylinder groups from the database, and
 * AddMoreCommand hands that list to each new row, so InitModels should run before rows are added.
 * GoToNextPageCommand checks the rows and rejects repeated cylinder numbers. When the list has
 * rows, it asks for a reference through a popup, then passes the selected groups and the reference
 * to QuickCollectListView.
 */
using Galdevio.Mobile.GTO.Data.Models;
using Galdevio.Mobile.GTO.Interfaces;
using Galdevio.Mobile.GTO.Interfaces.ICore;
using Galdevio.Mobile.GTO.Interfaces.ViewModels;
using Galdevio.Mobile.GTO.Models.Core;
using Galdevio.Mobile.GTO.Models.Stock;
using Galdevio.Mobile.GTO.Views.PopUps;
using Galdevio.Mobile.GTO.Views.Stock;
using Galdevio.Mobile.Locale;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace Galdevio.Mobile.GTO.ViewModels
{

    public class QuickDropOffListViewModel : BaseViewModel, IBaseViewModel
    {
        private IGTO GTO;
        private IEquipmentCore _equipmentCore;

        List<CylinderGroup> _cylinderGroups;

        public ObservableCollection<ExchangeCylinderModel> DropOffList  {
            get { return _dropOffList; }
            set { SetProperty(ref _dropOffList, value); }
        }

        ObservableCollection<ExchangeCylinderModel> _dropOffList = new ObservableCollection<ExchangeCylinderModel>();

        

        JobCore _job;
        IPopup _popUp;

        /// <summary>
        /// The popup is optional; when none is given, a reference entry popup is created the first
        /// time the next-page command needs one.
        /// </summary>
        public QuickDropOffListViewModel(IGTO gTO, IEquipmentCore equipmentCore, JobCore job, IPopup popup = null)
        {
            GTO = gTO;
            _equipmentCore = equipmentCore;
            _job = job;
            _popUp = popup;
        }

        public async Task InitModels()
        {
            _cylinderGroups = GTO.Database.GetList<CylinderGroup>(VesselStockCore.ListOfCFMGroups_InStock_Query);

            
        }

        public void Unsubscribe() {

        }

        ICommand _goToNextPageCommand;
        public ICommand GoToNextPageCommand =>
            _goToNextPageCommand ?? (_goToNextPageCommand = new Command(async () =>
            {
              
                // Goes on only when no row reports itself invalid; otherwise the command does
                // nothing. An empty list passes this check.
                if (!DropOffList.Select(x => x.IsValid()).Contains(false))
                {
                    var selectedDropoffList = DropOffList.Select(x => x.CylinderGroup).ToList();
                    if (selectedDropoffList?.Count > 0)
                    {
                        // Each number is counted across the whole list, so rows A, B, A give A a
                        // count of 2 and raise the alert.
                        if (selectedDropoffList.Any(x => selectedDropoffList.Count(y => y.CylinderNumber == x.CylinderNumber) > 1))
                        {
                            await Application.Current.MainPage.DisplayAlert(AppResources.Pages_Customer_Equipment_IsValidWarningTitle, "Can not drop same cylinder more than once.", AppResources.App_Alert_OK);
                            return;
                        }

                        var reference = string.Empty;

                        if (_popUp == null)
                            _popUp = new EnterReferenceView("Quick Drop-off", "Enter reference");

                        // Copies the entered reference into the local when the popup closes,
                        // turning a missing reference into an empty string.
                        _popUp.OnPopupDisappearing += (o, i) =>
                        {
                            reference = (_popUp.BindingContext as EnterReferenceViewModel).Reference ?? string.Empty;
                        };

                        // Navigation happens only when Show returns true.
                        if (await _popUp.Show())
                            await Navigation.PushAsync(new QuickCollectListView(selectedDropoffList, reference, GTO, _equipmentCore, _job));
                    }
                    else
                    {
                        // An empty list skips the popup and moves on with an empty reference.
                        await Navigation.PushAsync(new QuickCollectListView(selectedDropoffList, string.Empty, GTO, _equipmentCore, _job));
                    }
                }
            }));

        ICommand _addMoreCommand;
        public ICommand AddMoreCommand =>
            _addMoreCommand ?? (_addMoreCommand = new Command(() =>
            {
                var cylinderGroup = new ExchangeCylinderModel(false)
                {
                    CylinderGroupList = _cylinderGroups
                };

                // New rows go at the top of the list.
                DropOffList.Insert(0, cylinderGroup);
                cylinderGroup.CylinderGroup.CylinderNumber = "";
            }));

       

        ICommand _deleteCommand;
        public ICommand DeleteItemCommand =>
            _deleteCommand ?? (_deleteCommand = new Command<ExchangeCylinderModel>((itemToRemove) =>
            {
                // Removing an item that is not in the list leaves it unchanged.
                DropOffList.Remove(itemToRemove);
            }));
    }
}
