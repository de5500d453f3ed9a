/*
 * Lists the gas usage records of one job and equipment pair and lets the user add, edit or delete
 * them while the job is not completed. InitModels loads the engineer record and the job equipment
 * link, fills GasUsageList from a query keyed by the job and equipment guids, sets the charge
 * labels and subscribes to a page-specific refresh message. Deleting a record flags it deleted,
 * saves it and sends that same message, so this view model's own OnRefresh reloads the list. Add
 * and edit open GasUsageView and pass the same guids and services on.
 */
using System;
using System.Linq;
using System.Windows.Input;
using System.Threading.Tasks;
using System.Collections.ObjectModel;

using Xamarin.Forms;

using Galdevio.Mobile.GTO.Data.Models;
using Galdevio.Mobile.GTO.Interfaces;
using Galdevio.Mobile.GTO.Interfaces.ViewModels;
using Galdevio.Mobile.GTO.Data.Models.OtherTables;

using Galdevio.Mobile.GTO.Models.Core;
using Galdevio.Mobile.GTO.Models.Groups;
using Galdevio.Mobile.GTO.Pages.Web;
using Galdevio.Mobile.GTO.Views.FGas;
using Galdevio.Mobile.GTO.Interfaces.ICore;
using Galdevio.Mobile.Locale;

namespace Galdevio.Mobile.GTO.ViewModels 
{
    public class GasUsageListViewModel : BaseViewModel, IBaseViewModel
    {
        #region Private Properties

        private JobEquipmentLinkCore jobequipmentlink;

        /// <summary>
        /// Gets or sets the details for the job equipment link.
        /// </summary>
        /// <value>The details of the job equipment link.</value>
        public JobEquipmentLinkCore JobEquipmentLink
        {
            get { return jobequipmentlink; }
            set => SetProperty(ref jobequipmentlink, value);
        }

        ObservableCollection<GasUsageGroup> _gasUsageList;
        public ObservableCollection<GasUsageGroup> GasUsageList
        {
            get { return _gasUsageList; }
            set => SetProperty(ref _gasUsageList, value);
        }

        string chargelabel = String.Empty;
        public string ChargeLabel
        {
            get { return chargelabel; }
            set => SetProperty(ref chargelabel, value);
        }

        /// <summary>
        /// Holds the equipment charge as text; it is set once in InitModels.
        /// </summary>
        string chargeculture = String.Empty;
        public string Charge_Culture
        {
            get { return chargeculture; }
            set => SetProperty(ref chargeculture, value);
        }

        private EngineerData settings;

        /// <summary>
        /// Gets or sets the settings.
        /// </summary>
        /// <value>The settings.</value>
        public EngineerData EngineerData
        {
            get { return settings; }
            set => SetProperty(ref settings, value);
        }

        /// <summary>
        /// The current refresh identify.
        /// </summary>
        string RefreshMessage;
        #endregion

        /// <summary>
        /// _jobGuid and _equipmentGuid key the usage query, the job completion check and the views
        /// opened. _jobEquipmentLink_Guid is only passed to JobEquipmentLinkCore.InitAsync.
        /// </summary>
        Guid _jobGuid;
        Guid _equipmentGuid;
        Guid _jobEquipmentLink_Guid;
        IGTO GTO;
        IExternalCommsAccess _externalCommsAccess;
        IEquipmentCore _equipmentCore;

        #region Constructor
        public GasUsageListViewModel(Guid jobGuid, Guid equipmentGuid, Guid jobEquipmentLink_Guid, IGTO gTO, IExternalCommsAccess externalCommsAccess, IEquipmentCore equipmentCore)
        {
            this.GTO = gTO;
            _externalCommsAccess = externalCommsAccess;
            _jobGuid = jobGuid;
            _equipmentGuid = equipmentGuid;
            _jobEquipmentLink_Guid = jobEquipmentLink_Guid;
            _equipmentCore = equipmentCore;
            // Combines the equipment list title with the gas usage section name.
            Title = ($"{AppResources.Pages_Customer_EquipmentListTitle} {AppResources.Pages_FGas_GasUsageGasUsageSection}");
        }
        #endregion

        public async Task InitModels()
        {
            IsBusy = true;

            // The ChargeLabel check below reads this record, so it must be loaded first.
            EngineerData = GTO.Database.Get<EngineerData>(x => !x.Deleted);

            // Awaited before the list and labels are built; Charge_Culture reads the equipment
            // through this link.
            JobEquipmentLink = await JobEquipmentLinkCore.InitAsync(_jobEquipmentLink_Guid, _jobGuid, _equipmentGuid, GTO, _equipmentCore, false);
            RebindList();
            // Engineers whose customer key is 27 get the capacity label; all others get the
            // equipment charge label.
            ChargeLabel = (EngineerData.GaldeVioCustomerKey == 27) ? AppResources.App_Capacity : AppResources.Pages_Customer_Equipment_ContentEquipmentChargeLabel;

            // Null when the link, its equipment or the inner equipment is missing, because each
            // step is null-conditional.
            Charge_Culture = JobEquipmentLink?.Equipment?.Equipment?.Charge.ToString();
            Subscribe();
            IsBusy = false;
        }
        private void Subscribe()
        {
            // Built from the top page's type name, or plain "Refresh" without a navigation stack.
            // The delete handler sends to this stored name, so a delete only reloads the list
            // after Subscribe has run.
            RefreshMessage = (@"Refresh" + Navigation?.NavigationStack?.LastOrDefault()?.GetType().Name);
            MessagingCenter.Subscribe<object>(this, RefreshMessage, (sender) => OnRefresh(sender));
        }

