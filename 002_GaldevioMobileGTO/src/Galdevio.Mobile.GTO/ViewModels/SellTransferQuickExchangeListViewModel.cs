using System;
using System.Collections.Generic;
using Galdevio.Mobile.GTO.Interfaces;
using Galdevio.Mobile.GTO.Interfaces.ICore;
using Galdevio.Mobile.GTO.Models.Stock;

namespace Galdevio.Mobile.GTO.ViewModels
{
    public partial class SellTransferQuickExchangeListViewModel : BaseViewModel
    {
        private readonly Guid _jobGuid;
        private readonly Guid _locationGuid;
        private readonly IGTO GTO;
        private readonly IExternalCommsAccess _externalCommsAccess;
        private readonly IEquipmentCore _equipmentCore;

        public SellTransferQuickExchangeListViewModel(Guid jobGuid, Guid locationGuid, IGTO gTO, IExternalCommsAccess externalCommsAccess, IEquipmentCore equipmentCore)
        {
            _jobGuid = jobGuid;
            _locationGuid = locationGuid;
            GTO = gTO;
            _externalCommsAccess = externalCommsAccess;
            _equipmentCore = equipmentCore;
        }

        /// <summary>
        /// Pairs the job's given (exchanged or deposited) and collected cylinders, as the stock movement list does.
        /// </summary>
        public List<CylinderExchangeMatchup> MatchExchangeCylinders(List<CylinderExchangeMatchup> cylinders)
            => SellTransferListViewModel.MatchExchangeCylinders(cylinders);
    }
}
