/*
 * Shows a popup over a GrossTareViewModel built from the given IGTO and lets a caller await the
 * user's choice. Show pushes the page, focuses the tare entry and waits on a task that OK
 * completes with true and Cancel with false, each after popping all popups.
 */
using Galdevio.Mobile.GTO.Interfaces;
using Galdevio.Mobile.GTO.ViewModels;
using Galdevio.Mobile.GTO.UserControls;
using Rg.Plugins.Popup.Extensions;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Galdevio.Mobile.GTO.Views.PopUps
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class GrossTareView : Rg.Plugins.Popup.Pages.PopupPage
    {
        /// <summary>
        /// Created anew by each Show call and null until then, so the buttons' null-conditional
        /// completion does nothing before Show.
        /// </summary>
        TaskCompletionSource<bool> _tcs;

        public new GrossTareViewModel BindingContext { get => base.BindingContext as GrossTareViewModel; set => base.BindingContext = value; }

        public GrossTareView(string title, IGTO gTO)
        {
            InitializeComponent();


            this.BindingContext = new GrossTareViewModel(gTO)
            {
                Navigation = this.Navigation,
                Title = title
            };
        }

        public async Task<bool> Show()
        {
            _tcs = new TaskCompletionSource<bool>();
            await Navigation.PushPopupAsync(this);
            tare.Focus();
            return await _tcs.Task;
        }

        async void Numeric_Focus(object sender, FocusEventArgs e)
        {
            var entry = sender as DismissableNumericEntry;
            // Clearing a lone 0 lets typing start on an empty field; Numeric_Unfocus puts 0 back
            // if the field is left empty.
            if (entry.Text == "0")
            {
                entry.Text = "";
            }
        }

        async void Numeric_Unfocus(object sender, FocusEventArgs e)
        {
            var entry = sender as DismissableNumericEntry;
            if (entry.Text == "")
            {
                entry.Text = "0";
            }
        }

        async void OK_Clicked(object sender, EventArgs e)
        {
            await Navigation.PopAllPopupAsync();
            _tcs?.TrySetResult(true);
        }

        async void Cancel_Clicked(object sender, EventArgs e)
        {
            await Navigation.PopAllPopupAsync();
            _tcs?.TrySetResult(false);
        }

        protected override bool OnBackButtonPressed()
        {
            // Returning true swallows the hardware back press, so only OK or Cancel close the
            // popup and complete the awaited task.
            return true;
        }
    }
}
