/*
 * A bindable model for a cylinder or group of cylinders in stock lists. It holds identity,
 * weights, product and purity, location and sync state, plus order, project and store fields used
 * for grouping and return tracking. Most settable values go through SetProperty, so bound views
 * can be notified; the plain auto-properties give no notification. Several getters parse
 * comma-separated strings into lists on every read. Several display getters build localized text
 * from the stored values. The return status text, color and icon all derive from
 * CurrentVesselStockLocationTypeKey.
 */
using System;
using System.Collections.Generic;
using Galdevio.Mobile.GTO.Data.Models;
using Galdevio.Mobile.GTO.Models.Core;
using Galdevio.Mobile.Locale;

namespace Galdevio.Mobile.GTO.Models.Stock
{
    public class CylinderGroup : BaseModel
    {
        private string _cylinderNumber;
        private string location = string.Empty;
        private double _capacity;
        private double _currentWeight;
        private string containsProduct = string.Empty;

        private bool _syncStatus;
        private int currentVesselStockLocationTypeKey;
        /// <summary>
        /// Defaults to "100", so MinPurity shows 100 % until a value is set.
        /// </summary>
        private string minPurity = "100";
        private int serverID;
        private Guid vesselSnapShotGuid = Guid.Empty;
        private DateTime vesselSnapshotDate = DateTime.MinValue;
        private DateTime _vesselStockLocationCreatedDate;

        /// <summary>
        /// Changes nothing and returns the same instance, so it can only be used for chaining.
        /// </summary>
        public CylinderGroup SetSyncStatus()
        {
            return this;
        }

        public List<VesselStockCore> CoreCylinders { get; set; }

        /// <summary>
        /// Builds a new list on each read by splitting CSV_VesselStock_Guid on commas and parsing
        /// every part. A null string throws, and any part that is not a GUID makes Guid.Parse throw
        /// FormatException.
        /// </summary>
        public List<Guid> VesselStock_GuidList => new List<Guid>(Array.ConvertAll(CSV_VesselStock_Guid.Split(','), new Converter<string, Guid>(Guid.Parse)));

        public string CSV_VesselStock_Guid { get; set; }

        /// <summary>
        /// Parsed the same way as VesselStock_GuidList, from CSV_LatestVesselStockLocation_Guid.
        /// </summary>
        public List<Guid> LatestVesselStockLocation_GuidList => new List<Guid>(Array.ConvertAll(CSV_LatestVesselStockLocation_Guid.Split(','), new Converter<string, Guid>(Guid.Parse)));

        public string CSV_LatestVesselStockLocation_Guid { get; set; }

        public string CylinderNumber
        {
            get => _cylinderNumber;
            set => SetProperty(ref _cylinderNumber, value);
        }

        public string Product { get; set; }

        public int ProductKey { get; set; }

        public string Location
        {
            get
            {
                // A null or empty location reads as the localized stock title, so the getter never
                // returns empty. The setter stores the raw value.
                if (string.IsNullOrEmpty(location))
                    return AppResources.Pages_Stock_StockTitle;

                return location;
            }
            set => SetProperty(ref location, value);
        }

        public double Capacity
        {
            get => _capacity;
            set => SetProperty(ref _capacity, value);
        }

        public double CurrentWeight
        {
            get => _currentWeight;
            set => SetProperty(ref _currentWeight, value);
        }

        public bool IsEngineer { get; set; }

        public int EngineerKey { get; set; }

        public bool IsDisposable { get; set; }
        public string RentalDetail { get; set; }
        public string ChargeColour { get; set; }
        public int Quantity { get; set; }
        public bool Selected { get; set; }

        public bool LocRefAvailable => !string.IsNullOrEmpty(LocRef);

        public string LocRef { get; set; }

        /// <summary>
        /// Has no empty check, unlike ContainsProductKeyList. An empty string splits into one empty
        /// part, so int.Parse throws, and a null string throws too.
        /// </summary>
        public List<int> WholsalerKeyList => new List<int>(Array.ConvertAll(CSV_WholesalerKey.Split(','), new Converter<string, int>(int.Parse)));

        public string CSV_WholesalerKey { get; set; }

        public string QuantityString
        {
            get
            {
                // Only disposable cylinders show a quantity; all others get an empty string.
                if (IsDisposable == false)
                    return string.Empty;

                return Quantity.ToString();
            }
        }

        /// <summary>
        /// Example: CurrentWeight 12.345 and Capacity 47 give "12.35/47".
        /// </summary>
        public string WeightOverview => Math.Round(CurrentWeight, 2) + "/" + Math.Round(Capacity, 2);

        /// <summary>
        /// Trim matters when Product is null or empty: " (12.35/47)" becomes "(12.35/47)".
        /// </summary>
        public string DetailByProduct => $"{Product} ({WeightOverview})".Trim();

        public string ContainsProduct
        {
            // Returns labelled text rather than the stored value, with a space added after each
            // comma. For example, "A,B" reads as "<label>: A, B". Writing the getter's result back
            // would therefore add the label twice.
            get => $"{AppResources.Gas_Contains}: {containsProduct.Replace(",", ", ")}";
            set => SetProperty(ref containsProduct, value);
        }

        public string ContainsProductKeys { get; set; }

        public List<int> ContainsProductKeyList
        {
            get
            {
                // A null or empty key string gives an empty list instead of a parse error.
                if (string.IsNullOrEmpty(ContainsProductKeys) == false)
                    return new List<int>(Array.ConvertAll(ContainsProductKeys.Split(','), new Converter<string, int>(int.Parse)));
                return new List<int>();
            }
        }

