using System;
using System.Collections.Generic;
using Galdevio.Mobile.GTO.Interfaces;
using Galdevio.Mobile.GTO.Interfaces.ICore;
using Galdevio.Mobile.GTO.Models.Stock;

namespace Galdevio.Mobile.GTO.ViewModels
{
    /// <summary>
    /// The job's stock tab with quick exchanges (its list in SellTransferQuickExchangeListViewModel.List.cs).
    /// </summary>
    public partial class SellTransferQuickExchangeListViewModel : SellTransferListViewModel
    {
        /// <summary>
        /// Adds nothing to the base constructor. The quick-exchange behaviour comes from the
        /// ExchangeQuery and Present overrides.
        /// </summary>
        public SellTransferQuickExchangeListViewModel(Guid jobGuid, Guid locationGuid, IGTO gTO, IExternalCommsAccess externalCommsAccess, IEquipmentCore equipmentCore)
            : base(jobGuid, locationGuid, gTO, externalCommsAccess, equipmentCore)
        {
        }

        /// <summary>
        /// Pairs the job's given (exchanged or deposited) and collected cylinders, as the stock movement list does.
        /// </summary>
        public new List<CylinderExchangeMatchup> MatchExchangeCylinders(List<CylinderExchangeMatchup> cylinders)
            => SellTransferListViewModel.MatchExchangeCylinders(cylinders);
    }
}
