/*
 * Builds a gas usage list page in code and binds it to a GasUsageListViewModel created in the
 * constructor, which supplies the Title, AddItem, HelpTapped and GasUsageList bindings. The view
 * model's models load each time the page appears, and CleanupPage unsubscribes it.
 */
using Galdevio.Mobile.GTO.Helpers;
using Galdevio.Mobile.GTO.Interfaces;
using Galdevio.Mobile.GTO.Interfaces.ICore;
using Galdevio.Mobile.GTO.Interfaces.ViewModels;
using Galdevio.Mobile.GTO.Models.Core;
using Galdevio.Mobile.GTO.UserControls;
using Galdevio.Mobile.GTO.ViewModels;
using Galdevio.Mobile.Locale;

using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Galdevio.Mobile.GTO.Views.FGas
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class GasUsageListView : ContentPage, IPageLifetime
    {
        public GasUsageListView(Guid jobGuid, Guid equipmentGuid, Guid jobEquipmentLink_Guid, IGTO gTO, IExternalCommsAccess externalCommsAccess, IEquipmentCore equipmentCore)
        {
            InitializeComponent();

            // The page's Navigation is handed to the view model so it can move between pages
            // itself.
            BindingContext = new GasUsageListViewModel(jobGuid, equipmentGuid, jobEquipmentLink_Guid, gTO, externalCommsAccess, equipmentCore)
            {
                Navigation = Navigation
            };
        }

        public void CleanupPage()
        {
            var page = BindingContext as IBaseViewModel;

            page?.Unsubscribe();
        }

        private async void FrameTapped(object sender, EventArgs e)
        {
            var frame = sender as Frame;

            // Tap feedback: fades to 10% opacity over 100 ms, then back to full.
            await frame.FadeTo(0.1, 100);

            await frame.FadeTo(1, 100);
        }

        private async void NavigateBack(object sender, EventArgs e)
        {
            await Navigation.PopAsync();
        }

        protected async override void OnAppearing()
        {
            base.OnAppearing();

            var page = BindingContext as IBaseViewModel;
            if (page != null)
            {
                // Runs on every appearance, so returning to this page reloads the models.
                await page.InitModels();
            }
        }

        /// <summary>
        /// Both children of the grid share its single cell, so the activity indicator is drawn over
        /// the page content.
        /// </summary>
        private void InitializeComponent()
        {
            var titleContainer = new TitleContainer();
            titleContainer.SetBinding(TitleContainer.PageTitleProperty, "Title");
            titleContainer.SetValue(TitleContainer.FirstIconProperty, "\uF067");
            titleContainer.SetBinding(TitleContainer.FirstIconTapCommandProperty, "AddItem");
            NavigationPage.SetTitleView(this, titleContainer);

            var connectionStatus = new XConnectionStatus();
            connectionStatus.SetValue(XConnectionStatus.ShowHelpProperty, true);
            connectionStatus.SetBinding(XConnectionStatus.HelpTappedCommandProperty, "HelpTapped");

            var accordion = new AccordionView();
            accordion.SetValue(AccordionView.AccordionMainTemplateProperty, new ControlTemplate(LoadAccordionMainTemplate));
            accordion.SetValue(AccordionView.AccordionDetailTemplateProperty, new ControlTemplate(LoadAccordionDetailTemplate));

            var sectionLabel = new Label
            {
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                Text = AppResources.Pages_FGas_GasUsageGasUsageSection
            };

            var gasUsageList = new StackLayout();
            gasUsageList.SetBinding(BindableLayout.ItemsSourceProperty, "GasUsageList");
            BindableLayout.SetItemTemplate(gasUsageList, new DataTemplate(LoadGasUsageItemTemplate));

            var content = new StackLayout
            {
                Spacing = Theming.Spacing_Min,
                Padding = Theming.Padding_Box
            };
            content.Children.Add(accordion);
            content.Children.Add(sectionLabel);
            content.Children.Add(gasUsageList);

            var scrollView = new ScrollView
            {
                Content = content
            };

            var mainLayout = new StackLayout
            {
                Spacing = 0
            };
            mainLayout.Children.Add(connectionStatus);
            mainLayout.Children.Add(scrollView);

            var grid = new Grid();
            grid.Children.Add(mainLayout);
            grid.Children.Add(new XActivityIndicator());

            Content = grid;
        }
    }
}
