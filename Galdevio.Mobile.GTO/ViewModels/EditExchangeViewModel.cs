/*
 * Backs an edit screen for a cylinder already in vessel stock. The constructor finds the cylinder
 * group that holds the given vessel stock guid and copies its current weight, capacity and first
 * product key into the Previous fields. InitModels then loads the product list and preselects a
 * product, so it must run after the constructor. SaveCommand validates the edited values and asks
 * for a reference through a popup. Only if the weight or first product key now differs from that
 * snapshot does it write vessel usage records, inside one database transaction, before closing the
 * page.
 */
using Galdevio.Mobile.GTO.Data.Models;
using Galdevio.Mobile.GTO.Helpers;
using Galdevio.Mobile.GTO.Interfaces;
using Galdevio.Mobile.GTO.Models.Core;
using Galdevio.Mobile.GTO.Models.Stock;
using Galdevio.Mobile.GTO.Views.PopUps;
using Galdevio.Mobile.Locale;
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;
using AppResources = Galdevio.Mobile.Locale.AppResources;

namespace Galdevio.Mobile.GTO.ViewModels
{
    public class EditExchangeViewModel : BaseViewModel, Interfaces.ViewModels.IBaseViewModel
    {
        private IGTO GTO;
        private IPopup _popup;

        /// <summary>
        /// Bound model shared by all members: the constructor and InitModels fill it, and
        /// SaveCommand reads the user's edits back from it.
        /// </summary>
        public ExchangeCylinderModel Cylinder { get => _cylinder; set => SetProperty(ref _cylinder, value); } private ExchangeCylinderModel _cylinder = new ExchangeCylinderModel(true);

        public EditExchangeViewModel(IGTO gTO, Guid vesselStockGuid, IPopup popup = null)
        {
            GTO = gTO;
            _popup = popup;

            var CylinderGroupList = GTO.Database.GetList<CylinderGroup>(VesselStockCore.ListOfCFMGroups_InStock_Query);
            // Takes the first group whose VesselStock_GuidList contains the guid; gives null when
            // the list is null or no group matches.
            var cylinderGroup = CylinderGroupList?.Where(x => x.VesselStock_GuidList.Where(y => y.Equals(vesselStockGuid)).Any()).FirstOrDefault();

            // Edit Exchange was called for a cylinder in stock, and should have a cylinder group!
            if (cylinderGroup == null)
            {
                // Leaves CylinderGroup and CylinderGroupList unassigned, so InitModels skips
                // product preselection through its null checks.
                return;
            }

            Cylinder.CylinderGroup = cylinderGroup;

            // These snapshots are the baseline that SaveCommand compares against, to decide
            // whether usage records are needed.
            Cylinder.CylinderGroup.PreviousWeight = Cylinder.CylinderGroup.CurrentWeight;

            Cylinder.CylinderGroup.PreviousCapacity = Cylinder.CylinderGroup.Capacity;
            Cylinder.CylinderGroup.PreviousProductKey = Cylinder.CylinderGroup.ContainsProductKeyList.FirstOrDefault();

            Cylinder.CylinderGroupList = CylinderGroupList;

            Cylinder.IsEditOperation = true;
        }

