/*
 * Backs the equipment edit screen. The constructor starts InitModels, which loads favourites, the
 * equipment process, engineer data, the sorted type and product lists and external comms access.
 * It then sets the customer-specific look and fills the picker selections from the equipment
 * record. Selections arrive either through the commands or through MessagingCenter messages named
 * after this class, which set a property by reflection; Unsubscribe removes those handlers. Save
 * hands validation and persistence to EquipmentProcess, may add a job link, and then either resets
 * the form for another entry or navigates back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Galdevio.Mobile.GTO.Data.Models;
using Galdevio.Mobile.GTO.Data.Models.OtherTables;
using Galdevio.Mobile.GTO.Data.Models.StaticTables;
using Galdevio.Mobile.GTO.Helpers;
using Galdevio.Mobile.GTO.Interfaces;
using Galdevio.Mobile.GTO.Interfaces.ICore;
using Galdevio.Mobile.GTO.Interfaces.ViewModels;
using Galdevio.Mobile.GTO.Pages.Web;
using Galdevio.Mobile.GTO.Views.Customer;
using Galdevio.Mobile.Locale;
using Xamarin.Forms;

namespace Galdevio.Mobile.GTO.ViewModels
{
    public class EquipmentViewModel : BaseViewModel, IBaseViewModel
    {
        public string DecommissionId
        {
            get
            {
                // Joins the two localized strings with a single space.
                return $"{AppResources.Pages_Equipment_Decommission} {AppResources.Pages_Customer_Equipment_EquipmentNameLabel}";
            }
        }

        /// <summary>
        /// InitModels is not awaited, so EquipmentProcess, EngineerData and both lists stay unset
        /// until it finishes; the commands and the private helpers that read them depend on that.
        /// </summary>
        public EquipmentViewModel(Guid equipment, Guid location, Guid job, Guid jobEquipmentLink, IGTO gTO, IEquipmentCore equipmentCore, IExternalCommsAccess externalCommsAccess)
        {
            GTO = gTO;
            _equipment = equipment;
            _location = location;
            _job = job;
            _jobEquipmentLink = jobEquipmentLink;
            _equipmentCore = equipmentCore;
            _externalCommsAccess = externalCommsAccess;
            InitModels().SafeFireAndForget();
        }

        public async Task InitModels()
        {
            // Fetched first because both list projections below use it to set IsFavourite.
            var favouriteData = await GTO.LogonDatabase.GetAllFavoriteItems(GTO);

            // EquipmentProcess must be set here before SelectStartingUIFromEquipmentData, the
            // scanner commands and Save read its Equipment.
            EquipmentProcess = await _equipmentCore.InitAsync(_equipment, _location, GTO);

            // Takes a single non-deleted engineer record; its GaldeVioCustomerKey drives
            // SetCustomerTypeSpecificItems and AnEquipmentTypeHasBeenSelected.
            EngineerData = GTO.Database.Get<EngineerData>(x => x.Deleted == false);

            // Favourites sort first (true before false when descending), then by name; with
            // favourites Split and Chiller and a non-favourite Air the order is Chiller, Split,
            // Air.
            EquipmentTypes = GTO.Database.GetList<EquipmentType>()
                .Select(x =>
                {
                    // The flag is written onto the loaded objects themselves before they are
                    // sorted.
                    x.IsFavourite = Helpers.Extensions.IsFavourite(x, favouriteData);
                    return x;
                })
                .OrderByDescending(x => x.IsFavourite)
                .ThenBy(x => x.EquipmentTypeName)
                .ToList();

            Products = GTO.Database.GetList<Product>()
                .Select(x =>
                {
                    x.IsFavourite = Helpers.Extensions.IsFavourite(x, favouriteData);
                    return x;
                })
                .OrderByDescending(x => x.IsFavourite)
                .ThenBy(x => x.ProductName)
                .ToList();

            // Must be assigned before the next call, which checks its auth type.
            ExternalCommsAccess = await _externalCommsAccess.InitAsync(GTO);

            SetCustomerTypeSpecificItems(EngineerData);

            // Runs after both lists are built so the current type and product can be found in
            // them.
            SelectStartingUIFromEquipmentData();

            // The message sender is the Product and the argument is a property name; the string
            // must name a public property of this class that can hold a Product, and the set is
            // marshalled to the UI thread.
            MessagingCenter.Subscribe<Product, string>(this, GetType().Name, (item, property) =>
            {
                Device.BeginInvokeOnMainThread(() => GetType().GetProperty(property).SetValue(this, item));
            });

            // Same reflected set for an EquipmentType, followed by running EquipmentTypeSelected
            // with a null parameter.
            MessagingCenter.Subscribe<EquipmentType, string>(this, GetType().Name, (item, property) =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    GetType().GetProperty(property).SetValue(this, item);
                    EquipmentTypeSelected.Execute(null);
                });
            });
        }

        /// <summary>
        /// Uses the same sender types and message name as the subscriptions at the end of
        /// InitModels, so both handlers are removed.
        /// </summary>
        public void Unsubscribe()
        {
            MessagingCenter.Unsubscribe<Product, string>(this, GetType().Name);
            MessagingCenter.Unsubscribe<EquipmentType, string>(this, GetType().Name);
        }

        public IExternalCommsAccess ExternalCommsAccess { get; set; }


        IGTO GTO;
        IEquipmentCore equipmentprocess;
        IExternalCommsAccess _externalCommsAccess;
        public IEquipmentCore EquipmentProcess
        {
            get => equipmentprocess;
            set => SetProperty(ref equipmentprocess, value);
        }

        Guid _equipment;
        Guid _location;
        Guid _job;
        Guid _jobEquipmentLink;


        IEquipmentCore _equipmentCore;

        ICommand _openScanner;
        /// <summary>
        /// Created on first read and cached in the field. If scanning throws, the exception message
        /// is written into EquipmentName in place of scanned text.
        /// </summary>
        public ICommand OpenScanner => _openScanner ?? (_openScanner = new Command(async () =>
        {
            var result = string.Empty;
            try
            {
                result = await Galdevio.Mobile.GTO.Helpers.Scanner.GetScannerData();
            }
            catch (Exception ex)
            {
                result = ex.Message;
            }

            EquipmentProcess.Equipment.EquipmentName = result;
        }));

        ICommand _openScanner2;
        /// <summary>
        /// Same scanner flow as OpenScanner, but the result goes to SerialNumber.
        /// </summary>
        public ICommand OpenScanner2 => _openScanner2 ?? (_openScanner2 = new Command(async () =>
        {
            var result = string.Empty;
            try
            {
                result = await Galdevio.Mobile.GTO.Helpers.Scanner.GetScannerData();
            }
            catch (Exception ex)
            {
                result = ex.Message;
            }
            EquipmentProcess.Equipment.SerialNumber = result;
        }));

        ICommand _openScanner3;
        /// <summary>
        /// Same scanner flow again, writing the result or the error message to DecommissionId.
        /// </summary>
        public ICommand OpenScanner3 => _openScanner3 ?? (_openScanner3 = new Command(async () =>
        {
            var result = string.Empty;
            try
            {
                result = await Galdevio.Mobile.GTO.Helpers.Scanner.GetScannerData();
            }
            catch (Exception ex)
            {
                result = ex.Message;
            }
            EquipmentProcess.Equipment.DecommissionId = result;
        }));

        ICommand _productSelected;
        /// <summary>
        /// Only records the chosen product; Save later sends its ServerID.
        /// </summary>
        public ICommand ProductSelected => _productSelected ?? (_productSelected = new Command<Product>(async (selectedProduct) =>
        {
            IsBusy = true;

            SelectedProduct = selectedProduct;

            IsBusy = false;
        }));

        ICommand _save;
        /// <summary>
        /// Validates and saves, then either prepares a fresh entry of the same type or leaves the
        /// page. IsBusy stays true throughout.
        /// </summary>
        public ICommand Save => _save ?? (_save = new Command(async () =>
        {
            IsBusy = true;

            // Read before saving so the "add another" prompt depends on whether the record was new
            // when the user pressed save.
            var newItem = EquipmentProcess.IsNewItem();

            // A missing product or type is sent as 0. An empty or whitespace result means the save
            // succeeded; any other text is the error to show.
            var errors = await EquipmentProcess.SaveOrReturnErrorMessage(Charge_Culture, SelectedProduct?.ServerID ?? 0, SelectedEquipmentType?.ServerID ?? 0);

            if (string.IsNullOrWhiteSpace(errors))
            {
                var showAddNewOptions = false;

                // A Guid cannot be null, so only the Empty test decides whether a job is involved.
                if (_job != null && _job != Guid.Empty)
                    if (_jobEquipmentLink == Guid.Empty)
                    {
                        //means this equipment and this job link dont have record still therefore add one
                        var newJobEquipmentLink = new JobEquipmentLink { LocalGuid = Guid.NewGuid(), Equipment_Guid = EquipmentProcess.Equipment.LocalGuid, ClientRefrigerantJob_Guid = _job };
                        // Links the saved equipment to the job when the screen was opened without
                        // an existing link row.
                        GTO.Database.Save(newJobEquipmentLink);
                    }

                if (newItem)
                {
                    // DisplayAlert returns true for the accept button (close) and false for cancel
                    // (add), so the negation makes showAddNewOptions true only when the user taps
                    // add.
                    showAddNewOptions = !await Application.Current.MainPage.DisplayAlert($"{AppResources.App_SaveButton} {AppResources.Pages_FGas_JobCompletedText}", $"{AppResources.Pages_AddAnother} {AppResources.Pages_Customer_EquipmentListTitle}?", AppResources.Pages_Web_Web_CloseButtonText, AppResources.App_ActionSheet_Add);
                }

                if (showAddNewOptions)
                {
                    // Clears the record, reapplies the picked type and its key, then re-syncs
                    // charge, type and product from the cleared record.
                    EquipmentProcess.CleanEquipment();
                    await AnEquipmentTypeHasBeenSelected(SelectedEquipmentType);//SelectedEquipmentType comes from a picker and need to be more uptodate than EquipmentProcess.Equipment.EquipmentTypeKey
                    EquipmentProcess.Equipment.EquipmentTypeKey = SelectedEquipmentType.ServerID;
                    SelectStartingUIFromEquipmentData();
                }
                else
                {
                    if (_job != null && _job != Guid.Empty)
                    {
                        // Within a job, the first equipment list page in the stack is removed
                        // before popping, so the pop does not return to that list.
                        var page = Navigation.NavigationStack.FirstOrDefault(p => p is Galdevio.Mobile.GTO.Views.Customer.EquipmentListView);

                        if (page != null)
                        {
                            Navigation.RemovePage(page);
                        }
                    }

                    await Navigation.PopAsync();
                }
            }
            else
            {
                // The error text from the save is the alert body.
                await Application.Current.MainPage.DisplayAlert(AppResources.Pages_Customer_Equipment_IsValidWarningTitle, errors, AppResources.App_Alert_OK);
            }

            IsBusy = false;
        }));

        ICommand _helpTapped;
        public ICommand HelpTapped => _helpTapped ?? (_helpTapped = new Command(async () =>
        {
            IsBusy = true;

            // Opens the help page for this screen in the in-app web view.
            await Navigation.PushAsync(new Galdevio.Mobile.GTO.Pages.Web.Web(WebUrl.Customer_Equipment, GTO));

            IsBusy = false;
        }));

        ICommand _equipmentTypeSelected;
        /// <summary>
        /// Stores the selection, then applies the type-specific rules below.
        /// </summary>
        public ICommand EquipmentTypeSelected => _equipmentTypeSelected ?? (_equipmentTypeSelected = new Command<EquipmentType>(async (selectedEquipmentType) =>
        {
            IsBusy = true;

            SelectedEquipmentType = selectedEquipmentType;

            await AnEquipmentTypeHasBeenSelected(SelectedEquipmentType);

            IsBusy = false;
        }));

        private void SelectStartingUIFromEquipmentData()
        {
            // Charge is shown as text via ToString, so its format follows the current culture.
            Charge_Culture = EquipmentProcess.Equipment.Charge.ToString();
            // Either selection is null when no list entry has a matching ServerID.
            SelectedEquipmentType = EquipmentTypes.Where(x => x.ServerID == EquipmentProcess.Equipment.EquipmentTypeKey).FirstOrDefault();
            SelectedProduct = Products.Where(x => x.ServerID == EquipmentProcess.Equipment.ProductKey).FirstOrDefault();
        }

        EngineerData engineerdata;
        public EngineerData EngineerData
        {
            get { return engineerdata; }
            set { SetProperty(ref engineerdata, value); }
        }

        List<EquipmentType> equipementtypes;
        public List<EquipmentType> EquipmentTypes
        {
            get { return equipementtypes; }
            set { SetProperty(ref equipementtypes, value); }
        }

        EquipmentType selectedequipementtypes;
        public EquipmentType SelectedEquipmentType
        {
            get { return selectedequipementtypes; }
            set { SetProperty(ref selectedequipementtypes, value); }
        }

        List<Product> products;
        public List<Product> Products
        {
            get { return products; }
            set { SetProperty(ref products, value); }
        }

        Product selectedproduct;
        public Product SelectedProduct
        {
            get { return selectedproduct; }
            set { SetProperty(ref selectedproduct, value); }
        }

        // Disable if GaldeVioCustomerKey == 27
        bool _manualGenerateId = true;
        public bool ManualGenerateId
        {
            get => _manualGenerateId;
            set => SetProperty(ref _manualGenerateId, value);
        }

        Color enabledFrameColor = Color.Black;
        public Color EnabledFrameColor
        {
            get { return enabledFrameColor; }
            set { SetProperty(ref enabledFrameColor, value); }
        }

        Color enabledTextColor = Color.Black;
        public Color EnabledTextColor
        {
            get { return enabledTextColor; }
            set { SetProperty(ref enabledTextColor, value); }
        }

        string chargeLabel = string.Empty;
        public string ChargeLabel
        {
            get { return chargeLabel; }
            set { SetProperty(ref chargeLabel, value); }
        }

        bool equipmentTypeEnabled = true;
        public bool EquipmentTypeEnabled
        {
            get { return equipmentTypeEnabled; }
            set { SetProperty(ref equipmentTypeEnabled, value); }
        }

        string chargeCulture = string.Empty;
        public string Charge_Culture
        {
            get { return chargeCulture; }
            set { SetProperty(ref chargeCulture, value); }
        }

        /// <summary>
        /// Two fixed layouts. Customer key 27 or a SimPro OAuth login gets no manual ID entry, a
        /// capacity label, a dark grey frame and the theme's SecondaryColor text. All others get
        /// manual ID entry, the charge label, a PrimaryColor frame and black text. Both theme
        /// colours are read from the first merged resource dictionary.
        /// </summary>
        private void SetCustomerTypeSpecificItems(EngineerData engineerData)
        {
            if (engineerData.GaldeVioCustomerKey == 27 ||
                ExternalCommsAccess?.Auth?.Base?.IsOAuthTypeSimPro() == true)
            {
                ManualGenerateId = false;
                ChargeLabel = $"{AppResources.App_Capacity}";

                EnabledFrameColor = Color.DarkGray;
                EnabledTextColor = (Color)Application.Current.Resources.MergedDictionaries.First()["SecondaryColor"];
                return;
            }

            ManualGenerateId = true;
            ChargeLabel = $"{AppResources.Pages_Customer_Equipment_ContentEquipmentChargeLabel}";

            EnabledFrameColor = (Color)Application.Current.Resources.MergedDictionaries.First()["PrimaryColor"];
            EnabledTextColor = Color.Black;
        }

        /// <summary>
        /// Does nothing for null. Type 43 disables the equipment type control. For customer key 27,
        /// a sequential name is generated only when the type differs from the equipment's current
        /// key. In Save's add-another path this runs before the key is updated, so it compares
        /// against the key left by CleanEquipment.
        /// </summary>
        public async Task AnEquipmentTypeHasBeenSelected(IEquipmentType item)
        {
            if (item != null)
            {
                EquipmentTypeEnabled = !(item.ServerID == 43);

                if (EngineerData.GaldeVioCustomerKey == 27)
                {
                    if (EquipmentProcess.Equipment.EquipmentTypeKey != item.ServerID)
                    {
                        await EquipmentProcess.GiveSequentialName(item);
                    }
                }
            }
        }
    }
}
