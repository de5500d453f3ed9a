/*
 * Code-behind for a page whose list content switches with a segmented control. The constructor
 * creates the view model and gives it this page's Navigation. OnAppearing awaits the view model's
 * InitModels and only then attaches the segment handler, which refills the list for the newly
 * chosen segment. OnDisappearing detaches that handler, and CleanupPage unsubscribes the view
 * model.
 */
using Xamarin.Forms;
using Newtonsoft.Json.Linq;
using System;
using System.Runtime.CompilerServices;
using Xamarin.Forms.Xaml;
using Galdevio.Mobile.GTO.Behaviors;
using Galdevio.Mobile.GTO.Interfaces;
using Galdevio.Mobile.GTO.Interfaces.ViewModels;
using Galdevio.Mobile.GTO.Models.Core;
using Galdevio.Mobile.GTO.Pages.Web;
using Galdevio.Mobile.GTO.ViewModels;
using Galdevio.Mobile.GTO.Models;
using Galdevio.Mobile.GTO.Interfaces.ICore;
using Galdevio.Mobile.Locale;

namespace Galdevio.Mobile.GTO.Views.Stock
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SnapshotListView : IPageLifetime
    {

        public SnapshotListView(IGTO gTO, IExternalCommsAccess externalCommsAccess, IEquipmentCore equipmentCore)
        {
            InitializeComponent();
            // Navigation is handed over so the view model can move between pages on this page's
            // navigation stack.
            BindingContext = new SnapshotListViewModel(gTO, externalCommsAccess, equipmentCore) { Navigation = Navigation };
        }

        private async void NavigateBack(object sender, EventArgs e)
        {
            await Navigation.PopAsync();
        }
        private async void FrameTapped(object sender, EventArgs e)
        {
            var Frame = sender as Frame;
            // Tap feedback is two 100 ms fades, down to 10% opacity and then back to full.
            await Frame.FadeTo(0.1, 100);
            await Frame.FadeTo(1, 100);
        }

        public void CleanupPage()
        {
            if (BindingContext is IBaseViewModel  viewModel)
            {
                viewModel.Unsubscribe();
            }
        }

        protected async override void OnAppearing()
        {
            base.OnAppearing();
            if (this.BindingContext is IBaseViewModel viewModel)
            {
                await viewModel.InitModels();
            }

            // The handler is added on each appearance and removed in OnDisappearing, so there is
            // one subscription while the page is visible.
            seg.ValueChanged += SegmentDirectionChanged;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            seg.ValueChanged -= SegmentDirectionChanged;
        }

        private async void SegmentDirectionChanged(object sender, SegmentedControl.FormsPlugin.Abstractions.ValueChangedEventArgs e)
        {
            if (this.BindingContext is IBaseViewModel viewModel)
            {
                // After the control is set to the new segment index, the view model fills the list
                // for that same index.
                seg.SelectedSegment = e.NewValue;
                ((SnapshotListViewModel)viewModel).PopulateListView(e.NewValue);
            }
        }
    }
}
