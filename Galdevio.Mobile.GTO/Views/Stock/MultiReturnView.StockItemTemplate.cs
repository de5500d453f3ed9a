/*
 * Builds, entirely in code, the row cell for a list whose items expose a colour, a selection flag
 * and several text properties. A Frame wraps a three-row, four-column Grid. The columns hold, from
 * left to right, a colour strip, a toggle switch, three stacked text lines and a quantity label.
 * Every value comes from string-path bindings against the cell's binding context, so a misspelt
 * path leaves that value unset instead of throwing.
 */
using Galdevio.Mobile.GTO.Helpers;
using Galdevio.Mobile.GTO.Models.Core;
using Galdevio.Mobile.GTO.UserControls;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Galdevio.Mobile.GTO.ViewModels;
using Galdevio.Mobile.DataAccess;

namespace Galdevio.Mobile.GTO.Views.Stock
{
    public partial class MultiReturnView : ContentPage, IPageLifetime
    {
        /// <summary>
        /// Each call returns a new cell with its own controls, so no view instances are shared
        /// between rows.
        /// </summary>
        private ViewCell CreateStockItemCell()
        {
            var cell = new ViewCell { AutomationId = "AutoID_StockViewCell" };

            var frame = new Frame
            {
                Margin = new Thickness(2, 0, 2, 2),
                HasShadow = true
            };
            // The page's own resources are checked first and the application's second. If neither
            // defines the key, the frame keeps only the margin and shadow set above.
            object frameStyle;
            if (Resources.TryGetValue("listitemFrameStyle", out frameStyle)
                || (Application.Current != null && Application.Current.Resources.TryGetValue("listitemFrameStyle", out frameStyle)))
            {
                frame.Style = (Style)frameStyle;
            }

            var grid = new Grid
            {
                AutomationId = "AutoID_StockViewCell",
                HorizontalOptions = LayoutOptions.FillAndExpand,
                ColumnSpacing = Theming.Spacing_Min
            };
            // There are three auto-height rows for the stacked labels and four auto-width columns:
            // strip, switch, text and quantity.
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

            var chargeBox = new BoxView
            {
                Margin = new Thickness(2, 2, 0, 2),
                WidthRequest = 10
            };
            // Spanning all three rows makes the colour strip run the full height of the row
            // regardless of how many text lines render.
            Grid.SetRowSpan(chargeBox, 3);
            Grid.SetRow(chargeBox, 0);
            Grid.SetColumn(chargeBox, 0);
            // This binds against the item's ChargeColour; the strip shows no colour when that
            // value is absent.
            chargeBox.SetBinding(BoxView.ColorProperty, "ChargeColour");
            grid.Children.Add(chargeBox);

            var selectedSwitch = new XSwitch
            {
                AutomationId = "AutoID_Switch",
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center
            };
            Grid.SetRow(selectedSwitch, 0);
            Grid.SetRowSpan(selectedSwitch, 3);
            Grid.SetColumn(selectedSwitch, 1);
            // The binding is two-way, so flipping the switch writes back to the item's Selected
            // property, and changes to Selected on the item move the switch.
            selectedSwitch.SetBinding(Switch.IsToggledProperty, "Selected", BindingMode.TwoWay);
            // Dynamic resources are looked up by key at runtime, so a theme change recolours
            // existing cells without rebuilding them.
            selectedSwitch.SetDynamicResource(XSwitch.OnTrackColorProperty, "PrimaryColorLight");
            selectedSwitch.SetDynamicResource(XSwitch.OnThumbColorProperty, "PrimaryColor");
            selectedSwitch.SetDynamicResource(XSwitch.OffTrackColorProperty, "SecondaryColorLightLight");
            selectedSwitch.SetDynamicResource(XSwitch.OffThumbColorProperty, "SecondaryColor");
            grid.Children.Add(selectedSwitch);

            // Column 2 holds three labels, one per row (0, 1 and 2), which gives a title and two
            // smaller grey detail lines.
            var cylinderLabel = new Label { FontSize = Theming.FontSize_ListItemTitle };
            Grid.SetRow(cylinderLabel, 0);
            Grid.SetColumn(cylinderLabel, 2);
            cylinderLabel.SetBinding(Label.TextProperty, "CylinderNumber");
            grid.Children.Add(cylinderLabel);

            var productLabel = new Label
            {
                FontSize = Theming.FontSize_ListItemSubTitle,
                TextColor = Color.DarkGray
            };
            Grid.SetRow(productLabel, 1);
            Grid.SetColumn(productLabel, 2);
            productLabel.SetBinding(Label.TextProperty, "DetailByProduct");
            grid.Children.Add(productLabel);

            var rentalLabel = new Label
            {
                FontSize = Theming.FontSize_ListItemSubTitle,
                TextColor = Color.DarkGray
            };
            Grid.SetRow(rentalLabel, 2);
            Grid.SetColumn(rentalLabel, 2);
            rentalLabel.SetBinding(Label.TextProperty, "RentalDetail");
            grid.Children.Add(rentalLabel);

            var quantityLabel = new Label
            {
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.EndAndExpand,
                HorizontalTextAlignment = TextAlignment.End,
                FontAttributes = FontAttributes.Bold
            };
            // No row is set, so the label starts at the default row 0. Spanning three rows with
            // centred vertical text keeps the quantity level with the middle of the item.
            Grid.SetRowSpan(quantityLabel, 3);
            Grid.SetColumn(quantityLabel, 3);
            quantityLabel.SetBinding(Label.TextProperty, "QuantityString");
            quantityLabel.SetDynamicResource(Label.TextColorProperty, "PrimaryColor");
            grid.Children.Add(quantityLabel);

            // The grid becomes the frame's content, and the frame becomes the cell's view.
            frame.Content = grid;
            cell.View = frame;
            return cell;
        }
    }
}
