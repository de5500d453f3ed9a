/*
 * Shows a date-range popup that a caller can await: Show pushes the page and waits on a task that
 * OK completes with true and Cancel with false. The chosen range stays in the view model set as
 * BindingContext, and callers holding only IPopup reach it through the IPopup members.
 */
using System;
using System.Threading.Tasks;
using Galdevio.Mobile.GTO.Interfaces;
using Galdevio.Mobile.GTO.ViewModels;
using Galdevio.Mobile.Locale;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Galdevio.Mobile.GTO.Views.Shared
{
    /// <summary>
    /// Asks for a date range; Show() answers true on OK. The caller reads the range from the BindingContext when the popup disappears.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DateFilterPoup : PopupPage, IPopup
    {
        /// <summary>
        /// Replaced on each Show call and null before the first one, hence the null-conditional
        /// completions below.
        /// </summary>
        TaskCompletionSource<bool> _tcs;

        public DateFilterPoup(string title, DateTime? fromDate, DateTime? toDate)
        {
            InitializeComponent();
            BindingContext = new DateFilterPoupViewModel(fromDate, toDate)
            {
                Navigation = Navigation,
                Title = title
            };
        }

        public async Task<bool> Show()
        {
            _tcs = new TaskCompletionSource<bool>();
            await Navigation.PushPopupAsync(this, true);
            return await _tcs.Task;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            OnPopupDisappearing?.Invoke(this, null);
        }

        async void OK_Clicked(object sender, EventArgs e)
        {
            // An invalid range only raises an alert; the popup stays open and the task stays
            // pending, so the user can correct the dates.
            if (!((DateFilterPoupViewModel)BindingContext).IsRangeValid)
            {
                await Application.Current.MainPage.DisplayAlert(Title, $"{AppResources.Pages_StartDate} > {AppResources.Pages_EndDate}", AppResources.App_Alert_OK);
                return;
            }
            // Every open popup is removed before the task completes, so the awaiting caller
            // resumes with the popup already gone.
            await Navigation.PopAllPopupAsync(true);
            _tcs?.TrySetResult(true);
        }

        /// <summary>
        /// Resets the view model before closing, so anything reading it after a false result sees
        /// the reset state rather than the user's edits.
        /// </summary>
        async void Cancel_Clicked(object sender, EventArgs e)
        {
            ((DateFilterPoupViewModel)BindingContext).Reset();
            await Navigation.PopAllPopupAsync(true);
            _tcs?.TrySetResult(false);
        }

        /// <summary>
        /// Returning true swallows the hardware back button, which neither closes the popup nor
        /// completes the task.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            return true;
        }

        string IPopup.Title { get => base.Title; set => base.Title = value; }
        object IPopup.BindingContext { get => base.BindingContext; set => base.BindingContext = value; }

        public event EventHandler<object> OnPopupDisappearing;
    }
}
