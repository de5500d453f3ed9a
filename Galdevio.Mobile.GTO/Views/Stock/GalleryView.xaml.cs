/*
 * Shows a page for one cylinder group, backed by a GalleryViewModel built from the IGTO and
 * cylinder; each time the page appears, that view model loads its models.
 */
using Galdevio.Mobile.GTO.Interfaces;
using Galdevio.Mobile.GTO.Models.Stock;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Galdevio.Mobile.GTO.Views.Stock
{
    [XamlCompilation(XamlCompilationOptions.Compile)]

    public partial class GalleryView : ContentPage, Models.Core.IPageLifetime
    {
        public GalleryView(IGTO gto, CylinderGroup cylinder)
        {
            InitializeComponent();

            // The view model gets this page's Navigation so it can navigate from this page.
            BindingContext = new ViewModels.GalleryViewModel
                (gto, cylinder) { Navigation = Navigation };
        }

        /// <summary>
        /// Occurs when the page becoming visible
        /// </summary>
        protected override async void OnAppearing()
        {
            base.OnAppearing();

            // This runs on every appearance, so InitModels runs again whenever the user returns to
            // this page; it is skipped if the BindingContext is not an IBaseViewModel.
            if (BindingContext is Interfaces.ViewModels.IBaseViewModel vm)
                await vm.InitModels();
        }

        public void CleanupPage()
        {

        }
    }
}
