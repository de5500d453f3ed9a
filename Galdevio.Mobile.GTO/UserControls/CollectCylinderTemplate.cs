/*
 * Builds in code a framed list row bound to a cylinder exchange model: a header with the cylinder
 * number and a toggle glyph, over a details stack that starts hidden. Tapping the header flips the
 * details' visibility, swaps the glyph and raises OnCollapseUnCollapse. The details hold a
 * cylinder-number autocomplete with a scan glyph and a capacity entry. Product, weight and purity
 * inputs show only while IsCollectOperation is true. The bindings without a source resolve against
 * the row's BindingContext, so one model drives the whole row.
 */
using System;
using Galdevio.Mobile.GTO.Helpers;
using Galdevio.Mobile.Locale;
using Xamarin.Forms;

namespace Galdevio.Mobile.GTO.UserControls
{
    /// <summary>
    /// The row of a cylinder being collected or dropped off (bound to an ExchangeCylinderModel): its number, and a form that
    /// opens and closes on tapping the row's arrow (raising OnCollapseUnCollapse so the list can resize the row) with the
    /// cylinder number (suggested from CylinderGroupList, or scanned), capacity and, when collecting, gas, weight and purity.
    /// </summary>
    public class CollectCylinderTemplate : ContentView
    {
        /// <summary>
        /// Only Toggle changes its visibility, so each newly built row starts closed.
        /// </summary>
        private readonly StackLayout _details;
        private readonly Label _arrow;

        public CollectCylinderTemplate()
        {
            var number = new Label { FontSize = Theming.FontSize_ListItemTitle, HorizontalOptions = LayoutOptions.StartAndExpand };
            number.SetBinding(Label.TextProperty, "CylinderGroup.CylinderNumber");

            // Drawn in the FontAwesomeSolid resource font; Toggle swaps this glyph with a second
            // one.
            _arrow = new Label { Text = "\uF078", FontSize = Theming.Size_Icon, VerticalTextAlignment = TextAlignment.Center };
            _arrow.SetDynamicResource(Label.FontFamilyProperty, "FontAwesomeSolid");
            _arrow.SetDynamicResource(Label.TextColorProperty, "PrimaryColorLight");

            var header = new StackLayout { Orientation = StackOrientation.Horizontal, Children = { number, _arrow } };
            // The whole header takes the tap, not only the glyph.
            header.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(Toggle) });

            var cylinder = new AutoCompleteEntry { ItemDisplayBinding = "CylinderNumber", PlaceHolder = AppResources.Pages_Stock_StockCylinderNuberPlaceholder, HorizontalOptions = LayoutOptions.FillAndExpand };
            // Shares CylinderGroup.CylinderNumber two-way with the header label, so typing in the
            // entry also changes the header text.
            cylinder.SetBinding(AutoCompleteEntry.DisplayTextProperty, "CylinderGroup.CylinderNumber", BindingMode.TwoWay);
            cylinder.SetBinding(AutoCompleteEntry.SuggestionItemSourceProperty, "CylinderGroupList");
            // Runs with the item picked from CylinderGroupList, including when the entry is left
            // on an exact match.
            cylinder.SetBinding(AutoCompleteEntry.ItemSelectedCommandProperty, "CylinderSelectedCommand");

            var scan = new Label { Text = "\uf02a", FontSize = Theming.Size_Icon, VerticalTextAlignment = TextAlignment.Center };
            scan.SetDynamicResource(Label.FontFamilyProperty, "FontAwesomeSolid");
            scan.SetDynamicResource(Label.TextColorProperty, "PrimaryColor");
            var scanTap = new TapGestureRecognizer();
            // The command is taken from the BindingContext; without one, tapping the glyph does
            // nothing.
            scanTap.SetBinding(TapGestureRecognizer.CommandProperty, "OpenScanner");
            scan.GestureRecognizers.Add(scanTap);

            var capacity = NumericEntry("CylinderGroup.Capacity", AppResources.App_Capacity);

            var product = new SearchableDropDown { ItemDisplayBinding = "ProductName", PlaceHolder = AppResources.Pages_FGas_GasUsageProductLabel };
            product.SetBinding(SearchableDropDown.SuggestionItemSourceProperty, "ProductList");
            product.SetBinding(SearchableDropDown.ItemSelectedCommandProperty, "ProductSelectedCommand");
            product.SetBinding(SearchableDropDown.DisplayTextProperty, "SelectedProduct.ProductName");
            // Product, weight and purity each bind to IsCollectOperation separately. The cylinder
            // and capacity inputs stay visible in both operations.
            product.SetBinding(IsVisibleProperty, "IsCollectOperation");

            var weight = NumericEntry("CylinderGroup.CurrentWeight", AppResources.Pages_Stock_StockWeightPlaceholder);
            weight.SetBinding(IsVisibleProperty, "IsCollectOperation");

            // Binds the unformatted purity value; the percent sign appears only in the
            // placeholder.
            var purity = NumericEntry("CylinderGroup.MinPurityNonFormattedValue", AppResources.Pages_FGas_Purity + " (%)");
            purity.SetBinding(IsVisibleProperty, "IsCollectOperation");

            _details = new StackLayout
            {
                IsVisible = false,
                Spacing = Theming.Spacing_Min,
                Children =
                {
                    new StackLayout { Orientation = StackOrientation.Horizontal, Children = { cylinder, scan } },
                    capacity, product, weight, purity
                }
            };

            var frame = new Frame { Content = new StackLayout { Children = { header, _details } } };
            frame.SetDynamicResource(StyleProperty, "listitemFrameStyle");
            Content = frame;
        }

        public event EventHandler OnCollapseUnCollapse;

        /// <summary>
        /// Numeric-keyboard entry with a two-way text binding to the given path. Turning the text
        /// into the model's number is left to the binding.
        /// </summary>
        private static DismissableEntry NumericEntry(string path, string placeholder)
        {
            var entry = new DismissableEntry { Keyboard = Keyboard.Numeric, Placeholder = placeholder };
            entry.SetBinding(Entry.TextProperty, path, BindingMode.TwoWay);
            return entry;
        }

        private void Toggle()
        {
            _details.IsVisible = !_details.IsVisible;
            _arrow.Text = _details.IsVisible ? "\uF077" : "\uF078";
            // Raised after the visibility has changed, so a handler that remeasures the row sees
            // its new state.
            OnCollapseUnCollapse?.Invoke(this, EventArgs.Empty);
        }
    }
}
