/*
 * Backs one cylinder row in an exchange screen: the user picks or scans a cylinder and picks a
 * product, and the model copies those choices into its CylinderGroup. ProductSelectedCommand,
 * CylinderSelectedCommand and OpenScanner are bindable commands created on first use. The cylinder
 * command and a scan that matches CylinderGroupList both go through SetFields, which also infers
 * the product from ProductList. IsValid checks the cylinder, applies the product, weight and
 * purity rules only to collect operations, and stores the outcome in IsCylinderValid for binding.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Galdevio.Mobile.GTO.Data.Models.StaticTables;
using Galdevio.Mobile.GTO.Helpers;
using Galdevio.Mobile.GTO.Models.Stock;
using Xamarin.Forms;

namespace Galdevio.Mobile.GTO.Data.Models
{
    public class ExchangeCylinderModel : BaseModel, IEquatable<ExchangeCylinderModel>
    {

        public ExchangeCylinderModel(bool isCollectOperation)
        {
            IsCollectOperation = isCollectOperation;
            // Starts with a blank cylinder whose minimum purity text is "0", so a fresh model
            // passes the purity range check in IsValid.
            _cylinderGroup = new CylinderGroup { MinPurityNonFormattedValue = "0" };
        }


        public bool IsCollectOperation { get; set; }
        public bool IsEditOperation { get; set; }
        private CylinderGroup _cylinderGroup;
        public CylinderGroup CylinderGroup
        {
            get => _cylinderGroup;
            set => SetProperty(ref _cylinderGroup, value);
        }

        private bool _isProductAvailable;
        public bool IsProductAvailable { get => _isProductAvailable; set => SetProperty(ref _isProductAvailable, value); }

        Product _selectedProduct = new Product();
        List<CylinderGroup> _cylinderGroupList;
        List<Product> _productList;
        public List<CylinderGroup> CylinderGroupList { get => _cylinderGroupList; set => SetProperty(ref _cylinderGroupList, value); }
        public List<Product> ProductList { get => _productList; set => SetProperty(ref _productList, value); }

        public Product SelectedProduct { get => _selectedProduct; set => SetProperty(ref _selectedProduct, value); }

        ICommand _productSelectedCommand;
        /// <summary>
        /// Copies the chosen product's name and server ID into the cylinder and makes that key the
        /// only entry in ContainsProductKeys; a null selection clears SelectedProduct but leaves
        /// the cylinder unchanged.
        /// </summary>
        public ICommand ProductSelectedCommand =>
            _productSelectedCommand ??= new Command<Product>((Product selectedProduct) =>
            {
                SelectedProduct = selectedProduct;
                if (selectedProduct != null)
                {
                    CylinderGroup.Product = selectedProduct.ProductName;
                    CylinderGroup.ProductKey = selectedProduct.ServerID;
                    CylinderGroup.ContainsProductKeys = CylinderGroup.ProductKey.ToString();
                    IsProductAvailable = true;
                }
                return;
            });

        public ICommand CylinderSelectedCommand =>
            _cylinderSelectedCommand ??= new Command<CylinderGroup>((CylinderGroup selectedCylinder) =>
            {
                SetFields(selectedCylinder);
                return;
            });

        /// <summary>
        /// Adopts the chosen cylinder as CylinderGroup and records its current weight and capacity
        /// as the previous values.
        /// </summary>
        private void SetFields(CylinderGroup selectedCylinder)
        {
            CylinderGroup = selectedCylinder;
            CylinderGroup.VesselFound = true;
            CylinderGroup.PreviousWeight = CylinderGroup.CurrentWeight;
            CylinderGroup.PreviousCapacity = CylinderGroup.Capacity;

            // One contained product key selects the product with that server ID, several keys
            // select the product named MIX in any letter case, and no keys leave SelectedProduct
            // as it was.
            if (selectedCylinder.ContainsProductKeyList.Any() && selectedCylinder.ContainsProductKeyList.Count == 1)
            {
                SelectedProduct = ProductList?.FirstOrDefault(x => x.ServerID.ToString() == selectedCylinder.ContainsProductKeys);
            }
            else if (selectedCylinder.ContainsProductKeyList.Any() && selectedCylinder.ContainsProductKeyList.Count > 1)
            {
                SelectedProduct = ProductList?.FirstOrDefault(x => x.ProductName.ToUpper() == "MIX");
            }

            // IsProductAvailable is only set to true here, never back to false.
            if (SelectedProduct != null && !string.IsNullOrWhiteSpace(SelectedProduct.ProductName))
            {
                IsProductAvailable = true;
            }
        }

        ICommand _openScanner;
        ICommand _cylinderSelectedCommand;

        public ICommand OpenScanner => _openScanner ??= new Command(

                        async (obj) =>
                        {
                            string scanResult = string.Empty;
                            try
                            {
                                var result = await Scanner.GetScannerData();
                                scanResult = result;
                            }
                            catch (Exception ex)
                            {
                                scanResult = ex.Message;
                            }
                            // Any non-blank scan result is written to CylinderNumber even when no
                            // listed cylinder matches; a case-insensitive match on cylinder number
                            // also loads that cylinder's fields.
                            if (!string.IsNullOrWhiteSpace(scanResult))
                            {
                                CylinderGroup.CylinderNumber = scanResult;
                                var group = CylinderGroupList?.Where(x => x.CylinderNumber.Equals(scanResult, StringComparison.InvariantCultureIgnoreCase))?.FirstOrDefault();
                                if (group != null)
                                {
                                    SetFields(group);
                                }
                            }
                        }
                    );
        bool _isCylinderValid = true;
        public bool IsCylinderValid { get => _isCylinderValid; set => SetProperty(ref _isCylinderValid, value); }

        /// <summary>
        /// Every return also assigns IsCylinderValid, so bound views update with the result.
        /// </summary>
        public bool IsValid()
        {

            // Every operation needs a cylinder number and a positive capacity.
            if (CylinderGroup == null || string.IsNullOrWhiteSpace(CylinderGroup.CylinderNumber) || CylinderGroup.Capacity <= 0)
            {
                return IsCylinderValid = false;
            }
            if (IsCollectOperation)
            {
                // For a collect, a cylinder with product keys also needs a named product, a
                // positive current weight and a minimum purity from 0 to 100, so "101" fails and
                // "99.5" passes; cylinders without product keys pass.
                if (!string.IsNullOrWhiteSpace(CylinderGroup.ContainsProductKeys))
                {
                    if (CylinderGroup.Capacity <= 0 || SelectedProduct == null || string.IsNullOrWhiteSpace(SelectedProduct.ProductName)
                        || string.IsNullOrWhiteSpace(CylinderGroup.MinPurityNonFormattedValue)
                        || CylinderGroup.CurrentWeight <= 0 || (!string.IsNullOrWhiteSpace(CylinderGroup.MinPurityNonFormattedValue) && (double.Parse(CylinderGroup.MinPurityNonFormattedValue) < 0 || double.Parse(CylinderGroup.MinPurityNonFormattedValue) > 100)))
                    {
                        return IsCylinderValid = false;
                    }
                }
                return IsCylinderValid = true;
            }
            // Non-collect operations pass once the basic checks above hold.
            return IsCylinderValid = true;
        }

        /// <summary>
        /// Equality depends only on CylinderGroup.Equals, and all other fields are ignored.
        /// </summary>
        public bool Equals(ExchangeCylinderModel other)
        {
            if (!other.CylinderGroup.Equals(CylinderGroup))
                return false;
            return true;
        }
    }
}
