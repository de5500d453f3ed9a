/*
 * Shows a page whose view model is built from the injected IGTO and given the page's Navigation,
 * then loads that view model's models each time the page appears.
 */
using System.Diagnostics.CodeAnalysis;
using Galdevio.Mobile.GTO.Interfaces;
using Galdevio.Mobile.GTO.Interfaces.ViewModels;
using Galdevio.Mobile.GTO.Models.Core;
using Galdevio.Mobile.GTO.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Galdevio.Mobile.GTO.Views.Stock
{
    [SuppressMessage("Handoff", "BH1008:Class 'GalleryListView' implements interface member 'IPageLifetime.CleanupPage()' which doesn't follow hand off patterns. Base classes from Galdevio.Mobile.GTO should be called.", Justification = "Base call implemented")]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class GalleryListView : ContentPage, IPageLifetime
    {
        public GalleryListView(IGTO gto)
        {
            InitializeComponent();

            // Navigation is passed in here so the view model can navigate from this page.
            BindingContext = new GalleryListViewModel(gto)
            {
                Navigation = Navigation
            };
        }

        /// <summary>
        /// InitModels runs on every appearance, not only the first, so each return to this page
        /// reloads.
        /// </summary>
        protected override async void OnAppearing()
        {
            base.OnAppearing();

            if (BindingContext is IBaseViewModel bvm)
            {
                await bvm.InitModels();
            }
        }

        public void CleanupPage()
        {
        }
    }
}
