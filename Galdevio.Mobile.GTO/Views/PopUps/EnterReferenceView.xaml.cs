/*
 * Shows a modal input popup and lets a caller await whether the user confirmed or cancelled. Show
 * pushes the page and returns a task that only the OK or Cancel handlers complete. OK can first
 * check the view model's Reference against an optional pattern, and it keeps the popup open with
 * an alert when the check fails. The hardware back button is swallowed, so the buttons are the
 * only way to finish.
 */
using System;
using System.Threading.Tasks;
using Galdevio.Mobile.GTO.Helpers;
using Galdevio.Mobile.GTO.Interfaces;
using Galdevio.Mobile.Locale;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Galdevio.Mobile.GTO.Views.PopUps
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EnterReferenceView : PopupPage, IPopup
    {
        /// <summary>
        /// A new source is created on each Show call. TrySetResult ignores any later completions,
        /// such as a second click.
        /// </summary>
        TaskCompletionSource<bool> _tcs;
        bool _showRef = true;
        string _regex = string.Empty;


        /// <summary>
        /// An empty regexEval turns validation off, and so does setting showRef to false; the
        /// latter also skips focusing the entry.
        /// </summary>
        public EnterReferenceView(string title, FormattedString info, int maxLength = 50, bool showRef = true, string regexEval = "")
        {
            InitializeComponent();
            _showRef = showRef;
            _regex = regexEval;
            BindingContext = new ViewModels.EnterReferenceViewModel(info, maxLength, showRef)
            {
                Navigation = Navigation,
                Title = title
            };
        }

        public async Task<bool> Show()
        {
            _tcs = new TaskCompletionSource<bool>();
            await Navigation.PushPopupAsync(this, true);
            if (_showRef)
            {
                entry.Focus();
            }
            return await _tcs.Task;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            OnPopupDisappearing?.Invoke(this, null);
        }

        async void OK_Clicked(object sender, EventArgs e)
        {
            if (_showRef && !string.IsNullOrWhiteSpace(_regex))
            {
                // A null Reference is tested as an empty string, so empty input passes only if the
                // pattern accepts "".
                var match = System.Text.RegularExpressions.Regex.IsMatch(((ViewModels.EnterReferenceViewModel)BindingContext).Reference ?? string.Empty, _regex);
                if (!match)
                {
                    await Application.Current.MainPage.DisplayAlert(AppResources.Pages_FGas_JobIsValidWarning, AppResources.App_InvalidEmail, AppResources.App_Alert_OK);
                }
                else
                {
                    // This pops every open popup, not just this one, before the awaiting caller
                    // resumes with true.
                    await Navigation.PopAllPopupAsync(true);
                    _tcs?.TrySetResult(true);
                }
            }
            else
            {
                await Navigation.PopAllPopupAsync(true);
                _tcs?.TrySetResult(true);
            }
        }

        async void Cancel_Clicked(object sender, EventArgs e)
        {
            await Navigation.PopAllPopupAsync(true);
            _tcs?.TrySetResult(false);
        }

        protected override bool OnBackButtonPressed()
        {
            // Returning true consumes the back press, so the task from Show stays pending until a
            // button is pressed.
            return true;
        }

        string IPopup.Title { get => base.Title; set => base.Title = value; }
        object IPopup.BindingContext { get => base.BindingContext; set => base.BindingContext = value; }

        public event EventHandler<object> OnPopupDisappearing;
    }
}
