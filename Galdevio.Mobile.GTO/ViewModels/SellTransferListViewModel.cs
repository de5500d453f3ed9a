using System;
using System.Collections.Generic;
using System.Linq;
using CommonServiceLocator;
using Galdevio.Mobile.GTO.Interfaces;
using Galdevio.Mobile.GTO.Interfaces.ICore;
using Galdevio.Mobile.GTO.Models.Core;
using Galdevio.Mobile.GTO.Models.Stock;

namespace Galdevio.Mobile.GTO.ViewModels
{
    /// <summary>
    /// The job's stock tab (its list in SellTransferListViewModel.List.cs); the pairing of a job's exchanges is also used
    /// by the external payloads.
    /// </summary>
    public partial class SellTransferListViewModel : BaseViewModel
    {
        /// <summary>
        /// A row whose location type key is in this set counts as given. Any other key counts as
        /// collected.
        /// </summary>
        private static readonly int[] GivenLocationKeys = { 14, 17 };

        /// <summary>
        /// Pairs the cylinders given on a job with the cylinders collected, in the order they were recorded;
        /// a cylinder with no counterpart stands alone.
        /// </summary>
        public static List<CylinderExchangeMatchup> MatchExchangeCylinders(List<CylinderExchangeMatchup> cylinders)
        {
            var gTO = ServiceLocator.Current.GetInstance<IGTO>();
            // Blocks on the async init so this method can stay synchronous. Each row costs one
            // vessel stock load.
            VesselStockCore Load(CylinderExchangeMatchup row) => VesselStockCore.InitAsync(row.VesselStock_Guid, gTO, null).GetAwaiter().GetResult();

            // Sorting before the split keeps both lists in recorded order, so the i-th given
            // cylinder pairs with the i-th collected one.
            var ordered = cylinders.OrderBy(x => x.OrderID).ToList();
            var given = ordered.Where(x => GivenLocationKeys.Contains(x.VesselStockLocationTypeKey)).Select(Load).ToList();
            var collected = ordered.Where(x => !GivenLocationKeys.Contains(x.VesselStockLocationTypeKey)).Select(Load).ToList();

            // The result is as long as the longer list. For example, 3 given and 1 collected give
            // 3 rows, and the last two have a null CollectCylinder. Empty input gives an empty
            // list.
            return Enumerable.Range(0, System.Math.Max(given.Count, collected.Count))
                .Select(i => new CylinderExchangeMatchup
                {
                    GiveCylinder = i < given.Count ? given[i] : null,
                    CollectCylinder = i < collected.Count ? collected[i] : null
                }).ToList();
        }

        protected readonly Guid job_guid;
        protected readonly Guid location_guid;
        protected readonly IGTO GTO;
        protected readonly IExternalCommsAccess _externalCommsAccess;
        protected readonly IEquipmentCore _equipmentCore;

        public SellTransferListViewModel(Guid jobGuid, Guid locationGuid, IGTO gTO, IExternalCommsAccess externalCommsAccess, IEquipmentCore equipmentCore)
        {
            job_guid = jobGuid;
            location_guid = locationGuid;
            GTO = gTO;
            _externalCommsAccess = externalCommsAccess;
            _equipmentCore = equipmentCore;
        }
    }
}
