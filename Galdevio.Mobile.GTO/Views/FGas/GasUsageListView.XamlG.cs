using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Galdevio.Mobile.GTO.Views.FGas {
    [global::Xamarin.Forms.Xaml.XamlCompilationAttribute(global::Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
    public partial class GasUsageListView : global::Xamarin.Forms.ContentPage, global::Galdevio.Mobile.GTO.Models.Core.IPageLifetime {
    }
}
