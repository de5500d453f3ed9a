/*
 * Builds in code the visual tree for one row of an exchange list: a framed three-column grid with
 * the give cylinder's number and details on the left, two status glyphs in the middle and the
 * collect cylinder's number and details right-aligned on the right. Every label gets its text or
 * visibility from bindings on the row's binding context, and the frame's background comes from
 * ModifiedLocally through a converter. Styles, the converter and the font family are looked up by
 * key through FindResource, which checks the elements in parentValues before the application's
 * resources.
 */
using Xamarin.Forms;
using Galdevio.Mobile.GTO.Helpers;

namespace Galdevio.Mobile.GTO.Views.FGas
{
    public partial class SellTransferQuickExchangeListView : ContentPage, Models.Core.IPageLifetime
    {
        private sealed partial class ExchangeItemLoader
        {
            /// <summary>
            /// Creates a new ViewCell on every call, so rows never share controls. The return type
            /// is object, which fits the Func&lt;object&gt; factory that a Xamarin.Forms
            /// DataTemplate can take.
            /// </summary>
            internal object LoadDataTemplate()
            {
                var viewCell = new ViewCell();

                var frame = new Frame();
                frame.Margin = new Thickness(2, 0, 2, 4);
                // FindResource returns null for a missing key, and casting null gives null, so the
                // frame is left unstyled rather than throwing. A value of the wrong type would
                // throw InvalidCastException here.
                frame.Style = (Style)FindResource("borderColorFrame");
                // The SyncStatusConverter resource turns ModifiedLocally into a colour, so the
                // frame's background follows that property.
                frame.SetBinding(VisualElement.BackgroundColorProperty,
                    new Binding("ModifiedLocally", converter: (IValueConverter)FindResource("SyncStatusConverter")));

                var grid = new Grid
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    RowSpacing = 1.0,
                    Padding = Theming.Padding_ListItem
                };
                // The two 45-star columns split whatever width the Auto icon column leaves. For
                // example, a 300-unit row with a 20-unit icon column gives each side 140 units.
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(45, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(45, GridUnitType.Star) });

                var giveStack = new StackLayout
                {
                    VerticalOptions = LayoutOptions.Center,
                    Spacing = 0.0
                };
                Grid.SetColumn(giveStack, 0);

                var giveNumberLabel = new Label();
                // CylinderNumber is read through GiveCylinder, while the details line below binds
                // to GiveCylinderDetails on the row item itself.
                giveNumberLabel.SetBinding(Label.TextProperty, new Binding("GiveCylinder.CylinderNumber"));
                giveNumberLabel.FontSize = Theming.FontSize_ListItemTitle;
                giveStack.Children.Add(giveNumberLabel);

                var giveDetailsLabel = new Label();
                giveDetailsLabel.SetBinding(Label.TextProperty, new Binding("GiveCylinderDetails"));
                giveDetailsLabel.FontSize = Theming.FontSize_ListItemSubTitle;
                giveDetailsLabel.SetDynamicResource(Label.TextColorProperty, "SecondaryColor");
                giveStack.Children.Add(giveDetailsLabel);
                grid.Children.Add(giveStack);

                var iconStack = new StackLayout
                {
                    VerticalOptions = LayoutOptions.Center,
                    Spacing = 0.0
                };
                Grid.SetColumn(iconStack, 1);

                // The glyph is only drawn correctly with the font family set from FontAwesomeSolid
                // below. ShowDropped decides whether it is visible.
                var droppedLabel = new Label { Text = "\uf30b" };
                // The fallback is used when the path cannot be resolved, for example when
                // GiveCylinder is null.
                droppedLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("GiveCylinder.ShowDropped") { FallbackValue = "False" });
                droppedLabel.SetDynamicResource(Label.TextColorProperty, "PrimaryColor");
                droppedLabel.VerticalOptions = LayoutOptions.Center;
                droppedLabel.VerticalTextAlignment = TextAlignment.Center;
                droppedLabel.HorizontalOptions = LayoutOptions.Center;
                droppedLabel.HorizontalTextAlignment = TextAlignment.Center;
                droppedLabel.FontAttributes = FontAttributes.Bold;
                droppedLabel.FontFamily = (OnPlatform<string>)FindResource("FontAwesomeSolid");
                iconStack.Children.Add(droppedLabel);

                // Both glyphs share the middle column, so either, both or neither may show,
                // depending on the two flags.
                var collectedLabel = new Label { Text = "\uf30a" };
                collectedLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("CollectCylinder.ShowCollected") { FallbackValue = "False" });
                collectedLabel.SetDynamicResource(Label.TextColorProperty, "TertiaryColor");
                collectedLabel.VerticalOptions = LayoutOptions.Center;
                collectedLabel.VerticalTextAlignment = TextAlignment.Center;
                collectedLabel.HorizontalOptions = LayoutOptions.Center;
                collectedLabel.HorizontalTextAlignment = TextAlignment.Center;
                collectedLabel.FontAttributes = FontAttributes.Bold;
                collectedLabel.FontFamily = (OnPlatform<string>)FindResource("FontAwesomeSolid");
                iconStack.Children.Add(collectedLabel);
                grid.Children.Add(iconStack);

                var collectStack = new StackLayout
                {
                    VerticalOptions = LayoutOptions.Center,
                    Spacing = 0.0
                };
                Grid.SetColumn(collectStack, 2);

                var collectNumberLabel = new Label();
                collectNumberLabel.SetBinding(Label.TextProperty, new Binding("CollectCylinder.CylinderNumber"));
                collectNumberLabel.FontSize = Theming.FontSize_ListItemTitle;
                // End alignment mirrors the left column, so the collect side reads against the
                // row's right edge.
                collectNumberLabel.HorizontalTextAlignment = TextAlignment.End;
                collectStack.Children.Add(collectNumberLabel);

                var collectDetailsLabel = new Label();
                collectDetailsLabel.SetBinding(Label.TextProperty, new Binding("CollectCylinderDetails"));
                collectDetailsLabel.FontSize = Theming.FontSize_ListItemSubTitle;
                collectDetailsLabel.SetDynamicResource(Label.TextColorProperty, "SecondaryColor");
                collectDetailsLabel.HorizontalTextAlignment = TextAlignment.End;
                collectStack.Children.Add(collectDetailsLabel);
                grid.Children.Add(collectStack);

                frame.Content = grid;
                viewCell.View = frame;
                return viewCell;
            }

            /// <summary>
            /// Returns the first match and stops there, so an element listed earlier in
            /// parentValues overrides later ones and the application. Returns null when no source
            /// holds the key.
            /// </summary>
            private object FindResource(string key)
            {
                if (parentValues != null)
                {
                    foreach (var parent in parentValues)
                    {
                        // Entries that are not VisualElements, or that have no Resources, are
                        // skipped.
                        if (parent is VisualElement element && element.Resources != null && element.Resources.TryGetValue(key, out var value))
                            return value;
                    }
                }

                // The application-level lookup is the last resort and is guarded against there
                // being no current Application.
                if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out var appValue))
                    return appValue;

                return null;
            }
        }
    }
}
