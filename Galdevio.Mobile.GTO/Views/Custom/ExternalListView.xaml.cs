/*
 * Page that builds its view model from the given title, services and its own Navigation, focuses
 * the search bar whenever it appears, and unsubscribes the view model during cleanup.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Galdevio.Mobile.GTO.UserControls;
using Galdevio.Mobile.GTO.Models.Core;

using Galdevio.Mobile.GTO.Interfaces;
using Galdevio.Mobile.GTO.Interfaces.ViewModels;
using Galdevio.Mobile.GTO.Interfaces.ICore;

namespace Galdevio.Mobile.GTO.Views.Custom
{
	[XamlCompilation (XamlCompilationOptions.Compile)]
	public partial class ExternalListView : ContentPage, IPageLifetime
	{
		public ExternalListView (string title, IGTO gTO, IExternalCommsAccess externalCommsAccess, IEquipmentCore equipmentCore)
		{
			InitializeComponent ();

            // The page's Navigation is passed on so the view model can move between pages itself.
            BindingContext = new ViewModels.ExternalListViewModel(gTO, externalCommsAccess, equipmentCore)
            {
                Title = title,
                Navigation = Navigation
            };
		}

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Runs on every appearance, including returning from a page pushed on top.
            searchBar.Focus();
        }

        public void CleanupPage()
        {
            (BindingContext as IBaseViewModel)?.Unsubscribe();
        }

        /// <summary>
        /// The event-handler signature forces async void, so PopAsync failures have no caller to
        /// receive them.
        /// </summary>
        private async void NavigateBack(object sender, EventArgs e)
        {
            await Navigation.PopAsync();
        }
    }
}
