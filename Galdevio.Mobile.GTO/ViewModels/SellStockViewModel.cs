/*
 * Moves a group of cylinders to a customer location as a sale, a pickup or a return, with an
 * optional job. The constructor stores the group, the location, the customer, the job and three
 * mode flags, and fills the display strings from the group's first core cylinder. The sell command
 * checks the typed quantity against the group's GUID list and asks for a reference in a popup. It
 * then saves one location record per cylinder, plus a job link when a job is set, removes pages
 * left behind on the navigation stack and pops this page.
 */
using System;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Input;

using Galdevio.Mobile.GTO.Data;
using Galdevio.Mobile.GTO.Data.Models;
using Galdevio.Mobile.GTO.Data.Models.OtherTables;
using Galdevio.Mobile.GTO.Interfaces;
using Galdevio.Mobile.GTO.Interfaces.ViewModels;
using Galdevio.Mobile.GTO.ViewModels;
using Galdevio.Mobile.GTO.Models.Stock;
using Galdevio.Mobile.GTO.Views.Customer;
using Galdevio.Mobile.GTO.Views.PopUps;
using Galdevio.Mobile.GTO.Views.Stock;
using Galdevio.Mobile.Locale;

using Xamarin.Forms;

using System.Linq;
using Galdevio.Mobile.GTO.Models.Core;
using Galdevio.Mobile.GTO.Helpers;

namespace Galdevio.Mobile.GTO.ViewModels
{
    public class SellStockViewModel : BaseViewModel, IBaseViewModel
    {
        /// <summary>
        /// First core cylinder of the group; its product name, current weight and capacity make up
        /// the detail text.
        /// </summary>
        private VesselStockCore _SingleItem;
        private CylinderGroup _AllStockItems;
        /// <summary>
        /// Guid.Empty means no job: no links are written and a different set of pages is removed
        /// after saving.
        /// </summary>
        private Guid _Job;
        public ILocation Location { get => location; set => SetProperty(ref location, value); }
        public EngineerData EngineerData { get => settings; set => SetProperty(ref settings, value); }
        public IEndCustomer Customer { get => customer; set => SetProperty(ref customer, value); }
        public bool IsReturning { get => isreturning; set => SetProperty(ref isreturning, value); }
        public bool IsToWholesaler { get => istowholesaler; set => SetProperty(ref istowholesaler, value); }
        public bool IsPickup { get => ispickup; set => SetProperty(ref ispickup, value); }

        private ILocation location;
        private EngineerData settings;
        private IEndCustomer customer;
        private bool isreturning;
        private bool istowholesaler, ispickup;
        private IGTO GTO;

