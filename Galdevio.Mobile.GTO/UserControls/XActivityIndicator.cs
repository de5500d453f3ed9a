using Xamarin.Forms;

namespace Galdevio.Mobile.GTO.UserControls
{
    /// <summary>
    /// The busy spinner laid over a page: runs and shows while the page's view model IsBusy.
    /// </summary>
    public class XActivityIndicator : ActivityIndicator
    {
        public XActivityIndicator()
        {
            HorizontalOptions = LayoutOptions.Center;
            VerticalOptions = LayoutOptions.Center;
            // Running and visibility both follow IsBusy on the inherited BindingContext.
            this.SetBinding(IsRunningProperty, "IsBusy");
            this.SetBinding(IsVisibleProperty, "IsBusy");
            SetDynamicResource(ColorProperty, "PrimaryColor");
        }
    }
}
