/*
 * Settings page that gets its SettingsViewModel from the service locator, gives it the page's
 * navigation, and forwards the two picker changes to the view model's commands. The view model is
 * unsubscribed on every disappearance and re-initialised only on appearances after the first.
 */
using System;
using CommonServiceLocator;
using Galdevio.Mobile.GTO.Data.Models.OtherTables;
using Galdevio.Mobile.GTO.Interfaces.ViewModels;
using Galdevio.Mobile.GTO.Models.Core;
using Galdevio.Mobile.GTO.UserControls;
using Galdevio.Mobile.GTO.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Galdevio.Mobile.GTO.Views.Settings
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SettingsView : ContentPage, IPageLifetime
    {
        public SettingsView()
        {
            InitializeComponent();
            // The cast needs the locator to return a SettingsViewModel for ISettingsViewModel, as
            // do the handlers below.
            var viewModel = (SettingsViewModel)ServiceLocator.Current.GetInstance<ISettingsViewModel>();
            viewModel.Navigation = Navigation;
            viewModel.NavigationService = Navigation;
            BindingContext = viewModel;
        }

        bool appeared;

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            // The view model loads the settings when made; reloading them as the page first shows would put back the
            // stored values over a switch the engineer has just turned. Coming back (e.g. from the company list) reloads.
            if (appeared && BindingContext is IBaseViewModel viewModel)
            {
                await viewModel.InitModels();
            }
            appeared = true;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            CleanupPage();
        }

        public void CleanupPage()
        {
            (BindingContext as IBaseViewModel)?.Unsubscribe();
        }

        void ListGroupMode_SelectedIndexChanged(object sender, EventArgs e)
        {
            // A null or non-GroupCollapseMode selection, as when the picker is cleared, runs no
            // command.
            if (listGroupMode.SelectedItem is GroupCollapseMode mode)
            {
                ((SettingsViewModel)BindingContext).ListViewModeselectionchanged.Execute(mode);
            }
        }

        void Theme_SelectedIndexChanged(object sender, EventArgs e)
        {
            // The command runs only when the picked distributor's ServerID differs from the
            // current ThemeKey, so picking the theme already in use does nothing; if
            // SettingsProcess or MyLogonData is null, the comparison is against null.
            if (theme.SelectedItem is LinkedDistributor selected && selected.ServerID != ((SettingsViewModel)BindingContext).SettingsProcess?.MyLogonData?.ThemeKey)
            {
                ((SettingsViewModel)BindingContext).ThemeSelectionChanged.Execute(selected);
            }
        }
    }
}
