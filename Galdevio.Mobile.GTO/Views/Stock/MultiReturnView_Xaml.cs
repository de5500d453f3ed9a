/*
 * Builds the multi-return page's controls in code, all bound to the page's binding context, and
 * sets them as its content.
 */
using Galdevio.Mobile.GTO.Behaviors;
using Galdevio.Mobile.GTO.Helpers;
using Galdevio.Mobile.GTO.UserControls;
using Galdevio.Mobile.Locale;
using SegmentedControl.FormsPlugin.Abstractions;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Galdevio.Mobile.GTO.Views.Stock
{
    public partial class MultiReturnView : ContentPage, global::Galdevio.Mobile.GTO.Models.Core.IPageLifetime
    {
        /// <summary>
        /// The return form binds its visibility to SegmentDirectionMultiple through the Inverter
        /// resource, while the stock list binds to that value directly.
        /// </summary>
        private void InitializeComponent()
        {
            var inverter = (IValueConverter)Application.Current.Resources["Inverter"];

            // Title bar
            var titleView = new TitleContainer();
            titleView.AutomationId = "AutoID_MultiReturnPage";
            titleView.SetBinding(TitleContainer.PageTitleProperty, new Binding("Title"));
            titleView.SetValue(TitleContainer.FirstIconProperty, "\uf0c7");
            titleView.SetValue(TitleContainer.FirstIconAutomationIDProperty, "AutoID_SaveBtn");
            titleView.SetBinding(TitleContainer.FirstIconTapCommandProperty, new Binding("SaveItem"));
            NavigationPage.SetTitleView(this, titleView);

            var rootGrid = new Grid();
            var mainStack = new StackLayout { Spacing = 0.0 };

            // Connection status
            connstat = new XConnectionStatus();
            connstat.SetValue(XConnectionStatus.ShowSearchProperty, true);
            connstat.SetBinding(XConnectionStatus.HelpTappedCommandProperty, new Binding("HelpTapped"));
            connstat.SetValue(XConnectionStatus.ShowHelpProperty, true);
            mainStack.Children.Add(connstat);

            // Search bar
            searchBar = new SearchBar();
            searchBar.SetBinding(SearchBar.SearchCommandProperty, new Binding("SearchCommand"));
            searchBar.SetBinding(SearchBar.SearchCommandParameterProperty, new Binding("Text", source: searchBar));
            searchBar.SetBinding(VisualElement.IsVisibleProperty, new Binding("SearchOpen", source: connstat));
            searchBar.SetBinding(SearchBarFocusBehavior.FocusBehaviorProperty, new Binding("SearchOpen", source: connstat));
            searchBar.Behaviors.Add(new SearchBarTextChangedBehavior());
            mainStack.Children.Add(searchBar);

            // Segment selector
            seg = new XSegmentedControl();
            seg.AutomationId = "AutoID_SegmentControl";
            seg.SetDynamicResource(global::SegmentedControl.FormsPlugin.Abstractions.SegmentedControl.TintColorProperty, "PrimaryColor");
            seg.SetBinding(global::SegmentedControl.FormsPlugin.Abstractions.SegmentedControl.SelectedSegmentProperty, new Binding("SegmentDirection"));
            seg.Margin = Theming.Margin_Box;

            segOption = new SegmentedControlOption();
            segOption.AutomationId = "AutoID_SegmentControl_WholeSaler";
            segOption.SetValue(SegmentedControlOption.TextProperty, AppResources.Pages_Stock_StockWholesalerLabel);
            seg.Children.Add(segOption);

            var stockOption = new SegmentedControlOption();
            stockOption.AutomationId = "AutoID_SegmentControl_Stock";
            stockOption.SetValue(SegmentedControlOption.TextProperty, AppResources.Pages_Stock_StockTitle);
            seg.Children.Add(stockOption);
            mainStack.Children.Add(seg);

            // Return form
            var formScroll = new ScrollView();
            formScroll.SetBinding(VisualElement.IsVisibleProperty, new Binding("SegmentDirectionMultiple", converter: inverter));

            var formStack = new StackLayout
            {
                Spacing = Theming.Spacing_Min,
                Padding = Theming.Padding_Box
            };

            var supplierDropDown = new SearchableDropDown();
            supplierDropDown.SetBinding(SearchableDropDown.SuggestionItemSourceProperty, new Binding("SupplierList"));
            supplierDropDown.SetBinding(VisualElement.IsVisibleProperty, new Binding("SegmentDirectionMultiple", converter: inverter));
            supplierDropDown.SetBinding(SearchableDropDown.ItemSelectedCommandProperty, new Binding("SupplierSelected"));
            supplierDropDown.SetValue(SearchableDropDown.IsSearchAvailableProperty, false);
            supplierDropDown.SetValue(SearchableDropDown.PlaceHolderProperty, AppResources.Pages_Stock_StockSupplierLabel);
            supplierDropDown.SetBinding(SearchableDropDown.DisplayTextProperty, new Binding("SelectedSupplier.SupplierName"));
            supplierDropDown.SetValue(SearchableDropDown.ItemDisplayBindingProperty, "SupplierName");
            formStack.Children.Add(supplierDropDown);

            var cylinderRow = new StackLayout { Orientation = StackOrientation.Horizontal };
            cylinderRow.SetBinding(VisualElement.IsVisibleProperty, new Binding("SegmentDirectionMultiple", converter: inverter));

            var cylinderNumberEntry = new DismissableEntry();
            cylinderNumberEntry.HorizontalOptions = LayoutOptions.FillAndExpand;
            cylinderNumberEntry.SetBinding(Entry.TextProperty, new Binding("Cylinder.CylinderNumber", BindingMode.TwoWay));
            cylinderNumberEntry.Placeholder = AppResources.Pages_FGas_GasUsageCylinderNumberLabel;
            cylinderNumberEntry.SetBinding(Entry.TextColorProperty, new Binding("ControlTextColor", BindingMode.TwoWay));
            cylinderNumberEntry.Unfocused += CylinderNumberCell_Unfocuessed;
            cylinderNumberEntry.MaxLength = 20;
            cylinderRow.Children.Add(cylinderNumberEntry);

            var scanIcon = new XIcon();
            scanIcon.SetValue(XIcon.FontAwesomeIconProperty, "\uf02a");
            scanIcon.SetBinding(XIcon.TapGestureCommandProperty, new Binding("OpenScanner"));
            scanIcon.SetDynamicResource(Frame.BorderColorProperty, "PrimaryColor");
            scanIcon.SetDynamicResource(XIcon.FontAwesomeIconColorProperty, "PrimaryColor");
            scanIcon.BackgroundColor = Color.White;
            cylinderRow.Children.Add(scanIcon);
            formStack.Children.Add(cylinderRow);

            var wholesalerDropDown = new SearchableDropDown();
            wholesalerDropDown.SetBinding(SearchableDropDown.SuggestionItemSourceProperty, new Binding("WholesalerList"));
            wholesalerDropDown.SetBinding(VisualElement.IsVisibleProperty, new Binding("SegmentDirectionMultiple", converter: inverter));
            wholesalerDropDown.SetBinding(SearchableDropDown.ItemSelectedCommandProperty, new Binding("WholeSalerSelected"));
            wholesalerDropDown.SetValue(SearchableDropDown.IsSearchAvailableProperty, false);
            wholesalerDropDown.SetValue(SearchableDropDown.PlaceHolderProperty, AppResources.Pages_Stock_StockWholesalerLabel);
            wholesalerDropDown.SetBinding(SearchableDropDown.DisplayTextProperty, new Binding("SelectedWholesaler.WholesalerName"));
            wholesalerDropDown.SetValue(SearchableDropDown.ItemDisplayBindingProperty, "WholesalerName");
            formStack.Children.Add(wholesalerDropDown);

            var vesselTypeDropDown = new SearchableDropDown();
            vesselTypeDropDown.SetBinding(SearchableDropDown.SuggestionItemSourceProperty, new Binding("VesselTypeList"));
            vesselTypeDropDown.SetBinding(SearchableDropDown.ItemSelectedCommandProperty, new Binding("VesselTypeSelected"));
            vesselTypeDropDown.SetValue(SearchableDropDown.PlaceHolderProperty, AppResources.Pages_Stock_StockCylinderTypeLabel);
            vesselTypeDropDown.SetBinding(SearchableDropDown.DisplayTextProperty, new Binding("SelectedVesselType.VesselTypeName"));
            vesselTypeDropDown.SetBinding(SearchableDropDown.DisplayTextColorProperty, new Binding("ControlTextColor", BindingMode.TwoWay));
            vesselTypeDropDown.SetValue(SearchableDropDown.IsSearchAvailableProperty, false);
            vesselTypeDropDown.SetValue(SearchableDropDown.ItemDisplayBindingProperty, "VesselTypeName");
            formStack.Children.Add(vesselTypeDropDown);

            var productDropDown = new SearchableDropDown();
            productDropDown.SetBinding(SearchableDropDown.SuggestionItemSourceProperty, new Binding("ProductList"));
            productDropDown.SetBinding(VisualElement.IsVisibleProperty, new Binding("CylinderProductTypeVisible"));
            productDropDown.SetBinding(SearchableDropDown.ItemSelectedCommandProperty, new Binding("ProductSelected"));
            productDropDown.SetBinding(SearchableDropDown.PlaceHolderProperty, new Binding("CylinderProduct"));
            productDropDown.SetBinding(SearchableDropDown.DisplayTextProperty, new Binding("SelectedProduct.ProductName"));
            productDropDown.SetBinding(SearchableDropDown.DisplayTextColorProperty, new Binding("ControlTextColor", BindingMode.TwoWay));
            productDropDown.SetValue(SearchableDropDown.ItemDisplayBindingProperty, "ProductName");
            formStack.Children.Add(productDropDown);

            var disposableRow = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Orientation = StackOrientation.Horizontal
            };
            disposableRow.SetBinding(VisualElement.IsVisibleProperty, new Binding("CylinderProductTypeVisible"));
            disposableRow.Margin = Theming.Margin_Box;

            var disposableLabel = new Label
            {
                Text = AppResources.Pages_Stock_DisposableCylinder,
                VerticalTextAlignment = TextAlignment.Center,
                LineBreakMode = LineBreakMode.WordWrap
            };
            disposableRow.Children.Add(disposableLabel);

            swi = new XSwitch();
            swi.SetBinding(Switch.IsToggledProperty, new Binding("Cylinder.IsDisposable"));
            swi.Toggled += Disposable_Toggled;
            swi.SetDynamicResource(XSwitch.OnThumbColorProperty, "PrimaryColor");
            swi.SetDynamicResource(XSwitch.OnTrackColorProperty, "PrimaryColorLight");
            disposableRow.Children.Add(swi);
            formStack.Children.Add(disposableRow);

            disp = new DismissableEntry();
            disp.SetBinding(VisualElement.IsVisibleProperty, new Binding("Cylinder.IsDisposable", BindingMode.TwoWay));
            disp.HorizontalOptions = LayoutOptions.FillAndExpand;
            disp.Placeholder = AppResources.Pages_Stock_DisposableQuantity;
            disp.SetBinding(Entry.TextProperty, new Binding("DisposableQuantity"));
            formStack.Children.Add(disp);

            var capacityEntry = new DismissableEntry();
            capacityEntry.Keyboard = Keyboard.Numeric;
            capacityEntry.SetBinding(VisualElement.IsVisibleProperty, new Binding("SegmentDirectionMultiple", converter: inverter));
            capacityEntry.HorizontalOptions = LayoutOptions.FillAndExpand;
            capacityEntry.Placeholder = AppResources.App_Capacity;
            capacityEntry.SetBinding(Entry.TextProperty, new Binding("Capacity_Culture", BindingMode.TwoWay));
            capacityEntry.Focused += Capacity_Focus;
            capacityEntry.Unfocused += Capacity_UnFocus;
            formStack.Children.Add(capacityEntry);

            var fullEmptyRow = new StackLayout { Orientation = StackOrientation.Horizontal };
            fullEmptyRow.SetBinding(VisualElement.IsVisibleProperty, new Binding("SegmentDirectionMultiple", converter: inverter));
            fullEmptyRow.Margin = Theming.Margin_Box;

            var fullEmptyLabel = new Label { VerticalTextAlignment = TextAlignment.Center };
            fullEmptyLabel.SetBinding(Label.TextProperty, new Binding("FullEmptyLabel"));
            fullEmptyRow.Children.Add(fullEmptyLabel);

            fe = new XSwitch();
            fe.SetBinding(Switch.IsToggledProperty, new Binding("IsFullEmpty"));
            fe.SetDynamicResource(XSwitch.OnThumbColorProperty, "PrimaryColor");
            fe.SetDynamicResource(XSwitch.OnTrackColorProperty, "PrimaryColorLight");
            fullEmptyRow.Children.Add(fe);
            formStack.Children.Add(fullEmptyRow);

            var productGasDropDown = new SearchableDropDown();
            productGasDropDown.SetBinding(SearchableDropDown.SuggestionItemSourceProperty, new Binding("ProductList"));
            productGasDropDown.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsFullEmpty", converter: inverter));
            productGasDropDown.SetBinding(SearchableDropDown.ItemSelectedCommandProperty, new Binding("ProductGasSelected"));
            productGasDropDown.SetValue(SearchableDropDown.PlaceHolderProperty, AppResources.Pages_FGas_GasUsageProductLabel);
            productGasDropDown.SetBinding(SearchableDropDown.DisplayTextProperty, new Binding("SelectedProductGas.ProductName"));
            productGasDropDown.SetValue(SearchableDropDown.ItemDisplayBindingProperty, "ProductName");
            formStack.Children.Add(productGasDropDown);

            var weightEntry = new DismissableEntry();
            weightEntry.Keyboard = Keyboard.Numeric;
            weightEntry.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsFullEmpty", converter: inverter));
            weightEntry.HorizontalOptions = LayoutOptions.FillAndExpand;
            weightEntry.SetBinding(Entry.PlaceholderProperty, new Binding("WeightLabel"));
            weightEntry.SetBinding(Entry.TextProperty, new Binding("Amount_Culture"));
            weightEntry.Focused += WeightNumericEntry_Focused;
            weightEntry.Unfocused += WeightNumericEntry_UnFocused;
            formStack.Children.Add(weightEntry);

            var purityEntry = new DismissableEntry();
            purityEntry.Keyboard = Keyboard.Numeric;
            purityEntry.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsFullEmpty", converter: inverter));
            purityEntry.HorizontalOptions = LayoutOptions.FillAndExpand;
            purityEntry.SetBinding(Entry.PlaceholderProperty, new Binding(".", stringFormat: "{0} (%)", source: AppResources.Pages_FGas_Purity));
            purityEntry.SetBinding(Entry.TextProperty, new Binding("Purity_Culture"));
            purityEntry.Focused += Purity_Focused;
            purityEntry.Unfocused += Purity_UnFocused;
            formStack.Children.Add(purityEntry);

            var referenceEntry = new DismissableEntry();
            referenceEntry.SetBinding(VisualElement.IsVisibleProperty, new Binding("SegmentDirectionMultiple", converter: inverter));
            referenceEntry.HorizontalOptions = LayoutOptions.FillAndExpand;
            referenceEntry.Placeholder = AppResources.Pages_Stock_StockReferenceLabel;
            referenceEntry.SetBinding(Entry.TextProperty, new Binding("Reference", BindingMode.TwoWay));
            referenceEntry.MaxLength = 50;
            formStack.Children.Add(referenceEntry);

            formScroll.Content = formStack;
            mainStack.Children.Add(formScroll);

            // Empty list message
            var zeroItemsLabel = new Label
            {
                HorizontalTextAlignment = TextAlignment.Center,
                Text = AppResources.App_ZeroItems
            };
            zeroItemsLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("ZeroItems"));
            zeroItemsLabel.SetDynamicResource(Label.TextColorProperty, "SecondaryColor");
            zeroItemsLabel.FontSize = Theming.FontSize_Title;
            mainStack.Children.Add(zeroItemsLabel);

            // Stock list
            var itemTemplate = new DataTemplate();
            var stockList = new CollapsibleListView(ListViewCachingStrategy.RecycleElementAndDataTemplate);
            stockList.SelectionMode = ListViewSelectionMode.None;
            stockList.AutomationId = "AutoID_StockList";
            stockList.SetBinding(ListView.ItemsSourceProperty, new Binding("StockList"));
            stockList.SetBinding(ListView.SelectedItemProperty, new Binding("SelectedItem"));
            stockList.SetBinding(VisualElement.IsVisibleProperty, new Binding("SegmentDirectionMultiple"));

            var templateLoader = new MultiReturnView.bq();
            templateLoader.parentValues = new object[] { itemTemplate, stockList, mainStack, rootGrid, this };
            templateLoader.root = this;
            ((IDataTemplate)itemTemplate).LoadTemplate = new System.Func<object>(templateLoader.LoadDataTemplate);
            stockList.ItemTemplate = itemTemplate;
            mainStack.Children.Add(stockList);

            rootGrid.Children.Add(mainStack);
            rootGrid.Children.Add(new XActivityIndicator());
            Content = rootGrid;
        }
    }
}
