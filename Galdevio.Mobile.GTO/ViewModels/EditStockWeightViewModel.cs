/*
 * Drives the page that records a weight change (usage) against one stock cylinder. The constructor
 * stores its dependencies and starts InitModels without awaiting it. InitModels loads the product
 * and direction lists with favourites first, creates a VesselUsageCore tied to the cylinder's
 * stock record, and fills the amount, purity, weight label and current detail text before
 * subscribing to messages. The direction, product and amount commands pass choices to VesselUsage
 * and rebuild the NewDetail preview. OpenGrossTare can fill in the amount and direction from a
 * popup, and Save validates through VesselUsage, may ask to confirm an overfill, then saves and
 * leaves the page.
 */
using Galdevio.Mobile.GTO.Data.Models.StaticTables;
using Galdevio.Mobile.GTO.Helpers;
using Galdevio.Mobile.GTO.Interfaces;
using Galdevio.Mobile.GTO.Interfaces.ICore;
using Galdevio.Mobile.GTO.Interfaces.ViewModels;
using Galdevio.Mobile.GTO.Models.Core;
using Galdevio.Mobile.GTO.Views.PopUps;
using Galdevio.Mobile.Locale;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace Galdevio.Mobile.GTO.ViewModels
{
    public class EditStockWeightViewModel : BaseViewModel, IBaseViewModel
    {
        private VesselStockCore cylinder;
        private Product prod;
        private List<Product> prodlist;
        private List<InOut> direction;
        private InOut _selectedInOut;
        private bool purityvisible;
        private VesselUsageCore vesseulusage;
        private IGTO GTO;
        private IEquipmentCore _equipmentCore;

        /// <summary>
        /// Holds the amount exactly as typed; SetNewDetail parses it and Save passes it unparsed to
        /// CheckOrReturnErrorMessage.
        /// </summary>
        private string amountculture = string.Empty;

        private string puritycultrue = string.Empty;
        private string detail = string.Empty;
        private string weightlable = string.Empty;
        /// <summary>
        /// Starts empty, so no preview shows until SetNewDetail has both a direction and a product.
        /// </summary>
        private FormattedString newdetail = new FormattedString();

        public VesselStockCore Cylinder
        {
            get
            {
                return cylinder;
            }
            set
            {
                SetProperty(ref cylinder, value);
            }
        }

        public Product SelectedProduct
        {
            get
            {
                return prod;
            }
            set
            {
                SetProperty(ref prod, value);
            }
        }

        public List<Product> ProductList
        {
            get
            {
                return prodlist;
            }
            set
            {
                SetProperty(ref prodlist, value);
            }
        }

        public List<InOut> InOutList
        {
            get
            {
                return direction;
            }
            set
            {
                SetProperty(ref direction, value);
            }
        }

        public InOut SelectedInOut
        {
            get { return _selectedInOut; }
            set { SetProperty(ref _selectedInOut, value); }
        }

        public string Amount_Culture
        {
            get { return amountculture; }
            set { SetProperty(ref amountculture, value); }
        }

        public string Purity_Culture
        {
            get { return puritycultrue; }
            set { SetProperty(ref puritycultrue, value); }
        }

        public string CylinderNumberLabel
        {
            get
            {
                return AppResources.Pages_FGas_GasUsageCylinderNumberLabel;
            }
        }

        public string SaveText
        {
            get
            {
                return AppResources.App_SaveButton;
            }
        }

        public string GasUsageInOutLabel
        {
            get
            {
                return AppResources.Pages_FGas_GasUsageInOutLabel;
            }
        }

        public string PurityLabel
        {
            get
            {
                return AppResources.Pages_FGas_Purity;
            }
        }

        public string ProductLabel
        {
            get
            {
                return AppResources.Pages_FGas_GasUsageProductLabel;
            }
        }

        public string ReferenceLabel
        {
            get
            {
                return AppResources.Pages_Stock_StockReferenceLabel;
            }
        }

        public bool PurityVisible
        {
            get { return purityvisible; }
            set { SetProperty(ref purityvisible, value); }
        }

        public string DetailByProduct
        {
            get { return detail; }
            set { SetProperty(ref detail, value); }
        }

        public string WeightLabel
        {
            get { return weightlable; }
            set { SetProperty(ref weightlable, value); }
        }

        public VesselUsageCore VesselUsage
        {
            get { return vesseulusage; }
            set { SetProperty(ref vesseulusage, value); }
        }

        public FormattedString NewDetail
        {
            get { return newdetail; }
            set { SetProperty(ref newdetail, value); }
        }

        /// <summary>
        /// InitModels is not awaited, so ProductList, InOutList and VesselUsage stay null until it
        /// finishes; the commands that use VesselUsage depend on it having completed.
        /// </summary>
        public EditStockWeightViewModel(VesselStockCore cylinder, IGTO gTO, IEquipmentCore equipmentCore)
        {
            GTO = gTO;
            _equipmentCore = equipmentCore;

            Cylinder = cylinder;

            InitModels().SafeFireAndForget(false);
        }

        public async Task InitModels()
        {
            // Favourites are read once and used to flag both lists below.
            var favouriteData = await GTO.LogonDatabase.GetAllFavoriteItems(GTO);
            // Select sets IsFavourite on each Product object in place, then the list is sorted
            // with favourites first and by name within each group.
            ProductList = GTO.Database.GetList<Product>().Select(x => { x.IsFavourite = Extensions.IsFavourite(x, favouriteData); return x; })
                   .OrderByDescending(x => x.IsFavourite).ThenBy(x => x.ProductName).ToList();
            InOutList = GTO.Database.GetList<InOut>().Select(x => { x.IsFavourite = Extensions.IsFavourite(x, favouriteData); return x; })
                   .OrderByDescending(x => x.IsFavourite).ThenBy(x => x.InOutName).ToList();

            // The usage record gets a fresh Guid and is linked to this stock entry through its
            // LocalGuid.
            VesselUsage = await VesselUsageCore.InitAsync(Guid.NewGuid(), Cylinder.VesselStock.CylinderNumber, GTO, _equipmentCore, stockGuid: Cylinder.VesselStock.LocalGuid);

            Amount_Culture = VesselUsage.VesselUsage.Amount.ToString();

            Purity_Culture = VesselUsage.VesselUsage.Purity.ToString();

            // Uses the first engineer record not marked deleted; region key 4 selects the pound
            // unit and any other key selects the kilo unit.
            var engineerData = GTO.Database.Get<Data.Models.OtherTables.EngineerData>(x => !x.Deleted);
            WeightLabel = string.Format(AppResources.Pages_FGas_GasUsageAmountLabel, engineerData.GaldevioRegionKey == 4 ? AppResources.Unit_Pound : AppResources.Unit_Kilo);

            // With product name "Gas", a current weight of 12 and a capacity of 20, this gives
            // "Gas (12/20)". A blank or missing name gives "(12/20)".
            DetailByProduct = (string.IsNullOrWhiteSpace(Cylinder.Product?.ProductName ?? string.Empty) ? "(" : Cylinder.Product.ProductName + " (") + Cylinder.CurrentWeight() + "/" + Cylinder.VesselStock.Capacity + ")";

            Subscribe();
        }

        private void Subscribe()
        {
            // Messages are keyed by this class's name; the string argument names a property of
            // this view model, which is set by reflection to the sent Product on the main thread,
            // so it must be a property that accepts a Product.
            MessagingCenter.Subscribe<Product, string>(this, GetType().Name, (item, property) =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    GetType().GetProperty(property).SetValue(this, item);
                });
            }, null);
        }

        /// <summary>
        /// Removes the subscription made in Subscribe for this instance.
        /// </summary>
        public void Unsubscribe()
        {
            MessagingCenter.Unsubscribe<Product, string>(this, GetType().Name);
        }

        /// <summary>
        /// Builds the after-change preview and does nothing if the amount does not parse or if the
        /// direction or product is unset. Example: amount "2.5", current weight 10, capacity 20
        /// gives "(12.5/20) [2.5]" for ServerID 1, and "(7.5/20) [-2.5]" for ServerID 2.
        /// </summary>
        private void SetNewDetail(string amount)
        {
            if (double.TryParse(amount, out double res))
            {
                if (SelectedInOut != null && SelectedProduct != null)
                {
                    var fs = new FormattedString();
                    // ServerID 1 adds the amount, ServerID 2 subtracts it, and any other direction
                    // gives 0. The result is rounded to two decimals.
                    var newamount = Math.Round(SelectedInOut.ServerID == 1 ? res : SelectedInOut.ServerID == 2 ? -1 * res : 0, 2);
                    var newweight = Cylinder.CurrentWeight() + newamount;
                    fs.Spans.Add(new Span()
                    {
                        Text = (string.IsNullOrWhiteSpace(SelectedProduct.ProductName) ? "(" : SelectedProduct.ProductName + " (") + newweight + "/" + Cylinder.VesselStock.Capacity + ")"
                    });
                    // A negative change uses PrimaryColor from the first merged resource
                    // dictionary; a zero or positive change uses the fixed hex colour.
                    fs.Spans.Add(new Span() { Text = " [" + newamount + "]", TextColor = newamount < 0 ? (Color)Application.Current.Resources.MergedDictionaries.First()["PrimaryColor"] : Color.FromHex("00A92A") });
                    NewDetail = fs;
                }
            }
        }

        private ICommand _amountchanged;
        /// <summary>
        /// Receives the raw entry text on each change and only refreshes the preview.
        /// </summary>
        public ICommand AmountChanged => _amountchanged ?? (_amountchanged = new Command<string>(async (text) =>
        {
            IsBusy = true;

            SetNewDetail(text);

            IsBusy = false;
        }));

        private ICommand _directionSelected;
        /// <summary>
        /// A null item clears SelectedInOut but leaves PurityVisible, VesselUsage and the preview
        /// as they were.
        /// </summary>
        public ICommand DirectionSelected => _directionSelected ?? (_directionSelected = new Command<InOut>(async (item) =>
        {
            IsBusy = true;

            SelectedInOut = item;

            if (SelectedInOut != null)
            {
                PurityVisible = SelectedInOut.ServerID == 1;

                // VesselUsage is updated before the preview is rebuilt from the current amount
                // text.
                await VesselUsage.SetDirection(SelectedInOut);

                SetNewDetail(Amount_Culture);
            }

            IsBusy = false;
        }));

        private ICommand _productSelected;

        /// <summary>
        /// Same flow as DirectionSelected: a null product is stored, but VesselUsage and the
        /// preview are left unchanged.
        /// </summary>
        public ICommand ProductSelected => _productSelected ?? (_productSelected = new Command<Product>(async (selectedProduct) =>
        {
            IsBusy = true;
            SelectedProduct = selectedProduct;
            if (SelectedProduct != null)
            {
                await VesselUsage.SetProduct(SelectedProduct);

                SetNewDetail(Amount_Culture);
            }
            IsBusy = false;
        }));

        private ICommand _openGrossTare;
        /// <summary>
        /// The popup's direction and net weight are read in its Disappearing handler, so they are
        /// available once Show returns. If no direction was chosen, the net stays 0.
        /// </summary>
        public ICommand OpenGrossTare => _openGrossTare ?? (_openGrossTare = new Command(async () =>
        {
            double potentialNet = 0;
            int potentialDirection = 0;
            GrossTareView refPagePopup = new GrossTareView(AppResources.Pages_ProductInfo_ProductInfoWeightLabel, GTO);
            refPagePopup.Disappearing += (o, i) =>
            {
                potentialDirection = ((GrossTareViewModel)refPagePopup.BindingContext).Direction?.ServerID ?? 0;
                potentialNet = potentialDirection != 0 ? Convert.ToDouble(((GrossTareViewModel)refPagePopup.BindingContext).Net) : 0;
            };
            if (await refPagePopup.Show())
            {
                // The sign is dropped because the direction carries it. The value is formatted in
                // the current culture, which is the same culture double.TryParse uses in
                // SetNewDetail.
                Amount_Culture = Math.Abs(potentialNet).ToString(CultureInfo.CurrentCulture);
                // If no InOut has the returned ServerID, FirstOrDefault gives null and
                // DirectionSelected clears the selection.
                if (potentialDirection != 0) DirectionSelected.Execute(InOutList.Where(x => x.ServerID == potentialDirection).FirstOrDefault());
            }
        }));

        private ICommand _save;
        /// <summary>
        /// Validation errors stop the save and show an alert. An overfill hint shows a confirm
        /// popup with a length of 50 and no reference field; cancelling it returns with nothing
        /// saved and the page still open.
        /// </summary>
        public ICommand Save
        {
            get
            {
                return _save ?? (_save = new Command(async () =>
                {
                    IsBusy = true;

                    var message = await VesselUsage.CheckOrReturnErrorMessage(Amount_Culture, Purity_Culture);
                    if (string.IsNullOrWhiteSpace(message))
                    {
                        var overFillHint = await VesselUsage.CheckOverFillAndReturnMessage();
                        if (overFillHint.Spans.Count > 0)
                        {
                            var refPagePopup = new EnterReferenceView(AppResources.Pages_FGas_JobIsValidWarning, overFillHint, 50, false);

                            if (!await refPagePopup.Show())
                            {
                                IsBusy = false;
                                return;
                            }
                        }

                        VesselUsage.Save();

                        // IsBusy is cleared before navigating away because the page closes after
                        // PopAsync.
                        IsBusy = false;
                        await Navigation.PopAsync();
                        return;
                    }
                    else
                        await App.Current.MainPage.DisplayAlert(AppResources.Pages_FGas_GasUsageIsValidWarningTitle, message, AppResources.App_Alert_OK);

                    IsBusy = false;
                }));
            }
        }
    }
}