        /// <summary>
        /// Orders products favourites first, then by name; for example, favourite "Z" comes before
        /// non-favourite "A".
        /// </summary>
        public async Task InitModels()
        {
            // Prefill Product
            var _favouriteProductData = await GTO.LogonDatabase.GetFavoriteItems(typeof(Data.Models.StaticTables.Product), GTO);
            var ProductList = GTO.Database.GetList<Data.Models.StaticTables.Product>()
                .Select(x =>
                {
                    // Sets IsFavourite on each product object inside the projection, so the later
                    // ordering sorts on the freshly set flag.
                    x.IsFavourite = Helpers.Extensions.IsFavourite(x, _favouriteProductData);
                    return x;
                })
                .OrderByDescending(x => x.IsFavourite)
                .ThenBy(x => x.ProductName)
                .ToList();

            Cylinder.ProductList = ProductList;

            // With exactly one product key, matches a product whose ServerID text equals
            // ContainsProductKeys; with several keys, the branch below picks the product named MIX
            // in any letter case; with none, SelectedProduct is left as it was.
            if (Cylinder.CylinderGroup != null && Cylinder.CylinderGroup.ContainsProductKeyList.Any() && Cylinder.CylinderGroup.ContainsProductKeyList.Count == 1)
            {
                Cylinder.SelectedProduct = ProductList?.FirstOrDefault(x => x.ServerID.ToString() == Cylinder.CylinderGroup.ContainsProductKeys);
            }
            else if (Cylinder.CylinderGroup != null && Cylinder.CylinderGroup.ContainsProductKeyList.Any() && Cylinder.CylinderGroup.ContainsProductKeyList.Count > 1)
            {
                Cylinder.SelectedProduct = ProductList?.FirstOrDefault(x => x.ProductName.ToUpper() == "MIX");
            }

            // Only ever sets the flag to true, and only when the selected product has a non-zero
            // ServerID; it is never cleared here.
            if (Cylinder.SelectedProduct != null && Cylinder.SelectedProduct.ServerID != 0)
            {
                Cylinder.IsProductAvailable = true;
            }
        }

        public void Unsubscribe()
        {
        }

        #region Save Button

