/*
 * Shows a list page for a job and location, bound to a SellTransferQuickExchangeListViewModel
 * built from the constructor's ids and service interfaces. The constructor loads the XAML, sets
 * the view model as binding context and styles the search bar, sending any failure to App Center
 * Crashes instead of rethrowing. CreateItemCell builds each list row in code, binding it to the
 * row item's properties.
 */
using System;
using Galdevio.Mobile.GTO.Helpers;
using Galdevio.Mobile.GTO.Models.Core;
using Galdevio.Mobile.GTO.ViewModels;
using Microsoft.AppCenter.Crashes;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Galdevio.Mobile.GTO.Views.FGas
{
    public partial class SellTransferQuickExchangeListView : ContentPage, IPageLifetime
    {
        public SellTransferQuickExchangeListView(Guid jobGuid, Guid locationGuid, Interfaces.IGTO gTO, Interfaces.IExternalCommsAccess externalCommsAccess, Interfaces.ICore.IEquipmentCore equipmentCore)
        {
            try
            {
                InitializeComponent();

                // The view model is stored in the viewModel field and also used as the binding
                // context, and it receives this page's Navigation.
                BindingContext = viewModel = new SellTransferQuickExchangeListViewModel(jobGuid, locationGuid, gTO, externalCommsAccess, equipmentCore) { Navigation = Navigation };

                // Color.FromHex reads eight digits as alpha first, so this is partly transparent
                // white.
                searchBar.TextColor = Color.FromHex("#BBFFFFFF");
            }
            catch (Exception ex)
            {
                // The exception is logged and not rethrown, so the page can still open with
                // whatever was set up before the failure.
                Crashes.TrackError(ex);

                System.Diagnostics.Debugger.Break();
            }
            finally
            {

            }
        }

        private ViewCell CreateItemCell()
        {
            var frame = new Frame
            {
                Margin = new Thickness(2, 0, 2, 4),
                Style = (Style)FindStaticResource("borderColorFrame")
            };
            // The frame's background follows each item's ModifiedLocally value, turned into a
            // colour by the SyncStatusConverter resource.
            frame.SetBinding(VisualElement.BackgroundColorProperty,
                new Binding("ModifiedLocally", converter: (IValueConverter)FindStaticResource("SyncStatusConverter")));

            var grid = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                RowSpacing = 1,
                Padding = Theming.Padding_ListItem
            };
            // The star column gives the text stack the remaining width, and the auto column is
            // sized to its content.
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

            var textStack = new StackLayout
            {
                VerticalOptions = LayoutOptions.Center,
                Spacing = 0
            };
            Grid.SetColumn(textStack, 0);

            var titleLabel = new Label { FontSize = Theming.FontSize_ListItemTitle };
            titleLabel.SetBinding(Label.TextProperty, "CylinderNumber");
            textStack.Children.Add(titleLabel);

            var detailLabel = new Label { FontSize = Theming.FontSize_ListItemSubTitle };
            detailLabel.SetBinding(Label.TextProperty, "DetailByProduct");
            // A dynamic resource updates the colour if the SecondaryColor resource is replaced at
            // run time.
            detailLabel.SetDynamicResource(Label.TextColorProperty, "SecondaryColor");
            textStack.Children.Add(detailLabel);

            grid.Children.Add(textStack);

            var quantityLabel = new Label
            {
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.EndAndExpand,
                HorizontalTextAlignment = TextAlignment.End,
                FontAttributes = FontAttributes.Bold,
                FontSize = Theming.FontSize_ListItemSubTitle
            };
            Grid.SetColumn(quantityLabel, 2);
            quantityLabel.SetBinding(Label.TextProperty, "QuantityString");
            quantityLabel.SetDynamicResource(Label.TextColorProperty, "PrimaryColor");
            grid.Children.Add(quantityLabel);

            frame.Content = grid;

            // Each call builds a new row, and its bindings resolve against the item the list
            // assigns to that cell.
            return new ViewCell { View = frame };
        }

    }
}
