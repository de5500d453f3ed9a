/*
 * Builds one row of the gas usage list in code and returns it as a frame. The frame's
 * parent-context property is bound to the page's binding context, so a tap runs the page's
 * ItemSelected command with the row item as the parameter and also raises the page's FrameTapped
 * handler. Inside, a five-column grid shows the product, the cylinder number with sync markers, a
 * status strip, the amount and the purity. Converters and font families are looked up by key,
 * first in the page's resources and then in the application's.
 */
using Galdevio.Mobile.Locale;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;
using Galdevio.Mobile.GTO.Models.Core;
using Galdevio.Mobile.GTO.Helpers;
using Galdevio.Mobile.GTO.UserControls;
using Rg.Plugins.Popup.Pages;
namespace Galdevio.Mobile.GTO.Views.FGas
{
    public partial class GasUsageListView : ContentPage, IPageLifetime
    {
        private sealed partial class GasUsageItemTemplate
        {
            /// <summary>
            /// Creates a new element tree on each call, so every row gets its own frame, grid and
            /// labels, and no control is shared between rows.
            /// </summary>
            internal object LoadDataTemplate()
            {
                var frame = new FrameParentAware();
                var nameScope = new NameScope();
                // The name scope is attached to the frame before "frm" is registered in it, so the
                // name belongs to this row's own scope rather than to the page's.
                NameScope.SetNameScope(frame, nameScope);
                ((INameScope)nameScope).RegisterName("frm", frame);
                // A StyleId that is already set is left alone; "frm" is only a default.
                if (frame.StyleId == null)
                {
                    frame.StyleId = "frm";
                }

                // The row's own binding context is the list item, so the page's context is bound
                // here from root and kept on the frame for the tap command to reach.
                frame.SetBinding(FrameParentAware.ParentContextProperty, new Binding("BindingContext", source: root));
                frame.Padding = new Thickness(0);
                frame.Margin = new Thickness(0);
                frame.HasShadow = false;
                frame.CornerRadius = 0f;
                frame.SetDynamicResource(Frame.BorderColorProperty, "SecondaryColorLightLight");
                frame.VerticalOptions = LayoutOptions.FillAndExpand;

                var tap = new TapGestureRecognizer();
                // The path goes through the frame's ParentContext, so ItemSelected is resolved on
                // the page's binding context and not on the row item.
                tap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("ParentContext.ItemSelected", source: frame));
                // The "." path passes the row item itself as the command parameter.
                tap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
                // The Tapped event is wired in addition to the command, so one tap both runs
                // ItemSelected and calls root.FrameTapped.
                tap.Tapped += root.FrameTapped;
                frame.GestureRecognizers.Add(tap);