        private ICommand _saveCommand;
        /// <summary>
        /// Built on first access and cached in _saveCommand, so every later read returns the same
        /// command.
        /// </summary>
        public ICommand SaveCommand => _saveCommand ??= new Command(async () =>
        {
            IsBusy = true;

            try
            {
                // Checks run in order: at least one product key, then a positive weight, then
                // purity within 0 to 100. For example, a purity of "101" shows an alert and
                // returns, and finally still clears IsBusy.
                if (Cylinder.CylinderGroup.ContainsProductKeyList?.Count > 0)
                {
                    double weight = Cylinder.CylinderGroup.CurrentWeight;
                    if (weight > 0)
                    {
                        // A non-numeric purity string makes double.Parse throw, which lands in the
                        // catch below.
                        double minPurity = double.Parse(Cylinder.CylinderGroup.MinPurityNonFormattedValue);
                        if (minPurity < 0 || minPurity > 100)
                        {
                            await App.Current.MainPage.DisplayAlert(AppResources.Pages_Customer_Equipment_IsValidWarningTitle, string.Format(AppResources.Pages_SomethingIsInvalid, AppResources.Pages_FGas_Purity), AppResources.App_Alert_OK);
                            return;
                        }

                        // First() takes the group's first vessel stock guid as the cylinder whose
                        // usages are written.
                        var vesselStockGuid = Cylinder.CylinderGroup.VesselStock_GuidList.First();

                        // Vessel Id
                        VesselStock cylinder = GTO.Database.Get<VesselStock>(x => x.LocalGuid.Equals(vesselStockGuid));

                        string editReference = string.Empty;

                        // If the popup has not been set, create a new one
                        if (_popup == null)
                        {
                            _popup = new EnterReferenceView("Edit Exchange", "Enter reference", 50, true);
                        }

                        // Handle event triggered when popup is closed
                        _popup.OnPopupDisappearing += (o, i) => 
                        {
                            var enterReferenceViewModel = (EnterReferenceViewModel)_popup.BindingContext;
                            editReference = enterReferenceViewModel.Reference ?? string.Empty;
                        };

                        // Shows popup
                        var isReferenceValid = await _popup.Show();

                        // Handle return value if the enter reference popup didn't close with a valid result
                        if (!isReferenceValid)
                        {
                            // Cancelling returns before BeginTransaction, so nothing has been
                            // written.
                            IsBusy = false;
                            return;
                        }

                        // Groups all usage saves below so that Commit applies them together, and
                        // Rollback in the catch discards them on an exception.
                        GTO.Database.BeginTransaction();

                        // When neither the weight nor the first product key changed, no records
                        // are written and the page simply closes after Commit.
                        if (Cylinder.CylinderGroup.PreviousWeight != Cylinder.CylinderGroup.CurrentWeight || Cylinder.CylinderGroup.PreviousProductKey != Cylinder.CylinderGroup.ContainsProductKeyList?.FirstOrDefault())
                        {
                            // Produce correct negative vesselusages, 1 for each content, since the amount has changed
                            var cylinderContentsBeforeEdit = VesselContentsHelper.CylinderContents(cylinder.LocalGuid, Guid.Empty, GTO, false);
                            for (int z = 0; z < cylinderContentsBeforeEdit.Count; z++)
                            {
                                var cylinderContent = cylinderContentsBeforeEdit[z];
                                // Rounds each content to 2 decimals; the sign picks InOutKey and
                                // the magnitude is stored. For example, -3.456 becomes Amount 3.46
                                // with InOutKey 1, while 0 or a positive amount gets InOutKey 2.
                                var amount = Math.Round(cylinderContent.Amount * 1.0, 2);
                                var purity = cylinderContent.Purity;
                                var contentProductKey = cylinderContent.ProductKey;

                                VesselUsage vesselEditVesselUsage = new VesselUsage()
                                {
                                    LocalGuid = Guid.NewGuid(),
                                    VesselStock_Guid = cylinder.LocalGuid,
                                    VesselUsageTypeKey = 5,
                                    ProductKey = contentProductKey,
                                    Purity = purity,
                                    Amount = Math.Abs(amount),
                                    WasteConsignmentNotes = editReference,
                                    InOutKey = amount < 0.0 ? 1 : 2,
                                    CylinderNumber = cylinder.CylinderNumber
                                };
                                GTO.Database.Save(vesselEditVesselUsage, false);
                            }

                            // After one record per previous content, adds a single record carrying
                            // the edited weight, first product key and purity, with InOutKey 1.
                            VesselUsage vesselEditVesselUsage2 = new VesselUsage()
                            {
                                LocalGuid = Guid.NewGuid(),
                                VesselStock_Guid = cylinder.LocalGuid,
                                ProductKey = Cylinder.CylinderGroup.ContainsProductKeyList.FirstOrDefault(),
                                Purity = Convert.ToDouble(Cylinder.CylinderGroup.MinPurityNonFormattedValue),
                                Amount = Cylinder.CylinderGroup.CurrentWeight,
                                InOutKey = 1,
                                VesselUsageTypeKey = 7
                            };
                            GTO.Database.Save(vesselEditVesselUsage2, false);
                        }

                        GTO.Database.Commit();
                        // Closes the page only after the transaction has committed.
                        await Navigation.PopAsync();
                    }
                    else
                    {
                        // Reached when the weight is zero or negative, while at least one product
                        // key exists.
                        await App.Current.MainPage.DisplayAlert(AppResources.Pages_Customer_Equipment_IsValidWarningTitle, AppResources.Models_GasUsage_GasUsageAmountMustBePositive, AppResources.App_Alert_OK);
                    }
                }
                else
                {
                    await App.Current.MainPage.DisplayAlert(AppResources.Pages_Customer_Equipment_IsValidWarningTitle, string.Format(AppResources.Pages_SomethingIsInvalid, AppResources.Pages_FGas_GasUsageProductLabel), AppResources.App_Alert_OK);
                }
            }
            catch (Exception exc)
            {
                // Reports the exception to "OnError" subscribers before rolling back the database
                // transaction.
                MessagingCenter.Send<object, Exception>(this, "OnError", exc);
                GTO.Database.Rollback();
            }
            finally
            {
                // Runs on every path, including the early returns, so the busy indicator is always
                // cleared.
                IsBusy = false;
            }
        });

        #endregion
    }
}
