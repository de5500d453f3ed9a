/*
 * Gives a page compiled from XAML, which also implements IPageLifetime, a parameterless
 * constructor that does nothing except build the page's visual tree.
 */
using Galdevio.Mobile.GTO.ViewModels.FGas;
using Galdevio.Mobile.GTO.ViewModels.Common;
using Galdevio.Mobile.GTO.Models;
using Galdevio.Mobile.GTO.Models.ScreenLock;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Galdevio.Mobile.GTO.Models.Core;
using Galdevio.Mobile.GTO.Models.Common;
using Galdevio.Mobile.Common;
using Galdevio.Mobile.GTO.Models.Comparer;
using Galdevio.Mobile.GTO.Models.FGas;
using Galdevio.Mobile.GTO.Resources;
using Galdevio.Mobile.DataAccess.Interfaces;
using Galdevio.Mobile.GTO.Constants;

namespace Galdevio.Mobile.GTO.Views.FGas
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SellTransferQuickExchangeListView : ContentPage, IPageLifetime
    {
        public SellTransferQuickExchangeListView()
        {
            // Loads the compiled XAML and creates its named elements; any code that uses those
            // elements must run after this call, or they will still be null.
            InitializeComponent();
        }
    }
}
