// Stands in for SegmentedControl.FormsPlugin: a row of segments; selecting one (as a tap would) raises ValueChanged.
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace SegmentedControl.FormsPlugin.Abstractions
{
    public class ValueChangedEventArgs : EventArgs
    {
        public int NewValue { get; set; }
    }

    public class SegmentedControlOption : View
    {
        public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(SegmentedControlOption), string.Empty);
        public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }
    }

    [ContentProperty("Children")]
    public class SegmentedControl : View
    {
        public static readonly BindableProperty TintColorProperty = BindableProperty.Create(nameof(TintColor), typeof(Color), typeof(SegmentedControl), Color.Default);
        public static readonly BindableProperty SelectedTextColorProperty = BindableProperty.Create(nameof(SelectedTextColor), typeof(Color), typeof(SegmentedControl), Color.White);
        public static readonly BindableProperty SelectedSegmentProperty = BindableProperty.Create(nameof(SelectedSegment), typeof(int), typeof(SegmentedControl), 0,
            propertyChanged: (b, o, n) => ((SegmentedControl)b).ValueChanged?.Invoke(b, new ValueChangedEventArgs { NewValue = (int)n }));

        public SegmentedControl() { Children = new List<SegmentedControlOption>(); }

        public IList<SegmentedControlOption> Children { get; set; }
        public Color TintColor { get => (Color)GetValue(TintColorProperty); set => SetValue(TintColorProperty, value); }
        public Color SelectedTextColor { get => (Color)GetValue(SelectedTextColorProperty); set => SetValue(SelectedTextColorProperty, value); }
        public int SelectedSegment { get => (int)GetValue(SelectedSegmentProperty); set => SetValue(SelectedSegmentProperty, value); }

        public event EventHandler<ValueChangedEventArgs> ValueChanged;
    }
}
