using System;

namespace Galdevio.Mobile.GTO.ViewModels
{
    /// <summary>
    /// The date range of the date filter popup (DateFilterPoup): the caller reads FromDate/ToDate when it closes.
    /// </summary>
    public class DateFilterPoupViewModel : BaseViewModel
    {
        private readonly DateTime? _initialFromDate;
        private readonly DateTime? _initialToDate;

        private DateTime? _fromDate;
        public DateTime? FromDate
        {
            get => _fromDate;
            set => SetProperty(ref _fromDate, value);
        }

        private DateTime? _toDate;
        public DateTime? ToDate
        {
            get => _toDate;
            set => SetProperty(ref _toDate, value);
        }

        public DateFilterPoupViewModel(DateTime? fromDate, DateTime? toDate)
        {
            _initialFromDate = fromDate;
            _initialToDate = toDate;
            // Missing dates show as today in the pickers. The values passed in are kept so Reset
            // can return them, nulls included.
            FromDate = fromDate ?? DateTime.Now.Date;
            ToDate = toDate ?? DateTime.Now.Date;
        }

        /// <summary>
        /// A range whose start lies after its end selects nothing.
        /// </summary>
        public bool IsRangeValid => !(FromDate?.Date > ToDate?.Date);

        /// <summary>
        /// Cancelled: the caller reads the dates it passed in.
        /// </summary>
        public void Reset()
        {
            // This may set the dates back to null. A range with a null end counts as valid, since
            // comparing with null is false.
            FromDate = _initialFromDate;
            ToDate = _initialToDate;
        }
    }
}
