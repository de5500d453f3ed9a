/*
 * Binds the popup to itself and bridges its button events to an awaitable result through a
 * TaskCompletionSource that Show creates.
 */
using System;
using System.Threading.Tasks;
using Galdevio.Mobile.GTO.Models.Stock;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms.Xaml;

namespace Galdevio.Mobile.GTO.Views.PopUps
{
    /// <summary>
    /// The cylinder as it is and as the adjustment will leave it; Show() answers whether the person confirmed.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CylinderAdjustPreview : PopupPage
    {
        private TaskCompletionSource<bool> _tcs;

        public CylinderAdjustPreview(string title, CylinderGroup original, CylinderGroup adjusted)
        {
            InitializeComponent();
            Title = title;
            Original = original;
            Adjusted = adjusted;
            BindingContext = this;
        }

        public CylinderGroup Original { get; }

        public CylinderGroup Adjusted { get; }

        public async Task<bool> Show()
        {
            // A new source per call lets the same instance be shown again; a tap before Show is
            // ever called finds _tcs null and sets nothing.
            _tcs = new TaskCompletionSource<bool>();
            await Navigation.PushPopupAsync(this, true);
            return await _tcs.Task;
        }

        private async void OK_Clicked(object sender, EventArgs e)
        {
            // Every popup on the stack is closed, not only this one, before the result is set, so
            // the caller resumes after the popup is gone.
            await Navigation.PopAllPopupAsync(true);
            _tcs?.TrySetResult(true);
        }

        private async void Cancel_Clicked(object sender, EventArgs e)
        {
            await Navigation.PopAllPopupAsync(true);
            _tcs?.TrySetResult(false);
        }

        /// <summary>
        /// Returning true swallows the hardware back button, so only OK or Cancel can close the
        /// popup and complete Show.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            return true;
        }
    }
}
