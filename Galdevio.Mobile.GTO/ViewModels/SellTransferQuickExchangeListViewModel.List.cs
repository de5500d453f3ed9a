using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows.Input;
using Galdevio.Mobile.GTO.Helpers;
using Galdevio.Mobile.GTO.Models.Core;
using Galdevio.Mobile.GTO.Models.Stock;
using Xamarin.Forms;

namespace Galdevio.Mobile.GTO.ViewModels
{
    /// <summary>
    /// As the stock movement list, but the exchanges include the cylinders left as a deposit (quick drop-off), and both
    /// lists' groups open and close by their header.
    /// </summary>
    public partial class SellTransferQuickExchangeListViewModel
    {
        /// <summary>
        /// Cylinders collected (12), exchanged (14) or left as a deposit (17) on the job.
        /// </summary>
        protected override string ExchangeQuery => VesselStockCore.ListOfQuickExchangeTransferQuery(job_guid);

        /// <summary>
        /// The tapped group and the collection on screen are passed in so that only the tapped
        /// header opens or closes, following the current ListGroupCollapseMode.
        /// </summary>
        protected override Task<ObservableCollection<Grouping<string, T>>> Present<T>(List<Grouping<string, T>> groups, Grouping<string, T> tapped = null, ObservableCollection<Grouping<string, T>> shown = null)
            => Utility.CollapseUnCollapseHeader(groups, ListGroupCollapseMode, tapped, shown);

        private ICommand _groupHeaderTapped;
        private ICommand _groupExchangeTransferHeaderTapped;

        /// <summary>
        /// Each tap rebuilds from the filtered stock list, so any filter in force still applies
        /// after the toggle.
        /// </summary>
        public ICommand GroupHeaderTapped => _groupHeaderTapped ?? (_groupHeaderTapped = new Command<Grouping<string, CylinderGroup>>(async group =>
        {
            IsBusy = true;
            SellTransferList = await Present(FilteredSellTransfers(), group, SellTransferList);
            IsBusy = false;
        }));

        /// <summary>
        /// Works the same way for the exchange list, rebuilding from the filtered exchanges.
        /// </summary>
        public ICommand GroupExchangeTransferHeaderTapped => _groupExchangeTransferHeaderTapped ?? (_groupExchangeTransferHeaderTapped = new Command<Grouping<string, CylinderExchangeMatchup>>(async group =>
        {
            IsBusy = true;
            ExchangeTransferList = await Present(FilteredExchanges(), group, ExchangeTransferList);
            IsBusy = false;
        }));
    }
}
