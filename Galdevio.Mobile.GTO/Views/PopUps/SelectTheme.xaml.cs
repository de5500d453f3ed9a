/*
 * Its view model is built fresh on each Show from the stored services, with the page's navigation
 * and title. OK has the view model apply the chosen theme and Cancel reset it; either then closes
 * all popups and completes the task Show awaits with true or false. It also raises
 * OnPopupDisappearing when it leaves the screen.
 */
using System;
using System.Threading.Tasks;
using Galdevio.Mobile.GTO.Interfaces;
using Galdevio.Mobile.GTO.ViewModels;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms.Xaml;

namespace Galdevio.Mobile.GTO.Views.PopUps
{
    /// <summary>
    /// Lets the engineer choose the theme of one of the distributors their company is linked to.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SelectTheme : PopupPage, IPopup
    {
        readonly ITheming _theming;
        readonly IGTO _gto;
        TaskCompletionSource<bool> _tcs;

        public SelectTheme(ITheming theming, IGTO gTO)
        {
            InitializeComponent();
            _theming = theming;
            _gto = gTO;
        }

        public async Task<bool> Show()
        {
            _tcs = new TaskCompletionSource<bool>();
            // Built here rather than in the constructor, so each showing starts from a new view
            // model and picks up the Title set before Show.
            BindingContext = new SelectThemeViewModel(_theming, _gto) { Navigation = Navigation, Title = Title };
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
            // The theme is applied before the popup closes and before true is returned, so the
            // caller resumes with the new theme in place.
            await ((SelectThemeViewModel)BindingContext).SetNewTheme();
            await Navigation.PopAllPopupAsync(true);
            _tcs?.TrySetResult(true);
        }

        async void Cancel_Clicked(object sender, EventArgs e)
        {
            await ((SelectThemeViewModel)BindingContext).ResetTheme();
            await Navigation.PopAllPopupAsync(true);
            _tcs?.TrySetResult(false);
        }

        protected override bool OnBackButtonPressed()
        {
            return true;
        }

        /// <summary>
        /// Explicit IPopup members map straight onto the page's own Title and BindingContext.
        /// </summary>
        string IPopup.Title { get => base.Title; set => base.Title = value; }
        object IPopup.BindingContext { get => base.BindingContext; set => base.BindingContext = value; }

        public event EventHandler<object> OnPopupDisappearing;
    }
}
