/*
 * Runs a return/collect page bound to a MultiReturnViewModel, which the constructor builds from
 * the title, optional job, GTO and equipment core. On appearing it waits for the view model to
 * load its models and only then listens to the direction segment; on disappearing it stops
 * listening. Each segment change checks a non-deleted EngineerPermission record and the view
 * model's wholesaler flag. It then either passes the direction to the view model and adjusts the
 * search and disposable controls, or shows a permission alert and moves the segment back. Numeric
 * entries swap "0" and empty text as focus changes, and CleanupPage unsubscribes the view model.
 */
using Galdevio.Mobile.GTO.Data.Models.OtherTables;
using Galdevio.Mobile.GTO.Interfaces;
using Galdevio.Mobile.GTO.Interfaces.ICore;
using Galdevio.Mobile.GTO.Interfaces.ViewModels;
using Galdevio.Mobile.GTO.Models.Core;
using Galdevio.Mobile.GTO.ViewModels;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Galdevio.Mobile.GTO.Views.Stock
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MultiReturnView : ContentPage, IPageLifetime
    {
        /// <summary>
        /// Kept so the segment handler can read engineer permissions from the database.
        /// </summary>
        private IGTO GTO;

        public MultiReturnView(string title, IGTO gTO, IEquipmentCore equipmentCore, JobCore job = null)
        {
            InitializeComponent();
            this.GTO = gTO;
            // The page's Navigation is handed to the view model so it can push and pop on this
            // page's stack.
            this.BindingContext = new MultiReturnViewModel(title, job, gTO, equipmentCore)
            {
                Title = title,
                Navigation = this.Navigation
            };
        }

        protected override async void OnAppearing()
        {   
            base.OnAppearing();

            var viewModel = BindingContext as IBaseViewModel;
            if (viewModel != null)
            {
                await viewModel.InitModels();
            }
            // The handler is attached only after InitModels finishes, so segment changes made
            // while loading never reach it.
            this.seg.ValueChanged += SegmentDirectionChanged;
        }

        protected override void OnDisappearing()
        {
            // Pairs with the subscription in OnAppearing; without it, each new appearance would
            // add another handler and run the checks several times.
            this.seg.ValueChanged -= SegmentDirectionChanged;
            base.OnDisappearing();
        }

        private async void NavigateBack(object sender, EventArgs e)
        {
            await this.Navigation.PopAsync();
        }

        private async void FrameTapped(object sender, EventArgs e)
        {
            var frame = sender as Frame;
            // Tap feedback: fades to 0.1 and back to 1. The sender is assumed to be a Frame.
            await frame.FadeTo(0.1);
            await frame.FadeTo(1);
        }

        private async void SegmentDirectionChanged(object sender, SegmentedControl.FormsPlugin.Abstractions.ValueChangedEventArgs e)
        {
            // Permissions are read again on every change, so edits to the record take effect
            // without reopening the page.
            var eper = this.GTO.Database.Get<EngineerPermission>(x => x.Deleted == false);

            switch (e.NewValue)
            {                                
                case 0:
                    // Segment 0 is allowed if either ShowTrackCylinder or the view model's
                    // AllowCollectWholesalerForJob is true; otherwise the alert branch forces
                    // segment 1.
                    if(eper.ShowTrackCylinder || (BindingContext as MultiReturnViewModel)?.AllowCollectWholesalerForJob == true)
                    {
                        (BindingContext as MultiReturnViewModel)?.SegmentDirectionUpdate(e.NewValue);
                        // Only on the Collect page does segment 0 hide the search and show the
                        // disposable panel, following the current switch state.
                        if (((MultiReturnViewModel)BindingContext).Title == Locale.AppResources.App_ActionSheet_Collect)
                        {
                            this.connstat.ShowSearch = false;
                            this.disp.IsVisible = this.swi.IsToggled;
                        }
                    }
                    else
                    {
                        await Application.Current.MainPage.DisplayAlert(Locale.AppResources.Pages_FGas_JobIsValidWarning, Locale.AppResources.Pages_FGas_JobListPermissionText, Locale.AppResources.App_Alert_OK);
                        (BindingContext as MultiReturnViewModel)?.SegmentDirectionUpdate(1);
                        // The view model is updated before the segment is set back, so both agree
                        // on segment 1.
                        this.seg.SelectedSegment = 1;
                    }
                    break;
                case 1:
                    // Segment 1 is refused when wholesaler collection is allowed for the job, even
                    // if global stock locations are in use.
                    if((BindingContext as MultiReturnViewModel)?.AllowCollectWholesalerForJob == true)
                    {
                        await Application.Current.MainPage.DisplayAlert(Locale.AppResources.Pages_FGas_JobIsValidWarning, Locale.AppResources.Pages_FGas_JobListPermissionText, Locale.AppResources.App_Alert_OK);
                        (BindingContext as MultiReturnViewModel)?.SegmentDirectionUpdate(0);
                        this.seg.SelectedSegment = 0;
                    }
                    else if (eper.UseGlobalStockLocation == false)
                    {
                        await Application.Current.MainPage.DisplayAlert(Locale.AppResources.Pages_FGas_JobIsValidWarning, Locale.AppResources.Pages_FGas_JobListPermissionText, Locale.AppResources.App_Alert_OK);
                        (BindingContext as MultiReturnViewModel)?.SegmentDirectionUpdate(0);
                        this.seg.SelectedSegment = 0;
                    }
                    else
                    {
                        (BindingContext as MultiReturnViewModel)?.SegmentDirectionUpdate(e.NewValue);
                        // Accepted segment 1 always shows the search and hides the disposable
                        // panel, whatever the page title.
                        this.connstat.ShowSearch = true;
                        this.disp.IsVisible = false;
                    }
                    break;
            }
        }

        /// <summary>
        /// Tells the view model once the cylinder number cell loses focus, not on every keystroke.
        /// </summary>
        private void CylinderNumberCell_Unfocuessed(object sender, FocusEventArgs e)
        {
            (BindingContext as MultiReturnViewModel)?.UserChangedCylinderNumber();
        }

        private void Disposable_Toggled(object sender, ToggledEventArgs e)
        {
            (BindingContext as MultiReturnViewModel)?.DisposableToggled(e.Value);
        }

        private void WeightNumericEntry_Focused(object sender, FocusEventArgs e)
        {
            // Clearing a lone "0" on focus lets the user type a value without first deleting the
            // zero.
            if ((sender as Galdevio.Mobile.GTO.UserControls.DismissableEntry).Text == "0")
            {
                (sender as Galdevio.Mobile.GTO.UserControls.DismissableEntry).Text = string.Empty;
            }
        }

        private void WeightNumericEntry_UnFocused(object sender, FocusEventArgs e)
        {
            // Blank or whitespace text becomes "0" on leaving, so an entry focused and left
            // untouched goes "0" → "" → "0".
            if (string.IsNullOrWhiteSpace((sender as Galdevio.Mobile.GTO.UserControls.DismissableEntry).Text))
            {
                (sender as Galdevio.Mobile.GTO.UserControls.DismissableEntry).Text = "0";
            }
        }

        private void Purity_Focused(object sender, FocusEventArgs e)
        {
            // Same zero-clearing rule as the weight entry, applied to purity.
            if ((sender as Galdevio.Mobile.GTO.UserControls.DismissableEntry).Text == "0")
            {
                (sender as Galdevio.Mobile.GTO.UserControls.DismissableEntry).Text = string.Empty;
            }
        }

        private void Purity_UnFocused(object sender, FocusEventArgs e)
        {
            if (string.IsNullOrWhiteSpace((sender as Galdevio.Mobile.GTO.UserControls.DismissableEntry).Text))
            {
                (sender as Galdevio.Mobile.GTO.UserControls.DismissableEntry).Text = "0";
            }
        }

        private void Capacity_Focus(object sender, FocusEventArgs e)
        {
            // Same zero-clearing rule, applied to capacity; Capacity_UnFocus restores "0" when
            // left blank.
            if ((sender as Galdevio.Mobile.GTO.UserControls.DismissableEntry).Text == "0")
            {
                (sender as Galdevio.Mobile.GTO.UserControls.DismissableEntry).Text = string.Empty;
            }
        }

        private void Capacity_UnFocus(object sender, FocusEventArgs e)
        {
            if (string.IsNullOrWhiteSpace((sender as Galdevio.Mobile.GTO.UserControls.DismissableEntry).Text))
            {
                (sender as Galdevio.Mobile.GTO.UserControls.DismissableEntry).Text = "0";
            }
        }

        /// <summary>
        /// Unsubscribes the view model, if it implements IBaseViewModel, when the page is cleaned
        /// up.
        /// </summary>
        public void CleanupPage()
        {
            (BindingContext as IBaseViewModel)?.Unsubscribe();
        }
    }
}
