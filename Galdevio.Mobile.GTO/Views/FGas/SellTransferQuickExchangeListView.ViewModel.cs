using Galdevio.Mobile.GTO.ViewModels;

namespace Galdevio.Mobile.GTO.Views.FGas
{
    public partial class SellTransferQuickExchangeListView
    {
        /// <summary>
        /// The page's view model, as its constructor keeps it.
        /// </summary>
        private SellTransferQuickExchangeListViewModel viewModel;
    }
}
