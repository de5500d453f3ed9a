/*
 * Builds the template for group header rows in a grouped list. Each header is a ViewCell holding a
 * framed horizontal row with a title bound to KeyWithCount and an icon bound to GroupImage.
 * Tapping the frame runs the page view model's GroupExchangeTransferHeaderTapped command, passing
 * the group object. Styles and the icon font are looked up in the page's resources first, then in
 * the application's.
 */
using Galdevio.Mobile.GTO.Models.Core;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Galdevio.Mobile.GTO.Views.FGas
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SellTransferQuickExchangeListView : ContentPage, IPageLifetime
    {
        private DataTemplate CreateGroupHeaderTemplate()
        {
            // The factory runs once per header, so each header gets its own recognizer and views.
            return new DataTemplate(() =>
            {
                var headerTap = new TapGestureRecognizer();
                // The source is the page itself, so the path reaches the page's view model instead
                // of the group the cell is bound to.
                headerTap.SetBinding(TapGestureRecognizer.CommandProperty,
                    new Binding("BindingContext.GroupExchangeTransferHeaderTapped", BindingMode.OneWay, source: this));
                // "." passes the cell's own binding context, the group, as the command parameter.
                headerTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));

                var headerLabel = new Label
                {
                    Style = (Style)FindStaticResource("headerLabelStyle")
                };
                headerLabel.SetBinding(Label.TextProperty, new Binding("KeyWithCount"));

                var groupImageLabel = new Label
                {
                    HorizontalOptions = LayoutOptions.EndAndExpand,
                    Margin = new Thickness(0, 0, 10, 0),
                    FontFamily = (OnPlatform<string>)FindStaticResource("FontAwesomeSolid"),
                    FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label)),
                    VerticalTextAlignment = TextAlignment.Center,
                    HorizontalTextAlignment = TextAlignment.Center
                };
                groupImageLabel.SetBinding(Label.TextProperty, new Binding("GroupImage"));
                // A dynamic resource lets the icon color follow theme changes at runtime.
                groupImageLabel.SetDynamicResource(Label.TextColorProperty, "PrimaryColorLight");

                var headerLayout = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal
                };
                headerLayout.Children.Add(headerLabel);
                headerLayout.Children.Add(groupImageLabel);

                var headerFrame = new Frame
                {
                    Margin = new Thickness(2, 0, 2, 5),
                    Padding = new Thickness(5),
                    Style = (Style)FindStaticResource("baseFrameStyle"),
                    Content = headerLayout
                };
                // The tap is attached to the frame, so a tap anywhere in the header fires the
                // command.
                headerFrame.GestureRecognizers.Add(headerTap);

                return new ViewCell { View = headerFrame };
            });
        }

        private object FindStaticResource(string key)
        {
            // Page resources win over application resources with the same key.
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value;

            if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out value))
                return value;

            // A key found in neither dictionary yields null.
            return null;
        }
    }
}