        public void Unsubscribe()
        {
            // Uses the name stored by Subscribe, so it only matches once InitModels has run.
            MessagingCenter.Unsubscribe<object>(this, RefreshMessage);
        }

        private void RebindList()
        {
            // Builds a new collection from the query each time and assigns it through the property
            // setter.
            GasUsageList = new ObservableCollection<GasUsageGroup>(GTO.Database.GetList<GasUsageGroup>(VesselUsageCore.ListOfGasUsageQuery(_jobGuid, _equipmentGuid)));
        }

        private bool showhide;

        /// <summary>
        /// Gets or sets a value indicating whether ShowHide.
        /// </summary>
        /// <value>True if ShowHide, False otherwise.</value>
        public bool ShowHide
        {
            get { return showhide; }
            set => SetProperty(ref showhide, value);
        }

        private ICommand _showHideDetails;
        /// <summary>
        /// Gets the details by which to ShowHide.
        /// </summary>
        /// <value>The details to ShowHide.</value>
        public ICommand ShowHideDetails => _showHideDetails ?? (_showHideDetails = new Command(() =>
        {
            // Flips the bound ShowHide flag on each invocation.
            ShowHide = !ShowHide;
        }));

        private ICommand _addItem;
        /// <summary>
        /// Gets the details by which to AddItem.
        /// </summary>
        /// <value>The details to AddItem.</value>
        public ICommand AddItem => _addItem ?? (_addItem = new Command(async () =>
        {
            // Looks up the job by local guid; a completed job blocks adding and shows an alert
            // instead. A fresh guid is passed here, while editing passes the existing record's
            // guid.
            if (!GTO.Database.Get<ClientRefrigerantJob>(x => x.LocalGuid.Equals(_jobGuid)).Completed)
                await Navigation.PushAsync(new GasUsageView(Guid.NewGuid(), _jobGuid, _equipmentGuid, GTO, _externalCommsAccess, _equipmentCore));
            else
                await Application.Current.MainPage.DisplayAlert(AppResources.Pages_FGas_JobJobComplete, AppResources.Pages_FGas_JobCantEditJobComplete, AppResources.App_Alert_OK);
        }));

        private ICommand _itemSelected;
        /// <summary>
        /// Gets the details by which to ItemSelected.
        /// </summary>
        /// <value>The details to ItemSelected.</value>
        public ICommand ItemSelected => _itemSelected ?? (_itemSelected = new Command<GasUsageGroup>(async (item) =>
        {

            if (!GTO.Database.Get<ClientRefrigerantJob>(x => x.LocalGuid.Equals(_jobGuid)).Completed)
            {
                // The sheet offers Cancel, Delete as the destructive button, and Edit. The
                // returned button text is compared with the same resource strings, so Cancel or
                // dismissing matches neither branch and does nothing.
                var action = await Application.Current.MainPage.DisplayActionSheet(AppResources.App_Action, AppResources.App_ActionSheet_Cancel, AppResources.App_ActionSheet_Delete, new string[] { AppResources.App_ToolbarItem_Edit });

                if (action == AppResources.App_ToolbarItem_Edit)
                {
                    await Navigation.PushAsync(new GasUsageView(item.VesselUsage_Guid, _jobGuid, _equipmentGuid, GTO, _externalCommsAccess, _equipmentCore));
                }
                else if (action == AppResources.App_ActionSheet_Delete)
                {
                    // Delete needs a second confirmation, and only OK continues.
                    if (await Application.Current.MainPage.DisplayAlert(AppResources.App_ActionSheet_Delete, AppResources.Pages_Stock_StockRemoveCylinderTitle, AppResources.App_Alert_OK, AppResources.App_Alert_Cancel))
                    {
                        // Soft delete: the record stays in the database with Deleted set. The
                        // refresh message then reaches this view model's own subscription and
                        // reloads the list, and a background sync is requested last.
                        var vesselusage = GTO.Database.Get<VesselUsage>(x => x.LocalGuid.Equals(item.VesselUsage_Guid));
                        vesselusage.Deleted = true;
                        GTO.Database.Save(vesselusage, false);
                        MessagingCenter.Send<object>(new object(), RefreshMessage);
                        GTO.Sync.Background.InvokeSyncIfAutoSyncEnabled();
                    }
                }
            }
            else
                await Application.Current.MainPage.DisplayAlert(AppResources.Pages_FGas_JobJobComplete, AppResources.Pages_FGas_JobCantEditJobComplete, AppResources.App_Alert_OK);


        }));

        private ICommand _helpTapped;
        public ICommand HelpTapped => _helpTapped ?? (_helpTapped = new Command(async () =>
        {
            IsBusy = true;
            // IsBusy is cleared only once the push completes.
            await Navigation.PushAsync(new Web(WebUrl.FGas_GasUsage, GTO));
            IsBusy = false;

        }));

        /// <summary>
        /// Posts to the main thread twice over, so the reload runs in a later main-thread pass than
        /// the first post. It rebuilds GasUsageList from the database.
        /// </summary>
        private void OnRefresh(object sender) => Device.BeginInvokeOnMainThread(() => Device.BeginInvokeOnMainThread(() =>
        {
            IsBusy = true;
            RebindList();
            IsBusy = false;
        }));
    }


}
