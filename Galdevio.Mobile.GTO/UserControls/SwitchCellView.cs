/*
 * Shows a label and an XSwitch side by side, both bound back to this view: the label to Text, the
 * switch's state two-way to On and its enabled state to IsEnabled. A flip of the switch writes On,
 * whose change callback then raises On_Toggled.
 */
using System;
using Xamarin.Forms;

namespace Galdevio.Mobile.GTO.UserControls
{
    /// <summary>
    /// A row with a text and a switch: On follows the switch both ways; On_Toggled is raised when it changes.
    /// </summary>
    public class SwitchCellView : ContentView
    {
        public static readonly BindableProperty TextProperty =
            BindableProperty.Create(nameof(Text), typeof(string), typeof(SwitchCellView), string.Empty);

        /// <summary>
        /// Two-way by default, so a page binding to On receives the user's flips without naming a
        /// mode.
        /// </summary>
        public static readonly BindableProperty OnProperty =
            BindableProperty.Create(nameof(On), typeof(bool), typeof(SwitchCellView), false, BindingMode.TwoWay, null, OnOnChanged);

        public SwitchCellView()
        {
            var label = new Label { VerticalTextAlignment = TextAlignment.Center, HorizontalOptions = LayoutOptions.StartAndExpand };
            label.SetBinding(Label.TextProperty, new Binding(nameof(Text), source: this));

            var toggle = new XSwitch { HorizontalOptions = LayoutOptions.End };
            // The switch writes its state into On, and a new On from a binding moves the switch,
            // so the two stay equal.
            toggle.SetBinding(Switch.IsToggledProperty, new Binding(nameof(On), BindingMode.TwoWay, source: this));
            toggle.SetBinding(IsEnabledProperty, new Binding(nameof(IsEnabled), source: this));
            toggle.SetDynamicResource(XSwitch.OnThumbColorProperty, "PrimaryColor");
            toggle.SetDynamicResource(XSwitch.OnTrackColorProperty, "PrimaryColorLight");
            toggle.SetDynamicResource(XSwitch.OffThumbColorProperty, "SecondaryColor");
            toggle.SetDynamicResource(XSwitch.OffTrackColorProperty, "SecondaryColorLightLight");

            Content = new StackLayout { Orientation = StackOrientation.Horizontal, Children = { label, toggle } };
        }

        public event EventHandler<ToggledEventArgs> On_Toggled;

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        public bool On
        {
            get { return (bool)GetValue(OnProperty); }
            set { SetValue(OnProperty, value); }
        }

        /// <summary>
        /// Runs only when On really changes, whether the user flipped the switch or a binding or
        /// code set it, so On_Toggled does not only mean a user tap.
        /// </summary>
        private static void OnOnChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var cell = (SwitchCellView)bindable;
            cell.On_Toggled?.Invoke(cell, new ToggledEventArgs((bool)newValue));
        }
    }
}