                var grid = new Grid
                {
                    RowSpacing = 1,
                    ColumnSpacing = 0,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    Padding = Theming.Padding_ListItem
                };
                // The whole row's background follows the item's ModifiedLocally value through the
                // SyncStatusConverter resource.
                grid.SetBinding(VisualElement.BackgroundColorProperty,
                    new Binding("ModifiedLocally", converter: (IValueConverter)GetStaticResource("SyncStatusConverter")));
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                // The star weights add up to 1 in a 2:2:2:1:1 ratio: in a 320-unit-wide grid with
                // no padding the columns come out at 80, 80, 80, 40 and 40.
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.25, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.25, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.25, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.125, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.125, GridUnitType.Star) });

                var productLabel = new Label
                {
                    HorizontalTextAlignment = TextAlignment.Start,
                    VerticalTextAlignment = TextAlignment.Center
                };
                Grid.SetColumn(productLabel, 0);
                productLabel.SetBinding(Label.TextProperty, new Binding("ProductName"));
                grid.Children.Add(productLabel);

                // Nested grid for column 1: the icon and spacer take only the width they need, and
                // the cylinder number gets the rest.
                var cylinderGrid = new Grid
                {
                    RowSpacing = 1,
                    ColumnSpacing = 0,
                    HorizontalOptions = LayoutOptions.Center
                };
                Grid.SetColumn(cylinderGrid, 1);
                cylinderGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                cylinderGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                cylinderGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                cylinderGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

                var syncedIcon = new Label
                {
                    Text = "\uF00C",
                    FontFamily = (OnPlatform<string>)GetStaticResource("FontAwesomeSolid"),
                    FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                    HorizontalTextAlignment = TextAlignment.Center,
                    VerticalTextAlignment = TextAlignment.Center,
                    VerticalOptions = LayoutOptions.FillAndExpand
                };
                Grid.SetColumn(syncedIcon, 0);
                syncedIcon.SetDynamicResource(Label.TextColorProperty, "PrimaryColor");
                // The icon's visibility is driven by LocalID through the TrueIfIntKnown converter.
                syncedIcon.SetBinding(VisualElement.IsVisibleProperty,
                    new Binding("LocalID", converter: (IValueConverter)GetStaticResource("TrueIfIntKnown")));
                cylinderGrid.Children.Add(syncedIcon);

                var spacerLabel = new Label
                {
                    Text = "  ",
                    HorizontalTextAlignment = TextAlignment.Center,
                    VerticalTextAlignment = TextAlignment.Center
                };
                Grid.SetColumn(spacerLabel, 1);
                // Uses the same LocalID binding as the icon, so the gap shows and hides together
                // with it.
                spacerLabel.SetBinding(VisualElement.IsVisibleProperty,
                    new Binding("LocalID", converter: (IValueConverter)GetStaticResource("TrueIfIntKnown")));
                cylinderGrid.Children.Add(spacerLabel);

                var cylinderNumberLabel = new Label
                {
                    HorizontalTextAlignment = TextAlignment.Center,
                    VerticalTextAlignment = TextAlignment.Center,
                    LineBreakMode = LineBreakMode.CharacterWrap,
                    VerticalOptions = LayoutOptions.FillAndExpand
                };
                Grid.SetColumn(cylinderNumberLabel, 2);
                cylinderNumberLabel.SetBinding(Label.TextProperty, new Binding("CylinderNumber"));
                // The text colour also comes from LocalID, with the ColorIfIntKnown converter
                // receiving the resource key "PrimaryColor" as its parameter.
                cylinderNumberLabel.SetBinding(Label.TextColorProperty,
                    new Binding("LocalID", converter: (IValueConverter)GetStaticResource("ColorIfIntKnown"), converterParameter: "PrimaryColor"));
                cylinderGrid.Children.Add(cylinderNumberLabel);
                grid.Children.Add(cylinderGrid);

                var statusStack = new StackLayout
                {
                    Padding = new Thickness(0),
                    Orientation = StackOrientation.Horizontal,
                    Spacing = 5,
                    HorizontalOptions = LayoutOptions.Center
                };
                // The status strip goes in column 2 and lays its three glyph labels out side by
                // side, 5 units apart.
                Grid.SetColumn(statusStack, 2);

                // The battery glyph is turned by -90 degrees, and its text comes from the item's
                // Battery value.
                var batteryLabel = new Label
                {
                    Rotation = -90,
                    FontFamily = (OnPlatform<string>)GetStaticResource("FontAwesomeSolid"),
                    VerticalTextAlignment = TextAlignment.Center,
                    FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label))
                };
                batteryLabel.SetBinding(Label.TextProperty, new Binding("Battery"));
                statusStack.Children.Add(batteryLabel);

                var arrowLabel = new Label
                {
                    FontFamily = (OnPlatform<string>)GetStaticResource("FontAwesomeSolid"),
                    VerticalTextAlignment = TextAlignment.Center,
                    FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label))
                };
                // Both the glyph text and its colour come from the item, through Arrow and
                // ArrowColorHex.
                arrowLabel.SetBinding(Label.TextColorProperty, new Binding("ArrowColorHex"));
                arrowLabel.SetBinding(Label.TextProperty, new Binding("Arrow"));
                statusStack.Children.Add(arrowLabel);

                var cylinderIcon = new Label
                {
                    Text = "\uF64F",
                    FontFamily = (OnPlatform<string>)GetStaticResource("FontAwesomeSolid"),
                    VerticalTextAlignment = TextAlignment.Center,
                    FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label))
                };
                statusStack.Children.Add(cylinderIcon);
                grid.Children.Add(statusStack);

                var amountLabel = new Label
                {
                    HorizontalTextAlignment = TextAlignment.Center,
                    VerticalTextAlignment = TextAlignment.Center
                };
                Grid.SetColumn(amountLabel, 3);
                // The format shows at most two decimals and drops trailing zeros, so 3.456 shows
                // as "3.46" and 2 shows as "2".
                amountLabel.SetBinding(Label.TextProperty, new Binding("Amount", stringFormat: "{0:0.##}"));
                grid.Children.Add(amountLabel);

                var purityLabel = new Label
                {
                    HorizontalTextAlignment = TextAlignment.Center,
                    VerticalTextAlignment = TextAlignment.Center
                };
                Grid.SetColumn(purityLabel, 4);
                // Uses the same format as the amount, followed by a percent sign, so 99.5 shows as
                // "99.5%". The label is hidden whenever PurityVisible is false.
                purityLabel.SetBinding(Label.TextProperty, new Binding("Purity", stringFormat: "{0:0.##}%"));
                purityLabel.SetDynamicResource(Label.TextColorProperty, "PrimaryColor");
                purityLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("PurityVisible"));
                grid.Children.Add(purityLabel);

                // The grid becomes the frame's only content, and the frame is what the template
                // hands back as the row.
                frame.Content = grid;
                return frame;
            }

            /// <summary>
            /// Looks in the page's resources first, so on a duplicate key the page's value wins
            /// over the application's. A key found in neither dictionary yields null.
            /// </summary>
            private object GetStaticResource(string key)
            {
                if (root?.Resources != null && root.Resources.TryGetValue(key, out var value))
                {
                    return value;
                }

                if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out value))
                {
                    return value;
                }

                return null;
            }
        }
    }
}
