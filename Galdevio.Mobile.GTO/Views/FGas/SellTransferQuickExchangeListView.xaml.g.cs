using Galdevio.Mobile.GTO.Behaviors;
using Galdevio.Mobile.GTO.Helpers;
using Galdevio.Mobile.GTO.Models.Core;
using Galdevio.Mobile.GTO.Pages.Web;
using Galdevio.Mobile.GTO.UserControls;
using Galdevio.Mobile.Locale;
using SegmentedControl.FormsPlugin.Abstractions;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Galdevio.Mobile.GTO.Views.FGas
{
    public partial class SellTransferQuickExchangeListView : ContentPage, IPageLifetime
    {
        private void InitializeComponent()
        {
            var rootGridLayout = new Grid();
            var pageLayout = new StackLayout();
            var circleActivity = new XActivityIndicator();
            var connectionStatus = new XConnectionStatus();
            var search = new SearchBar();
            var segments = new XSegmentedControl();

            var nameScope = NameScope.GetNameScope(this) ?? new NameScope();
            NameScope.SetNameScope(this, nameScope);
            nameScope.RegisterName("this", this);
            if (StyleId == null)
                StyleId = "this";
            nameScope.RegisterName("connstat", connectionStatus);
            if (connectionStatus.StyleId == null)
                connectionStatus.StyleId = "connstat";
            nameScope.RegisterName("searchBar", search);
            if (search.StyleId == null)
                search.StyleId = "searchBar";
            nameScope.RegisterName("seg", segments);
            if (segments.StyleId == null)
                segments.StyleId = "seg";
            this.@this = this;
            connstat = connectionStatus;
            searchBar = search;
            seg = segments;

            Title = AppResources.Pages_Job_StockMovement;
            IconImageSource = ImageSource.FromFile("exchange.png");

            pageLayout.Spacing = 0d;

            // Connection status bar with search and help
            connstat.SetValue(XConnectionStatus.ShowSearchProperty, true);
            connstat.SetValue(XConnectionStatus.ShowHelpProperty, true);
            connstat.SetBinding(XConnectionStatus.HelpTappedCommandProperty, "HelpTapped");
            connstat.SetValue(XConnectionStatus.HelpTappedCommandParameterProperty, WebUrl.Exchange);
            pageLayout.Children.Add(connstat);

            // Search bar
            searchBar.SetBinding(SearchBar.SearchCommandProperty, "SearchCommand");
            searchBar.SetBinding(SearchBar.SearchCommandParameterProperty, new Binding("Text", source: searchBar));
            searchBar.SetBinding(VisualElement.IsVisibleProperty, new Binding("SearchOpen", source: connstat));
            searchBar.SetBinding(SearchBarFocusBehavior.FocusBehaviorProperty, new Binding("SearchOpen", source: connstat));
            searchBar.Behaviors.Add(new SearchBarTextChangedBehavior());
            pageLayout.Children.Add(searchBar);

            // Segment switch between the two lists
            seg.SetDynamicResource(global::SegmentedControl.FormsPlugin.Abstractions.SegmentedControl.TintColorProperty, "PrimaryColor");
            seg.SetBinding(VisualElement.IsVisibleProperty, "IsRapidRecoveryAmericas");
            seg.Margin = Theming.Margin_Box;
            seg.Children.Add(new SegmentedControlOption { Text = AppResources.Pages_Job_StockMovement });
            seg.Children.Add(new SegmentedControlOption { Text = AppResources.App_Exchange });
            pageLayout.Children.Add(seg);

            // Stock counts
            var countsGrid = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(32d, 0d, 32d, 8d)
            };
            countsGrid.SetBinding(VisualElement.IsVisibleProperty, "IsRapidRecoveryAmericas");
            countsGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            countsGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            countsGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            var stockMovementLabel = new Label();
            Grid.SetRow(stockMovementLabel, 0);
            Grid.SetColumn(stockMovementLabel, 0);
            stockMovementLabel.SetBinding(Label.TextProperty, "StockMovement");
            stockMovementLabel.SetDynamicResource(Label.TextColorProperty, "SecondaryColor");
            stockMovementLabel.FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label));
            stockMovementLabel.SetBinding(VisualElement.IsVisibleProperty, "IsRapidRecoveryAmericas");
            countsGrid.Children.Add(stockMovementLabel);

            var stockExchangeLabel = new Label();
            Grid.SetRow(stockExchangeLabel, 0);
            Grid.SetColumn(stockExchangeLabel, 1);
            stockExchangeLabel.SetBinding(Label.TextProperty, "StockExchange");
            stockExchangeLabel.SetDynamicResource(Label.TextColorProperty, "SecondaryColor");
            stockExchangeLabel.FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label));
            stockExchangeLabel.HorizontalTextAlignment = TextAlignment.End;
            stockExchangeLabel.SetBinding(VisualElement.IsVisibleProperty, "IsRapidRecoveryAmericas");
            countsGrid.Children.Add(stockExchangeLabel);

            pageLayout.Children.Add(countsGrid);

            // Sell / transfer list
            var listView = new CollapsibleListView(ListViewCachingStrategy.RecycleElement);
            listView.SetBinding(ListView.ItemsSourceProperty, "SellTransferList");
            listView.SetBinding(ListView.SelectedItemProperty, "SelectedItem");
            listView.SetBinding(VisualElement.IsVisibleProperty, new Binding(
                "SelectedSegment",
                converter: (IValueConverter)Application.Current.Resources["Inverter"],
                converterParameter: typeof(int),
                source: seg));
            listView.SetBinding(ListView.SelectionModeProperty, "ListSelectionMode");

            var itemSelectedBehavior = new EventToCommandBehavior();
            itemSelectedBehavior.SetValue(EventToCommandBehavior.EventNameProperty, "ItemSelected");
            itemSelectedBehavior.SetBinding(EventToCommandBehavior.CommandProperty, "ItemClicked");
            itemSelectedBehavior.Converter = (IValueConverter)Application.Current.Resources["SelectedItemConverter"];
            listView.Behaviors.Add(itemSelectedBehavior);

            var sellTransferTemplate = new DataTemplate();
            var sellTransferItemTemplate = new SellTransferItemTemplate
            {
                parentValues = new object[] { sellTransferTemplate, listView, pageLayout, rootGridLayout, this },
                root = this
            };
            ((IDataTemplate)sellTransferTemplate).LoadTemplate = sellTransferItemTemplate.LoadDataTemplate;
            listView.ItemTemplate = sellTransferTemplate;
            pageLayout.Children.Add(listView);

            // Exchange list
            var listView2 = new CollapsibleListView(ListViewCachingStrategy.RecycleElement);
            listView2.SetBinding(ListView.ItemsSourceProperty, "ExchangeTransferList");
            listView2.SetBinding(ListView.SelectedItemProperty, "ExchangeSelectedItem");
            listView2.SetBinding(VisualElement.IsVisibleProperty, new Binding("SelectedSegment", source: seg));
            listView2.SetBinding(ListView.SelectionModeProperty, "ListSelectionMode");

            var exchangeSelectedBehavior = new EventToCommandBehavior();
            exchangeSelectedBehavior.SetValue(EventToCommandBehavior.EventNameProperty, "ItemSelected");
            exchangeSelectedBehavior.SetBinding(EventToCommandBehavior.CommandProperty, "ExchangeItemClicked");
            exchangeSelectedBehavior.Converter = (IValueConverter)Application.Current.Resources["SelectedItemConverter"];
            listView2.Behaviors.Add(exchangeSelectedBehavior);

            var exchangeHeaderTemplate = new DataTemplate();
            var exchangeGroupHeaderTemplate = new ExchangeGroupHeaderTemplate
            {
                parentValues = new object[] { exchangeHeaderTemplate, listView2, pageLayout, rootGridLayout, this },
                root = this
            };
            ((IDataTemplate)exchangeHeaderTemplate).LoadTemplate = exchangeGroupHeaderTemplate.LoadDataTemplate;
            listView2.GroupHeaderTemplate = exchangeHeaderTemplate;

            var exchangeTemplate = new DataTemplate();
            var exchangeItemTemplate = new ExchangeItemTemplate
            {
                parentValues = new object[] { exchangeTemplate, listView2, pageLayout, rootGridLayout, this },
                root = this
            };
            ((IDataTemplate)exchangeTemplate).LoadTemplate = exchangeItemTemplate.LoadDataTemplate;
            listView2.ItemTemplate = exchangeTemplate;
            pageLayout.Children.Add(listView2);

            rootGridLayout.Children.Add(pageLayout);
            rootGridLayout.Children.Add(circleActivity);
            Content = rootGridLayout;
        }
    }
}