        public SellStockViewModel(CylinderGroup _stockItem, ILocation location, IEndCustomer customer, Guid _job, bool returning, bool toWholesaler, bool pickup, IGTO gTO)
        {
            GTO = gTO;
            _AllStockItems = _stockItem;
            _SingleItem = _stockItem.CoreCylinders.FirstOrDefault();
            _Job = _job;
            Location = location;
            Customer = customer;
            IsReturning = returning;
            IsToWholesaler = toWholesaler;
            IsPickup = pickup;
            // The label shows how many cylinders the group holds, e.g. "3" for three GUIDs, while
            // Quantity itself starts at "1".
            QuantityString = _AllStockItems.VesselStock_GuidList.Count().ToString();
            // Example: a product named "R32" with weight 5 and capacity 9 gives "R32 (5/9)"; a
            // blank or missing product name gives "(5/9)".
            DetailByProduct = $"{(string.IsNullOrWhiteSpace(_SingleItem.Product?.ProductName ?? string.Empty) ? "(" : _SingleItem.Product.ProductName + " (")}{_SingleItem.CurrentWeight()}/{_SingleItem.VesselStock.Capacity})";
            CylinderNumber = _AllStockItems.CylinderNumber;

            // InitModels contains no await, so it runs to completion before the constructor
            // returns and EngineerData is already set.
            InitModels().SafeFireAndForget();
        }

        public async Task InitModels()
        {
            // Takes the first non-deleted engineer record; only pickups use it, for the engineer
            // name and key on each saved record.
            EngineerData = GTO.Database.Get<EngineerData>(x => !x.Deleted);
        }

        public void Unsubscribe()
        {
            // do nothing
        }

        /// <summary>
        /// The title follows the same mode rule as the sell command: Return when returning,
        /// otherwise Pickup or Sell; the result is true when OK is chosen.
        /// </summary>
        private async Task<bool> ConfirmSell()
        {
            return await Application.Current.MainPage.DisplayAlert(
                !IsReturning ? (IsPickup ? AppResources.App_ActionSheet_Pickup : AppResources.App_ActionSheet_Sell) : AppResources.App_ActionSheet_Return,
                $"{Quantity} {CylinderNumber}{Environment.NewLine}{Customer.CustomerName}, {Location.LocationName}",
                AppResources.App_Alert_OK, AppResources.App_Alert_Cancel);
        }

        /// <summary>
        /// Shared by all three rejection branches of the sell command: non-numeric, below one, or
        /// more than the group holds.
        /// </summary>
        private async Task AlertInvalidAmount()
        {
            await Application.Current.MainPage.DisplayAlert(
                "#",
                AppResources.Pages_FGas_GasUsageInvalidAmountWarningText,
                AppResources.App_Alert_OK);
        }

        private string quanitytstring = string.Empty;
        public string QuantityString { get => quanitytstring; set => SetProperty(ref quanitytstring, value); }

        private string detailbyproduct = string.Empty;
        public string DetailByProduct { get => detailbyproduct; set => SetProperty(ref detailbyproduct, value); }

        private string cylindernumber = string.Empty;
        public string CylinderNumber { get => cylindernumber; set => SetProperty(ref cylindernumber, value); }

        public string QuantityLabel { get => "#"; }
        public string CustomerLabel { get => AppResources.Pages_Customer_Customer_Customer; }
        public string LocationLabel { get => AppResources.Pages_Customer_LocationLocationNameLabel; }

        /// <summary>
        /// Raw user text; it is parsed only when the sell command runs.
        /// </summary>
        private string _quantity = "1";
        public string Quantity { get => _quantity; set => SetProperty(ref _quantity, value); }

        private ICommand _sellPressed;

        /// <summary>
        /// The command is created on first access and cached in _sellPressed.
        /// </summary>
        public ICommand SellPressed => _sellPressed ?? (_sellPressed = new Command(async () =>
        {
            int qty = 0;
            // Text that is not an integer, such as an empty string, is rejected with the
            // invalid-amount alert.
            if (int.TryParse(Quantity, out qty))
            {
                if (qty >= 1)
                {
                    // The upper bound is the GUID count, so the loop below indexes only existing
                    // entries; e.g. 3 GUIDs with a quantity of 4 shows the alert.
                    if (qty <= _AllStockItems.VesselStock_GuidList.Count())
                    {
                        string reference = string.Empty;

                        StringBuilder content = new StringBuilder();
                        // A return to the wholesaler lists the wholesaler label and "cylinder
                        // [quantity]"; every other mode shows quantity, cylinder, customer and
                        // location.
                        if (IsReturning && IsToWholesaler)
                        {
                            content.Append(AppResources.Pages_Stock_StockWholesalerLabel + ":");
                            content.Append(Environment.NewLine + CylinderNumber + " [" + Quantity + "]");
                        }
                        else
                        {
                            content.Append($"{Quantity} {CylinderNumber}{Environment.NewLine}{Customer.CustomerName}, {Location.LocationName}");
                        }

                        string actionSheetType = !IsReturning ? (IsPickup ? AppResources.App_ActionSheet_Pickup : AppResources.App_ActionSheet_Sell) : AppResources.App_ActionSheet_Return;

                        EnterReferenceView refPagePopup = new EnterReferenceView(actionSheetType, content.ToString(), 50, true, "");
                        // The reference is read from the popup's view model when it disappears; a
                        // null reference becomes an empty string.
                        refPagePopup.Disappearing += (object o, EventArgs i) =>
                        {
                            var rViewModel = (EnterReferenceViewModel)refPagePopup.BindingContext;
                            reference = rViewModel.Reference ?? string.Empty;
                        };
                        // Records are written only when Show returns true; otherwise nothing is
                        // saved and this page stays open.
                        if (await refPagePopup.Show())
                        {
                            for (int i = 0; i < qty; i++)
                            {
                                // The first qty GUIDs in list order are moved; the rest of the
                                // group is untouched.
                                var _SingleItemGuid = _AllStockItems.VesselStock_GuidList[i];

                                // The type key is Returned for a wholesaler return, Reassign for
                                // any other return, EngineerTransfer for a pickup and
                                // SellToCustomer otherwise; engineer name and key are filled only
                                // for pickups.
                                VesselStockLocation model = new VesselStockLocation()
                                {
                                    VesselStockLocationTypeKey = IsReturning ? (IsToWholesaler ? (int)CylinderLocation.VesselStockLocationTypeKey.Returned : (int)CylinderLocation.VesselStockLocationTypeKey.Reassign) : (IsPickup ? (int)CylinderLocation.VesselStockLocationTypeKey.EngineerTransfer : (int)CylinderLocation.VesselStockLocationTypeKey.SellToCustomer),
                                    LocalGuid = Guid.NewGuid(),
                                    Location_Guid = Location.LocalGuid,
                                    VesselStock_Guid = _SingleItemGuid,
                                    Reference = reference,
                                    EngineerName = IsPickup ? EngineerData.FullName : string.Empty,
                                    EngineerKey = IsPickup ? EngineerData.ServerID : 0
                                };
                                GTO.Database.Save(model, false);

                                // Each location record gets its own link to the job, so a job with
                                // a quantity of 3 gains three links.
                                if (!Guid.Empty.Equals(_Job))
                                {
                                    var link = new JobLinkVessel()
                                    {
                                        LocalGuid = Guid.NewGuid(),
                                        ClientRefrigerantJob_Guid = _Job,
                                        VesselStockLocation_Guid = model.LocalGuid,
                                    };
                                    GTO.Database.Save(link, false);
                                }
                            }

                            // Removes intermediate pages so the pop below skips them: CFMView2
                            // when a job is set, otherwise the customer list and the location list
                            // pages.
                            if (!Guid.Empty.Equals(_Job))
                            {
                                var CFMPage = Navigation.NavigationStack.FirstOrDefault(p => p is Galdevio.Mobile.GTO.Views.Stock.CFMView2);
                                if (CFMPage != null)
                                    Navigation.RemovePage(CFMPage);
                            }
                            else
                            {
                                var addcusPage = Navigation.NavigationStack.FirstOrDefault(p => p is Galdevio.Mobile.GTO.Views.Customer.CustomerListView);
                                if (addcusPage != null)
                                    Navigation.RemovePage(addcusPage);

                                var addlocPage = Navigation.NavigationStack.FirstOrDefault(p => p is Galdevio.Mobile.GTO.Views.Customer.LocationListView);
                                if (addlocPage != null)
                                    Navigation.RemovePage(addlocPage);
                            }

                            // Returns from this page only after every record and link for the
                            // chosen quantity has been saved.
                            await Navigation.PopAsync();
                        }
                    }
                    else
                    {
                        await AlertInvalidAmount();
                    }
                }
                else
                {
                    await AlertInvalidAmount();
                }
            }
            else
            {
                await AlertInvalidAmount();
            }
        }));
    }
}
