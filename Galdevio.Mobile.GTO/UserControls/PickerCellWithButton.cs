/*
 * Lays out a label, a picker and a button on one horizontal row nested inside this vertical
 * layout. The picker and button reach the row only when Picker is set, so callers set
 * _clickedEvent first, then Button, then Picker. The click handler is subscribed at the moment
 * Button is assigned.
 */
using System;
using System.Linq;
using Xamarin.Forms;

namespace Galdevio.Mobile.GTO.UserControls
{
    internal class PickerCellWithButton : StackLayout
    {
        Label _label { get; set; }
        Button _btn { get; set; }
        Picker _picker { get; set; }
        StackLayout _layout { get; set; }
        internal string Label
        {
            get { return _label.Text; }
            set { _label.Text = value; }
        }
        internal Button Button
        {
            set
            {
                _btn = value;
                _btn.BorderColor = (Color)Application.Current.Resources.MergedDictionaries.First()[ "PrimaryColor"];
                _btn.BorderWidth = 1;
                _btn.BackgroundColor = Color.Transparent;
                _btn.Clicked += _clickedEvent;
            }
        }
        internal EventHandler _clickedEvent { get; set; }
        internal Picker Picker
        {
            set
            {
                // Removing the previous picker and button and then re-adding both keeps the row
                // ordered as label, picker, button when Picker is reassigned.
                if (_picker != null)
                    _layout.Children.Remove(_picker);

                _picker = value;
                _picker.HorizontalOptions = LayoutOptions.FillAndExpand;
                // A picker that has items but no selection starts on its first item.
                if (_picker.Items.Count > 0 && _picker.SelectedIndex == -1)
                    _picker.SelectedIndex = 0;
                if (_btn != null)
                    _layout.Children.Remove(_btn);
                // Any exception from adding is discarded; if adding the picker fails, the button
                // is not added either.
                try
                {
                    _layout.Children.Add(_picker);
                    _layout.Children.Add(_btn);
                }
                catch (Exception) { }
            }
        }
        internal PickerCellWithButton()
        {
            _label = new Label() { VerticalOptions = LayoutOptions.Center, FontSize = 14 };
            _layout = new StackLayout() { Orientation = StackOrientation.Horizontal, HorizontalOptions = LayoutOptions.FillAndExpand };
            _layout.Children.Add(_label);
            Children.Add(_layout);
        }
    }
}
