/*
 * Builds the read-only detail panel for an equipment entry in the gas usage list. A data
 * template's factory stacks disabled entries for make, model, serial number, charge, product name,
 * area and decommission, plus a leak-detected switch, in one column of auto-sized rows. Most
 * values bind with the page itself as source, so they come from the page's BindingContext rather
 * than from each item. Visibility and the charge placeholder bind without a source, through the
 * paths "ShowHide" and "ChargeLabel". The template is instantiated at the end and the resulting
 * Grid is returned as an object.
 */
using Galdevio.Mobile.GTO.Models.Core;
using Galdevio.Mobile.GTO.UserControls;
using Galdevio.Mobile.Locale;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;


namespace Galdevio.Mobile.GTO.Views.FGas
{
	/// <summary>
	/// Class to display GasUsageListView
	/// </summary>
    public partial class GasUsageListView : ContentPage, IPageLifetime
	{
		/// <summary>
		/// Details for GasUsageListView.
		/// </summary>
		private object LoadAccordionDetailTemplate()
		{
			// The factory lambda runs each time content is created from the template;
			// CreateContent below calls it once, so every call to this method yields a new Grid
			// with new controls.
			var data = new DataTemplate(() =>
			{
			
                // Each row is Auto, so its height follows the control placed in it, and the single
                // star column gives every control the full width.
                Grid frm = new Grid
                {
                    BackgroundColor = Color.White,
                    RowDefinitions =
                    {
                        new RowDefinition{Height = new GridLength(0, GridUnitType.Auto)},
                        new RowDefinition{Height = new GridLength(0, GridUnitType.Auto)},
                        new RowDefinition{Height = new GridLength(0, GridUnitType.Auto)},
                        new RowDefinition{Height = new GridLength(0, GridUnitType.Auto)},
                        new RowDefinition{Height = new GridLength(0, GridUnitType.Auto)},
                        new RowDefinition{Height = new GridLength(0, GridUnitType.Auto)},
                        new RowDefinition{Height = new GridLength(0, GridUnitType.Auto)},
                        new RowDefinition{Height = new GridLength(0, GridUnitType.Auto)},
                        new RowDefinition{Height = new GridLength(0, GridUnitType.Auto)}
                    },
                    ColumnDefinitions =
                    {
                        new ColumnDefinition{ Width = new GridLength(1, GridUnitType.Star)}
                    }
                };

				/// <summary>
				/// Display "Make"
				/// </summary>
				var makeEntry = new DismissableEntry 
				{
				    Placeholder = AppResources.Pages_Customer_Equipment_MakeLabel, 
				    IsEnabled = false,
                    TextColor = Color.Black,
				    Margin = new Thickness(0, 0, 0, 8)
				};
				// Rows are assigned in the same order the controls are added, 0 for make through 7
				// for the switch; inserting a field means moving every later row index.
				Grid.SetRow(makeEntry, 0);
				// With source set to the page, the path must start with "BindingContext." to reach
				// the page's view model; the remaining path is kept exactly as the model names it.
				makeEntry.SetBinding(Entry.TextProperty, new Binding("BindingContext.JobEquipmentLink.Equipment.Equipment.Make", BindingMode.Default, source: this));
				// This binding has no source, so "ShowHide" resolves against the grid's own
				// binding context, and OneWay means visibility only follows that value.
				makeEntry.SetBinding(VisualElement.IsVisibleProperty, new Binding("ShowHide", BindingMode.OneWay));
				frm.Children.Add(makeEntry);

				/// <summary>
				/// Display "Model"
				/// </summary>
				var modelEntry = new DismissableEntry 
				{
				    Placeholder = AppResources.Pages_Customer_Equipment_ModelLabel, 
				    IsEnabled = false,
					TextColor = Color.Black,
				    Margin = new Thickness(0, 0, 0, 8)
				};
				Grid.SetRow(modelEntry, 1);
				modelEntry.SetBinding(Entry.TextProperty, new Binding("BindingContext.JobEquipmentLink.Equipment.Equipment.Model", BindingMode.Default, source: this));
				modelEntry.SetBinding(VisualElement.IsVisibleProperty, new Binding("ShowHide", BindingMode.OneWay));
				frm.Children.Add(modelEntry);

				/// <summary>
				/// Display "SerialNumber"
				/// </summary>
				var serialNumberEntry = new DismissableEntry 
				{
				    Placeholder =AppResources.Pages_Customer_Equipment_SerialNumber,
				    IsEnabled = false,
				    TextColor = Color.Black,
				    Margin = new Thickness(0, 0, 0, 8)
				};
				Grid.SetRow(serialNumberEntry, 2);
				serialNumberEntry.SetBinding(Entry.TextProperty, new Binding("BindingContext.JobEquipmentLink.Equipment.Equipment.SerialNumber", BindingMode.Default, source: this));
				serialNumberEntry.SetBinding(VisualElement.IsVisibleProperty, new Binding("ShowHide", BindingMode.OneWay));
				frm.Children.Add(serialNumberEntry);

                /// <summary>
				/// Display "Charge"
				/// </summary>
				var chargeEntry = new DismissableEntry 
                {
                    IsEnabled = false,
                    TextColor = Color.Black,
                    Margin= new Thickness (0, 0,0 ,8)
                };
				Grid.SetRow(chargeEntry, 3);
				// Unlike the other fields, the placeholder here is not a resource string; it comes
				// from "ChargeLabel" on the grid's binding context, so the data supplies the
				// label.
				chargeEntry.SetBinding(Entry.PlaceholderProperty, new Binding("ChargeLabel"));
				// Charge_Culture is read from the page's view model, like make and model, not from
				// the item that supplies ChargeLabel.
				chargeEntry.SetBinding(Entry.TextProperty, new Binding("BindingContext.Charge_Culture", source: this));
				chargeEntry.SetBinding(VisualElement.IsVisibleProperty, new Binding("ShowHide", BindingMode.OneWay));
				frm.Children.Add(chargeEntry);

                /// <summary>
				/// Display "ProductName"
				/// </summary>
				var productNameEntry = new DismissableEntry 
                {
                    Placeholder = AppResources.Pages_Customer_Equipment_ProductTitle,
                    IsEnabled = false,
                    TextColor = Color.Black,
                    Margin= new Thickness (0, 0,0 ,8)
                };
				Grid.SetRow(productNameEntry, 4);
				// The product name comes from Product rather than the inner Equipment object used
				// by the neighbouring fields.
				productNameEntry.SetBinding(Entry.TextProperty, new Binding("BindingContext.JobEquipmentLink.Equipment.Product.ProductName", source: this));
				productNameEntry.SetBinding(VisualElement.IsVisibleProperty, new Binding("ShowHide", BindingMode.OneWay));
				frm.Children.Add(productNameEntry);
                
                /// <summary>
				/// Display "Area"                
				/// </summary>
				var areaEntry = new DismissableEntry 
                { 
                    Placeholder =AppResources.Pages_Customer_Equipment_AreaLabel,
                    IsEnabled = false,
                    TextColor = Color.Black,
                    Margin= new Thickness (0, 0,0 ,8)
                };
				Grid.SetRow(areaEntry, 5);
				areaEntry.SetBinding(Entry.TextProperty, new Binding("BindingContext.JobEquipmentLink.Equipment.Equipment.Area", BindingMode.Default, source: this));
				areaEntry.SetBinding(VisualElement.IsVisibleProperty, new Binding("ShowHide", BindingMode.OneWay));
				frm.Children.Add(areaEntry);

                /// <summary>
				/// Display "Decommission"               
				/// </summary>
				var decommissionEntry = new DismissableEntry 
                { 
                    Placeholder =AppResources.Pages_Equipment_Decommission,
                    IsEnabled = false,
                    TextColor = Color.Black,
                    Margin= new Thickness (0, 0,0 ,8)
                };
				Grid.SetRow(decommissionEntry, 6);
				// The entry binds the decommission id itself, so the field shows that value as
				// text rather than a description.
				decommissionEntry.SetBinding(Entry.TextProperty, new Binding("BindingContext.JobEquipmentLink.Equipment.Equipment.DecommissionId", source: this));
				decommissionEntry.SetBinding(VisualElement.IsVisibleProperty, new Binding("ShowHide", BindingMode.OneWay));
				frm.Children.Add(decommissionEntry);
                
			    /// <summary>
				/// Switch Cell
				/// </summary>
				var leakDetectedSwitch = new SwitchCellView {
				    Text =AppResources.Pages_FGas_LeakDetected,
				    IsEnabled = false
                };
				Grid.SetRow(leakDetectedSwitch, 7);
				// OneWay plus IsEnabled false means the switch only mirrors LeakDetectedVisible;
				// the user cannot toggle it or write a value back.
				leakDetectedSwitch.SetBinding(SwitchCellView.OnProperty, new Binding("BindingContext.JobEquipmentLink.LeakDetectedVisible", BindingMode.OneWay, source: this));
				leakDetectedSwitch.SetBinding(VisualElement.IsVisibleProperty, new Binding("ShowHide", BindingMode.OneWay));
				frm.Children.Add(leakDetectedSwitch);
                
                // The grid returned here becomes the template's content, which CreateContent hands
                // back below.
                return frm;

			});

			/// <summary>
			/// Display Grid.
			/// </summary>
		    return data.CreateContent();
        }
        
	}
}
