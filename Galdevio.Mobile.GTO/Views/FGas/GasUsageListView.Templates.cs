/*
 * Each loader builds a new control tree per call. The header's bindings use the page itself as
 * source with a path starting at BindingContext. So they follow the page view model's
 * JobEquipmentLink, not the item the template is applied to. The nested GasUsageItemTemplate
 * reaches the page through its root field.
 */
using Galdevio.Mobile.GTO.UserControls;
using Galdevio.Mobile.Locale;
using Xamarin.Forms;

namespace Galdevio.Mobile.GTO.Views.FGas
{
    /// <summary>
    /// The template loaders GasUsageListView's page skeleton asks for: the accordion header (the equipment's name and
    /// type, as GasUsageListView.xaml lays them out) and the gas-usage row (nested loader GasUsageItemTemplate).
    /// </summary>
    public partial class GasUsageListView
    {
        private object LoadAccordionMainTemplate()
        {
            // Two auto-height rows in a single star column: the name goes in row 0 and the type in
            // row 1, each spanning the full width.
            var grid = new Grid
            {
                BackgroundColor = Color.White,
                Margin = new Thickness(5),
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto }
                },
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) }
                }
            };

            // Disabled, so it only displays the value; the placeholder labels it while the text is
            // empty.
            var nameEntry = new DismissableEntry
            {
                Placeholder = AppResources.Pages_Customer_Equipment_EquipmentNameLabel,
                IsEnabled = false
            };
            Grid.SetRow(nameEntry, 0);
            // The path walks from the page's view model through JobEquipmentLink and Equipment
            // down to the equipment name.
            nameEntry.SetBinding(Entry.TextProperty, new Binding("BindingContext.JobEquipmentLink.Equipment.Equipment.EquipmentName", source: this));
            grid.Children.Add(nameEntry);

            var typeEntry = new DismissableEntry
            {
                Placeholder = AppResources.Pages_Customer_Equipment_EquipmentTypeTitle,
                IsEnabled = false
            };
            Grid.SetRow(typeEntry, 1);
            // Same source as the name entry, but it ends at the equipment type's name.
            typeEntry.SetBinding(Entry.TextProperty, new Binding("BindingContext.JobEquipmentLink.Equipment.EquipmentType.EquipmentTypeName", source: this));
            grid.Children.Add(typeEntry);

            return grid;
        }

        /// <summary>
        /// root is assigned in the initializer, so it is already set when LoadDataTemplate runs on
        /// the new instance.
        /// </summary>
        private object LoadGasUsageItemTemplate() => new GasUsageItemTemplate { root = this }.LoadDataTemplate();

        private sealed partial class GasUsageItemTemplate
        {
            /// <summary>
            /// The owning page, set by LoadGasUsageItemTemplate before the item template is loaded.
            /// </summary>
            internal GasUsageListView root;
        }
    }
}
