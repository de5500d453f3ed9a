/*
 * Binds a NewFeaturePopUpViewModel that shares this popup's Navigation; the page holds no other
 * logic.
 */
using Galdevio.Mobile.GTO.ViewModels;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms.Xaml;

namespace Galdevio.Mobile.GTO.Views.PopUps
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NewFeaturePopUp : PopupPage
    {
        public NewFeaturePopUp()
        {
            InitializeComponent();
            BindingContext = new NewFeaturePopUpViewModel { Navigation = Navigation };
        }
    }
}
