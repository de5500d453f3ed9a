using Xamarin.Forms;

namespace Galdevio.Mobile.GTO.UserControls
{
    /// <summary>
    /// A grouped ListView whose groups open and close: the default group header shows the group's KeyWithCount and
    /// GroupImage, and tapping it runs the page's GroupHeaderTapped command with the group. The view model rebuilds the
    /// groups (Utility.CollapseUnCollapseHeader, following the GroupCollapseMode), a closed group having no items.
    /// </summary>
    public class CollapsibleListView : ListView
    {
        /// <summary>
        /// By default, row views are recycled.
        /// </summary>
        public CollapsibleListView() : this(ListViewCachingStrategy.RecycleElement)
        {
        }

        public CollapsibleListView(ListViewCachingStrategy strategy) : base(strategy)
        {
            IsGroupingEnabled = true;
            HasUnevenRows = true;
            SeparatorVisibility = SeparatorVisibility.None;
            GroupHeaderTemplate = new DataTemplate(CreateGroupHeader);
        }

        private object CreateGroupHeader()
        {
            var tap = new TapGestureRecognizer();
            // The source is the list, so the command comes from the page's view model rather than
            // from the group bound to the header.
            tap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.GroupHeaderTapped", source: this));
            // The tapped group is passed as the command parameter.
            tap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));

            var key = new Label();
            // Dynamic resources let a theme swap restyle headers that already exist.
            key.SetDynamicResource(StyleProperty, "headerLabelStyle");
            key.SetBinding(Label.TextProperty, "KeyWithCount");

            var image = new Label
            {
                HorizontalOptions = LayoutOptions.EndAndExpand,
                Margin = new Thickness(0, 0, 10, 0),
                FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label)),
                VerticalTextAlignment = TextAlignment.Center
            };
            image.SetDynamicResource(Label.FontFamilyProperty, "FontAwesomeSolid");
            image.SetDynamicResource(Label.TextColorProperty, "PrimaryColorLight");
            image.SetBinding(Label.TextProperty, "GroupImage");

            var frame = new Frame
            {
                Margin = new Thickness(2, 0, 2, 5),
                Padding = new Thickness(5),
                Content = new StackLayout { Orientation = StackOrientation.Horizontal, Children = { key, image } }
            };
            frame.SetDynamicResource(StyleProperty, "baseFrameStyle");
            frame.GestureRecognizers.Add(tap);
            return new ViewCell { View = frame };
        }
    }
}
