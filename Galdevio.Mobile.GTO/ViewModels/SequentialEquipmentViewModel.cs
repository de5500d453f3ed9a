/*
 * Drives a page that creates a batch of equipment records at one location. Every record shares one
 * product and one equipment type, and each can be linked to a job and given a decommission ID in
 * sequence. The constructor starts InitModels without awaiting it. InitModels builds
 * EquipmentProcess and fills the favourites-first type and product lists. The constructor also
 * subscribes to messages through which picker pages hand back a chosen Product or EquipmentType.
 * Save checks the input, shows a summary from CreateMessage, validates, then saves NumberToCreate
 * items in one transaction and leaves the page, and Unsubscribe drops the message handlers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Galdevio.Mobile.Locale;
using Xamarin.Forms;
using Galdevio.Mobile.GTO.Helpers;
using Galdevio.Mobile.GTO.Data.Models.StaticTables;
using Galdevio.Mobile.GTO.Interfaces.ViewModels;
using Galdevio.Mobile.GTO.Views.Customer;
using Galdevio.Mobile.GTO.Data.Models;
using Galdevio.Mobile.GTO.Interfaces;
using Galdevio.Mobile.GTO.Interfaces.ICore;

namespace Galdevio.Mobile.GTO.ViewModels
{
    public class SequentialEquipmentViewModel : BaseViewModel, IBaseViewModel
    {
        private IEquipmentCore equipmentprocess;
        private Guid job_Guid;
        /// <summary>
        /// Count of items Save creates; Save rejects zero or negative values with a quantity alert.
        /// </summary>
        private int numbertocreate;
        /// <summary>
        /// When true, Save requires the decommission ID to parse as an integer, and the summary
        /// shows the resulting ID range.
        /// </summary>
        private bool _isAddingSequentialDecomIds;
        private IGTO GTO;
        /// <summary>
        /// Injected core whose InitAsync produces the instance kept in equipmentprocess; all later
        /// work goes through EquipmentProcess, not this field.
        /// </summary>
        private IEquipmentCore _equipmentCore;

        public IEquipmentCore EquipmentProcess {
            get {
                return equipmentprocess;
            }
            set {
                SetProperty(ref equipmentprocess, value);
            }
        }

        /// <summary>
        /// Label reused in the summary's range line and in the alert shown when the decommission ID
        /// is not a number.
        /// </summary>
        public string DecommissionId
        {
            get
            {
                return $"{ AppResources.Pages_Equipment_Decommission} {AppResources.Pages_Customer_Equipment_EquipmentNameLabel}";
            }
        }

        public int NumberToCreate
        {
            get
            {
                return numbertocreate;
            }
            set
            {
                SetProperty(ref numbertocreate, value);
            }
        }

        FormattedString ConfirmationMessage { get; set; } = new FormattedString();

        public string SequentialDecomId
        {
            get
            {
                return $"{ AppResources.App_ActionSheet_Add} { AppResources.App_Sequential} { AppResources.Pages_Equipment_Decommission} {AppResources.Pages_Customer_Equipment_EquipmentNameLabel}";
            }
        }

        public bool IsAddingSequentialDecomIds {
            get => _isAddingSequentialDecomIds;
            set => SetProperty(ref _isAddingSequentialDecomIds, value);
        }

        Guid Location_Guid = Guid.Empty;

        /// <summary>
        /// Leaving _job at its default of Guid.Empty means no job: Save then creates no
        /// JobEquipmentLink rows and removes no extra page.
        /// </summary>
        public SequentialEquipmentViewModel(Guid locationGuid, IGTO gTO, IEquipmentCore equipmentCore, Guid _job = default(Guid))
        {
            GTO = gTO;
            Location_Guid = locationGuid;
            job_Guid = _job;
            _equipmentCore = equipmentCore;
            // Not awaited, so EquipmentProcess, EquipmentTypes and Products stay null until it
            // completes; commands that touch EquipmentProcess rely on it having finished.
            InitModels().SafeFireAndForget();
            // The message name is this class's name, the same one handed to the picker pages
            // opened by OpenProducts and OpenEquipmentTypes. The string argument names the
            // property to set by reflection on the main thread.
            MessagingCenter.Subscribe(this, GetType().Name, (Product item, string property) => {
                Device.BeginInvokeOnMainThread(() => {
                    GetType().GetProperty(property).SetValue(this, item);
                });
            });

            // A separate subscription for EquipmentType payloads. After the property is set,
            // EquipmentTypeSelected runs, so a type picked in the list page also gets a sequential
            // name.
            MessagingCenter.Subscribe(this, GetType().Name, (EquipmentType item, string property) => {
                Device.BeginInvokeOnMainThread(() => {
                    GetType().GetProperty(property).SetValue(this, item);
                    EquipmentTypeSelected.Execute(item);
                });
            });
        }

        public async Task InitModels()
        {
            // Favourites come from the logon database and only drive the IsFavourite flags and
            // sort order below.
            var list = await GTO.LogonDatabase.GetAllFavoriteItems(GTO);

            var _favouriteItems = list;

            // Starts the equipment process with a fresh Guid and this page's location.
            EquipmentProcess = await _equipmentCore.InitAsync(Guid.NewGuid(), Location_Guid, GTO);

            // Sorted favourites first, then by name: with favourites "Chiller" and types "Boiler"
            // and "Air Unit", the order is Chiller, Air Unit, Boiler.
            EquipmentTypes = GTO
                .Database
                .GetList<EquipmentType>()
                .Select(x =>
                {
                    x.IsFavourite = Extensions.IsFavourite(x, _favouriteItems);
                    return x;
                })
                .OrderByDescending(x => x.IsFavourite)
                .ThenBy(x => x.EquipmentTypeName)
                .ToList();

            Products = GTO
                .Database
                .GetList<Product>()
                .Select(x =>
                {
                    x.IsFavourite = Extensions.IsFavourite(x, _favouriteItems);
                    return x;
                })
                .OrderByDescending(x => x.IsFavourite)
                .ThenBy(x => x.ProductName)
                .ToList();

            // Placeholder with ServerID 0 stands for no product. Save sends 0 as the product key,
            // and CreateMessage leaves out the product line when it is selected.
            Products.Insert(0, new Product() { ServerID = 0, ProductName = AppResources.UserControls_Picker_Select });
            SelectedProduct = Products[0];
        }


        /// <summary>
        /// The generic arguments must match each Subscribe call, or that handler stays registered.
        /// </summary>
        public void Unsubscribe()
        {
            MessagingCenter.Unsubscribe<Product, string>(this, GetType().Name);
            MessagingCenter.Unsubscribe<EquipmentType, string>(this, GetType().Name);
        }

        private List<EquipmentType> equipementtypes;
        public List<EquipmentType> EquipmentTypes {
            get {
                return equipementtypes;
            }
            set
            {
                SetProperty(ref equipementtypes, value);
            }
        }

        private EquipmentType selectedequipementtypes;
        public EquipmentType SelectedEquipmentType {
            get {
                return selectedequipementtypes;
            }
            set {
                SetProperty(ref selectedequipementtypes, value);
            }
        }

        private List<Product> products;
        public List<Product> Products {
            get {
                return products;
            }
            set {
                SetProperty(ref products, value);
            }
        }
        private Product selectedproduct;
        public Product SelectedProduct {
            get {
                return selectedproduct;
            }
            set {
                SetProperty(ref selectedproduct, value);
            }
        }

        private ICommand _openProducts;
        public ICommand OpenProducts => _openProducts ??
            (_openProducts = new Command(async () =>
                {
                    // Passes this class name and "SelectedProduct" so the message handler knows
                    // which property to fill.
                    await Navigation.PushAsync(new Views.Stock.ProductListView(AppResources.Pages_Stock_ProductListTitle, GetType().Name, "SelectedProduct", GTO));
                }));

        private ICommand _productSelected;
        public ICommand ProductSelected => _productSelected ??
           (_productSelected = new Command<Product>(
              async (Product selectedProduct) =>
             {
                 IsBusy = true;
                 SelectedProduct = selectedProduct;
                 IsBusy = false;
             }));

        private ICommand _openEquipmentTypes;
        public ICommand OpenEquipmentTypes => _openEquipmentTypes ??
            (_openEquipmentTypes = new Command(async () =>
            {
                var nextPage = new EquipmentTypeListView(AppResources.Pages_Customer_Equipment_EquipmentTypeTitle, GetType().Name, "SelectedEquipmentType", GTO);

                await Navigation.PushAsync(nextPage);
            }));

        private ICommand _equipmentTypeSelected;
        public ICommand EquipmentTypeSelected => _equipmentTypeSelected ??
           (_equipmentTypeSelected = new Command<EquipmentType>(async (EquipmentType selectedEquipmentType) =>
               {
                   IsBusy = true;
                   SelectedEquipmentType = selectedEquipmentType;
                   // Awaited so the sequential name is in place before IsBusy is cleared.
                   await EquipmentProcess.GiveSequentialName(SelectedEquipmentType);
                   IsBusy = false;
               }));
        private ICommand _openScanner3;
        public ICommand OpenScanner3 => _openScanner3 ??
           (_openScanner3 = new Command(async () =>
               {
                   string result = string.Empty;
                   try
                   {
                       // The scanned text replaces the equipment's decommission ID, the same value
                       // Save parses and CreateMessage numbers from.
                       result = await Scanner.GetScannerData();
                   }
                   catch (Exception ex)
                   {
                       result = ex.Message;
                   }
                   EquipmentProcess.Equipment.DecommissionId = result;
               }));

        private ICommand _save;
        public ICommand Save => _save ??
                              (_save = new Command(async () =>
                              {
                                  IsBusy = true;
                              if (NumberToCreate > 0)
                              {
                                  // With sequential IDs on, "0045" passes and "A45" fails; the
                                  // parsed number is discarded here and parsed again in
                                  // CreateMessage.
                                  if (IsAddingSequentialDecomIds && !Int32.TryParse(EquipmentProcess.Equipment.DecommissionId, out _))
                                  {
                                      await Application.Current.MainPage.DisplayAlert(AppResources.Pages_Customer_Equipment_IsValidWarningTitle, string.Format(AppResources.Pages_SomethingIsInvalid, DecommissionId), AppResources.App_Alert_OK);
                                      IsBusy = false;
                                      return;
                                  }
                                  // The summary uses the decommission ID as it is now. If the
                                  // popup returns false, the method leaves before anything is
                                  // written.
                                  var enterReferenceView = new Galdevio.Mobile.GTO.Views.PopUps.EnterReferenceView(AppResources.Pages_Summary, CreateMessage(EquipmentProcess.Equipment.DecommissionId), 50, false);
                                  var dialogResult = await enterReferenceView.Show();
                                  if(!dialogResult)
                                  {
                                      IsBusy = false;
                                      return;
                                  }
                                  // A missing product or type is sent as 0, the same fallback used
                                  // for the save keys below.
                                  EquipmentProcess.SetUiValues(0, SelectedProduct?.ServerID ?? 0, SelectedEquipmentType?.ServerID ?? 0);
                                  // A non-empty message means the equipment failed validation; it
                                  // is shown in the else branch and nothing is saved.
                                  var errorMessage = await EquipmentProcess.Equipment.IsValid();
                                  if (string.IsNullOrEmpty(errorMessage))
                                  {
                                      //is valid. Lets save.
                                      int productKey = SelectedProduct?.ServerID ?? 0;
                                      int equipmentTypeKey = SelectedEquipmentType?.ServerID ?? 0;

                                      // All items and their job links are written inside one
                                      // transaction and committed together after the loop.
                                      GTO.Database.BeginTransaction();

                                      // Each pass saves the current equipment, optionally links it
                                      // to the job, then calls CreateSequentialEquipmentItem. The
                                      // next pass saves whatever state that call leaves in
                                      // EquipmentProcess.Equipment.
                                      for (int i = 0; i < NumberToCreate; i++)
                                      {
                                          await EquipmentProcess.SaveOrReturnErrorMessage("0",productKey, equipmentTypeKey);

                                          // The link reads Equipment.LocalGuid after the save and
                                          // before CreateSequentialEquipmentItem, so it refers to
                                          // the item saved in this pass.
                                          if (!Guid.Empty.Equals(job_Guid))
                                          {
                                              JobEquipmentLink linker = new JobEquipmentLink()
                                              {
                                                  LocalGuid = Guid.NewGuid(),
                                                  Equipment_Guid = EquipmentProcess.Equipment.LocalGuid,
                                                  ClientRefrigerantJob_Guid = job_Guid
                                              };
                                              GTO.Database.Save(linker, false);
                                          }
                                          // Runs once per item, after that item's save and link.
                                          await EquipmentProcess.CreateSequentialEquipmentItem();
                                      }
                                      GTO.Database.Commit();

                                      //remove the previous page from the stack.
                                      if (!Guid.Empty.Equals(job_Guid))
                                      {
                                          //Remove the EquipmentListView from the nav stack.
                                          var equipmentListView = Navigation.NavigationStack.FirstOrDefault(p => p is EquipmentListView);
                                          // In the job flow the EquipmentListView below this page
                                          // is removed first, so the PopAsync that follows skips
                                          // back past it.
                                          if (equipmentListView != null)
                                          {
                                              Navigation.RemovePage(equipmentListView);
                                          }
                                      }

                                      await Navigation.PopAsync();
                                  }
                                  else
                                  {
                                      await Application.Current.MainPage.DisplayAlert(AppResources.Pages_Customer_Equipment_IsValidWarningTitle, errorMessage, AppResources.App_Alert_OK);
                                  }
                              }else
                              { 
                                  await Application.Current.MainPage.DisplayAlert(AppResources.Pages_Customer_Equipment_IsValidWarningTitle, string.Format(AppResources.Pages_SomethingIsInvalid, AppResources.App_Quantity), AppResources.App_Alert_OK);
                              }
                                  IsBusy = false;
                              }));

        /// <summary>
        /// Builds the bold-highlighted summary shown in the confirmation popup from the quantity,
        /// type, ID range, make, model and product. Only fields that have values get a line.
        /// Convert.ToInt32 is reached only when IsAddingSequentialDecomIds is true, which Save has
        /// already checked with TryParse.
        /// </summary>
        private FormattedString CreateMessage(string decomId)
        {

            // ConfirmationMessage is one shared instance, so clearing it keeps spans from an
            // earlier Save attempt from piling up.
            ConfirmationMessage.Spans.Clear();

            ConfirmationMessage.Spans.Add(new Span { Text = $"{Environment.NewLine}{ AppResources.App_ActionSheet_Add } " });

            //Quantity
            ConfirmationMessage.Spans.Add(new Span { Text = NumberToCreate.ToString() + " ", FontAttributes = FontAttributes.Bold, FontSize = (Device.GetNamedSize(NamedSize.Large, typeof(Label))) });

            ConfirmationMessage.Spans.Add(new Span { Text = $"{string.Format(AppResources.App_NumberItems, AppResources.App_Bulk)}{Environment.NewLine}{ AppResources.Pages_FGas_CreateJobEquipmentTypeText }: " });
            //Equipment Type
            ConfirmationMessage.Spans.Add(new Span { Text = $"{SelectedEquipmentType?.EquipmentTypeName ?? Environment.NewLine}", FontAttributes = FontAttributes.Bold });

            if (IsAddingSequentialDecomIds)
            {
                ConfirmationMessage.Spans.Add(new Span { Text = $"{ AppResources.App_Sequential } { DecommissionId }: " });
                ConfirmationMessage.Spans.Add(new Span { Text = $"{decomId.Trim()}", FontAttributes = FontAttributes.Bold });
                ConfirmationMessage.Spans.Add(new Span { Text = $" - " });
                // Last ID of the range keeps the width of the first. For "0045" and quantity 3: 45
                // + 3 - 1 = 47, padded to four digits gives "0047".
                ConfirmationMessage.Spans.Add(new Span { Text = $"{((Convert.ToInt32(decomId) + NumberToCreate) - 1).ToString().PadLeft(decomId.Trim().Length, '0')}{Environment.NewLine}", FontAttributes = FontAttributes.Bold });
            }

            // Make and model lines appear only when the equipment has non-blank values.
            if (!String.IsNullOrWhiteSpace(EquipmentProcess.Equipment.Make))
            {
                ConfirmationMessage.Spans.Add(new Span { Text = $"{AppResources.Pages_Customer_Equipment_MakeLabel}: " });
                ConfirmationMessage.Spans.Add(new Span { Text = $"{EquipmentProcess.Equipment.Make}{Environment.NewLine}", FontAttributes = FontAttributes.Bold });
            }

            if (!String.IsNullOrWhiteSpace(EquipmentProcess.Equipment.Model))
            {
                ConfirmationMessage.Spans.Add(new Span { Text = $"{ AppResources.Pages_Customer_Equipment_ModelLabel }: " });
                ConfirmationMessage.Spans.Add(new Span { Text = $"{EquipmentProcess.Equipment.Model}{Environment.NewLine}", FontAttributes = FontAttributes.Bold });
            }

            // The placeholder product and a null selection both give 0 here, so no product line is
            // added.
            if ((SelectedProduct?.ServerID ?? 0) != 0)
            {
                ConfirmationMessage.Spans.Add(new Span { Text = $"{ AppResources.Pages_FGas_GasUsageProductLabel}: " });
                ConfirmationMessage.Spans.Add(new Span { Text = $"{SelectedProduct.ProductName}{Environment.NewLine}", FontAttributes = FontAttributes.Bold });
            }

            return ConfirmationMessage;
        }

    }
}