        public string MinPurity
        {
            // Shares minPurity with MinPurityNonFormattedValue. This getter adds the localized
            // label and a percent sign, while the other returns the raw value.
            get => $"{AppResources.Pages_FGas_Purity} ({AppResources.Gas_Min}): {minPurity} %";
            set => SetProperty(ref minPurity, value);
        }

        public string MinPurityNonFormattedValue
        {
            get => minPurity;
            set => SetProperty(ref minPurity, value);
        }

        public bool ModifiedLocally
        {
            // Backed by _syncStatus; it is set from outside rather than computed.
            get => _syncStatus;
            set => SetProperty(ref _syncStatus, value);
        }

        public int CurrentVesselStockLocationTypeKey
        {
            get => currentVesselStockLocationTypeKey;
            set => SetProperty(ref currentVesselStockLocationTypeKey, value);
        }

        public int ServerID
        {
            get => serverID;
            set => SetProperty(ref serverID, value);
        }

        public Guid VesselSnapShotGuid
        {
            get => vesselSnapShotGuid;
            set => SetProperty(ref vesselSnapShotGuid, value);
        }

        public DateTime VesselSnapshotDate
        {
            get => vesselSnapshotDate;
            set => SetProperty(ref vesselSnapshotDate, value);
        }

        public DateTime VesselStockLocationCreatedDate
        {
            get => _vesselStockLocationCreatedDate;
            set => SetProperty(ref _vesselStockLocationCreatedDate, value);
        }

        public bool VesselFound { get; set; }

        public double PreviousWeight { get; set; }
        public double PreviousCapacity { get; set; }
        public int PreviousProductKey { get; set; }

        private string projectNumber = string.Empty;
        private string projectName = string.Empty;
        private string customerOrder = string.Empty;
        private string purchaseType = string.Empty;
        private string invoice = string.Empty;
        private string orderType = string.Empty;
        /// <summary>
        /// This date and returnedDateUTC both start as the current UTC time when the object is
        /// created.
        /// </summary>
        private DateTime wwCollectedDateUTC = DateTime.UtcNow;
        private string storeName = string.Empty;
        private string productCode = string.Empty;
        private string productDescription = string.Empty;
        private DateTime returnedDateUTC = DateTime.UtcNow;
        private string purity;
        private int storeNo;

        public string Purity
        {
            get => purity;
            set => SetProperty(ref purity, value);
        }

        public string ProjectNumber
        {
            get => projectNumber;
            set => SetProperty(ref projectNumber, value);
        }

        public string ProjectName
        {
            get => projectName;
            set => SetProperty(ref projectName, value);
        }

        public string CustomerOrder
        {
            get => customerOrder;
            set => SetProperty(ref customerOrder, value);
        }

        public string PurchaseType
        {
            get => purchaseType;
            set => SetProperty(ref purchaseType, value);
        }

        public string Invoice
        {
            get => invoice;
            set => SetProperty(ref invoice, value);
        }

        public string OrderType
        {
            get => orderType;
            set => SetProperty(ref orderType, value);
        }

        public DateTime WWCollectedDateUTC
        {
            get => wwCollectedDateUTC;
            set => SetProperty(ref wwCollectedDateUTC, value);
        }

        public int StoreNo
        {
            get => storeNo;
            set => SetProperty(ref storeNo, value);
        }

        public string StoreName
        {
            get => storeName;
            set => SetProperty(ref storeName, value);
        }

        public string ProductCode
        {
            get => productCode;
            set => SetProperty(ref productCode, value);
        }

        public string ProductDescription
        {
            get => productDescription;
            set => SetProperty(ref productDescription, value);
        }

        /// <summary>
        /// Counts whole calendar days using only the date parts. For example, collected on the 1st
        /// at 23:00 and read on the 3rd at 01:00 gives "2 Days Out". A future collection date gives
        /// a negative count.
        /// </summary>
        public string DaysOut => (DateTime.UtcNow.Date - WWCollectedDateUTC.Date).Days.ToString() + " Days Out";

        /// <summary>
        /// The separator is always included, so empty parts leave " - " showing.
        /// </summary>
        public string GroupName => CustomerOrder + " - " + StoreName;

        public string GroupByProject => ProjectNumber + " - " + ProjectName;

        public string CurrentStatusColor
        {
            get
            {
                // Only AwaitingReturn gives the amber color; every other key, including keys
                // outside both return states, gives green.
                if (CurrentVesselStockLocationTypeKey == (int)CylinderLocation.VesselStockLocationTypeKey.AwaitingReturn)
                    return "#FFA910";

                return "#02bd47";
            }
        }

        public string CurrentStatus
        {
            get
            {
                // Any key other than AwaitingReturn reads "Returned", so use ShowStatusIcon to
                // tell whether a return state actually applies.
                if (CurrentVesselStockLocationTypeKey == (int)CylinderLocation.VesselStockLocationTypeKey.AwaitingReturn)
                    return "Return Requested";

                return "Returned";
            }
        }

        public string StatusIcon
        {
            get
            {
                // The glyph is chosen by the same AwaitingReturn test as the color and text.
                if (CurrentVesselStockLocationTypeKey == (int)CylinderLocation.VesselStockLocationTypeKey.AwaitingReturn)
                    return "\uf017";

                return "\uf00c";
            }
        }

        public bool ShowStatusIcon
        {
            get
            {
                // True only for the two return states, AwaitingReturn and Returned.
                return CurrentVesselStockLocationTypeKey == (int)CylinderLocation.VesselStockLocationTypeKey.AwaitingReturn || CurrentVesselStockLocationTypeKey == (int)CylinderLocation.VesselStockLocationTypeKey.Returned;
            }
        }

        public DateTime ReturnedDateUTC
        {
            get => returnedDateUTC;
            set => SetProperty(ref returnedDateUTC, value);
        }
    }
}
