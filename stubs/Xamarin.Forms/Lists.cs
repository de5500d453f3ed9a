// Stands in for Xamarin.Forms: data templates, cells and item views (ListView, CarouselView, IndicatorView); rows are made from their template for each item.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Windows.Input;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms
{
    public class DataTemplate : IDataTemplate
    {
        public DataTemplate() { }
        public DataTemplate(Func<object> loadTemplate) { LoadTemplate = loadTemplate; }
        public DataTemplate(Type type) { LoadTemplate = () => Activator.CreateInstance(type); }

        public Func<object> LoadTemplate { get; set; }

        public object CreateContent()
        {
            if (this is DataTemplateSelector) throw new InvalidOperationException("Cannot call CreateContent directly on a DataTemplateSelector");
            return LoadTemplate?.Invoke();
        }
    }

    public abstract class DataTemplateSelector : DataTemplate
    {
        public DataTemplate SelectTemplate(object item, BindableObject container)
        {
            var template = OnSelectTemplate(item, container);
            if (template is DataTemplateSelector) throw new NotSupportedException("DataTemplateSelector.OnSelectTemplate must not return another DataTemplateSelector");
            return template;
        }

        protected abstract DataTemplate OnSelectTemplate(object item, BindableObject container);
    }

    public abstract class Cell : Element
    {
        public event EventHandler Tapped;
        internal void OnTapped() => Tapped?.Invoke(this, EventArgs.Empty);
    }

    [ContentProperty("View")]
    public class ViewCell : Cell
    {
        View view;
        public View View { get => view; set { RemoveLogicalChild(view); view = value; AddLogicalChild(value); } }
    }

    public interface ITemplatedItemsView<TVisual> where TVisual : BindableObject
    {
        IReadOnlyList<TVisual> TemplatedItems { get; }
    }

    public abstract class ItemsView<TVisual> : View, ITemplatedItemsView<TVisual> where TVisual : BindableObject
    {
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(ItemsView<TVisual>), null,
            propertyChanged: (b, o, n) => ((ItemsView<TVisual>)b).SourceChanged(o as IEnumerable, n as IEnumerable));
        public static readonly BindableProperty ItemTemplateProperty = BindableProperty.Create(nameof(ItemTemplate), typeof(DataTemplate), typeof(ItemsView<TVisual>), null,
            propertyChanged: (b, o, n) => ((ItemsView<TVisual>)b).Realize());

        readonly List<TVisual> templated = new List<TVisual>();
        readonly List<(INotifyCollectionChanged, NotifyCollectionChangedEventHandler)> watched = new List<(INotifyCollectionChanged, NotifyCollectionChangedEventHandler)>();

        public IEnumerable ItemsSource { get => (IEnumerable)GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }
        public DataTemplate ItemTemplate { get => (DataTemplate)GetValue(ItemTemplateProperty); set => SetValue(ItemTemplateProperty, value); }

        // The rows made for the current items (group headers first in each group), in order.
        public IReadOnlyList<TVisual> TemplatedItems => templated;

        void SourceChanged(IEnumerable old, IEnumerable source) => Realize();

        internal void Realize()
        {
            foreach (var (c, h) in watched) c.CollectionChanged -= h;
            watched.Clear();
            foreach (var visual in templated.OfType<Element>()) RemoveLogicalChild(visual);
            templated.Clear();
            if (ItemsSource == null) return;
            Watch(ItemsSource);
            foreach (var item in ItemsSource.Cast<object>().ToList())
            {
                if (IsGrouped && item is IEnumerable group && !(item is string))
                {
                    Add(CreateVisual(item, GroupTemplate));
                    Watch(group);
                    foreach (var child in group.Cast<object>().ToList()) Add(CreateVisual(child, ItemTemplate));
                }
                else Add(CreateVisual(item, ItemTemplate));
            }
        }

        void Watch(IEnumerable source)
        {
            if (!(source is INotifyCollectionChanged notifying)) return;
            NotifyCollectionChangedEventHandler handler = (s, e) => Device.BeginInvokeOnMainThread(Realize);
            notifying.CollectionChanged += handler;
            watched.Add((notifying, handler));
        }

        void Add(TVisual visual)
        {
            if (visual == null) return;
            templated.Add(visual);
            if (visual is Element element) AddLogicalChild(element);
        }

        TVisual CreateVisual(object item, DataTemplate template)
        {
            if (template is DataTemplateSelector selector) template = selector.SelectTemplate(item, this);
            var content = template?.CreateContent() ?? CreateDefault(item);
            if (content is View view && typeof(TVisual) == typeof(Cell)) content = new ViewCell { View = view };
            if (!(content is TVisual visual)) return null;
            visual.BindingContext = item;
            return visual;
        }

        internal virtual bool IsGrouped => false;
        internal virtual DataTemplate GroupTemplate => null;
        protected abstract TVisual CreateDefault(object item);
    }

    public class SelectedItemChangedEventArgs : EventArgs
    {
        public SelectedItemChangedEventArgs(object selectedItem, int selectedItemIndex) { SelectedItem = selectedItem; SelectedItemIndex = selectedItemIndex; }
        public object SelectedItem { get; }
        public int SelectedItemIndex { get; }
    }

    public class ItemTappedEventArgs : EventArgs
    {
        public ItemTappedEventArgs(object group, object item, int itemIndex) { Group = group; Item = item; ItemIndex = itemIndex; }
        public object Group { get; }
        public object Item { get; }
        public int ItemIndex { get; }
    }

    public class ListView : ItemsView<Cell>
    {
        public static readonly BindableProperty SelectedItemProperty = BindableProperty.Create(nameof(SelectedItem), typeof(object), typeof(ListView), null, BindingMode.OneWayToSource,
            propertyChanged: (b, o, n) => ((ListView)b).ItemSelected?.Invoke(b, new SelectedItemChangedEventArgs(n, ((ListView)b).IndexOf(n))));
        // As the platform renderers do (UpdateSelectionMode): turning selection off clears the selected row, so the next tap on it selects it again.
        public static readonly BindableProperty SelectionModeProperty = BindableProperty.Create(nameof(SelectionMode), typeof(ListViewSelectionMode), typeof(ListView), ListViewSelectionMode.Single,
            propertyChanged: (b, o, n) => { if ((ListViewSelectionMode)n == ListViewSelectionMode.None) ((ListView)b).SelectedItem = null; });
        public static readonly BindableProperty IsGroupingEnabledProperty = BindableProperty.Create(nameof(IsGroupingEnabled), typeof(bool), typeof(ListView), false,
            propertyChanged: (b, o, n) => ((ListView)b).Realize());
        public static readonly BindableProperty GroupHeaderTemplateProperty = BindableProperty.Create(nameof(GroupHeaderTemplate), typeof(DataTemplate), typeof(ListView), null,
            propertyChanged: (b, o, n) => ((ListView)b).Realize());
        public static readonly BindableProperty HasUnevenRowsProperty = BindableProperty.Create(nameof(HasUnevenRows), typeof(bool), typeof(ListView), false);
        public static readonly BindableProperty RowHeightProperty = BindableProperty.Create(nameof(RowHeight), typeof(int), typeof(ListView), -1);
        public static readonly BindableProperty SeparatorColorProperty = BindableProperty.Create(nameof(SeparatorColor), typeof(Color), typeof(ListView), Color.Default);
        public static readonly BindableProperty SeparatorVisibilityProperty = BindableProperty.Create(nameof(SeparatorVisibility), typeof(SeparatorVisibility), typeof(ListView), SeparatorVisibility.Default);
        public static readonly BindableProperty IsPullToRefreshEnabledProperty = BindableProperty.Create(nameof(IsPullToRefreshEnabled), typeof(bool), typeof(ListView), false);
        public static readonly BindableProperty IsRefreshingProperty = BindableProperty.Create(nameof(IsRefreshing), typeof(bool), typeof(ListView), false, BindingMode.TwoWay);
        public static readonly BindableProperty RefreshCommandProperty = BindableProperty.Create(nameof(RefreshCommand), typeof(ICommand), typeof(ListView), null);

        public ListView() { }
        public ListView(ListViewCachingStrategy strategy) { CachingStrategy = strategy; }

        public ListViewCachingStrategy CachingStrategy { get; set; }
        public object SelectedItem { get => GetValue(SelectedItemProperty); set => SetValue(SelectedItemProperty, value); }
        public ListViewSelectionMode SelectionMode { get => (ListViewSelectionMode)GetValue(SelectionModeProperty); set => SetValue(SelectionModeProperty, value); }
        public bool IsGroupingEnabled { get => (bool)GetValue(IsGroupingEnabledProperty); set => SetValue(IsGroupingEnabledProperty, value); }
        public DataTemplate GroupHeaderTemplate { get => (DataTemplate)GetValue(GroupHeaderTemplateProperty); set => SetValue(GroupHeaderTemplateProperty, value); }
        public bool HasUnevenRows { get => (bool)GetValue(HasUnevenRowsProperty); set => SetValue(HasUnevenRowsProperty, value); }
        public int RowHeight { get => (int)GetValue(RowHeightProperty); set => SetValue(RowHeightProperty, value); }
        public Color SeparatorColor { get => (Color)GetValue(SeparatorColorProperty); set => SetValue(SeparatorColorProperty, value); }
        public SeparatorVisibility SeparatorVisibility { get => (SeparatorVisibility)GetValue(SeparatorVisibilityProperty); set => SetValue(SeparatorVisibilityProperty, value); }
        public bool IsPullToRefreshEnabled { get => (bool)GetValue(IsPullToRefreshEnabledProperty); set => SetValue(IsPullToRefreshEnabledProperty, value); }
        public bool IsRefreshing { get => (bool)GetValue(IsRefreshingProperty); set => SetValue(IsRefreshingProperty, value); }
        public ICommand RefreshCommand { get => (ICommand)GetValue(RefreshCommandProperty); set => SetValue(RefreshCommandProperty, value); }

        public event EventHandler<SelectedItemChangedEventArgs> ItemSelected;
        public event EventHandler<ItemTappedEventArgs> ItemTapped;

        internal override bool IsGrouped => IsGroupingEnabled;
        internal override DataTemplate GroupTemplate => GroupHeaderTemplate;
        /// <summary>
        /// A row with no template is made here as a ViewCell holding a Label with the item's text,
        /// whereas Xamarin.Forms makes a TextCell with that text.
        /// </summary>
        protected override Cell CreateDefault(object item) => new ViewCell { View = new Label { Text = item?.ToString() } };

        int IndexOf(object item) => ItemsSource?.Cast<object>().ToList().IndexOf(item) ?? -1;

        // The tap of a finger on the row of an item: the item is selected (unless selection is off) and ItemTapped is raised.
        public void NotifyRowTapped(object item)
        {
            object group = IsGroupingEnabled ? ItemsSource?.Cast<object>().OfType<IEnumerable>().FirstOrDefault(g => g.Cast<object>().Contains(item)) : null;
            TemplatedItems.FirstOrDefault(c => Equals(c.BindingContext, item))?.OnTapped();
            if (SelectionMode != ListViewSelectionMode.None) SelectedItem = item;
            ItemTapped?.Invoke(this, new ItemTappedEventArgs(group, item, IndexOf(item)));
        }

        /// <summary>
        /// Does nothing in this stub, whereas in Xamarin.Forms it asks the platform list to scroll
        /// the item into view at the given position.
        /// </summary>
        public void ScrollTo(object item, ScrollToPosition position, bool animated) { }
    }

    public class ItemsView : ItemsView<View>
    {
        public static readonly BindableProperty RemainingItemsThresholdProperty = BindableProperty.Create(nameof(RemainingItemsThreshold), typeof(int), typeof(ItemsView), -1);
        public static readonly BindableProperty RemainingItemsThresholdReachedCommandProperty = BindableProperty.Create(nameof(RemainingItemsThresholdReachedCommand), typeof(ICommand), typeof(ItemsView), null);
        public static readonly BindableProperty RemainingItemsThresholdReachedCommandParameterProperty = BindableProperty.Create(nameof(RemainingItemsThresholdReachedCommandParameter), typeof(object), typeof(ItemsView), null);

        public int RemainingItemsThreshold { get => (int)GetValue(RemainingItemsThresholdProperty); set => SetValue(RemainingItemsThresholdProperty, value); }
        public ICommand RemainingItemsThresholdReachedCommand { get => (ICommand)GetValue(RemainingItemsThresholdReachedCommandProperty); set => SetValue(RemainingItemsThresholdReachedCommandProperty, value); }
        public object RemainingItemsThresholdReachedCommandParameter { get => GetValue(RemainingItemsThresholdReachedCommandParameterProperty); set => SetValue(RemainingItemsThresholdReachedCommandParameterProperty, value); }
        public event EventHandler RemainingItemsThresholdReached;

        protected override View CreateDefault(object item) => new Label { Text = item?.ToString() };

        // Showing the item at this index: when no more than the threshold remain after it, the view asks for more.
        internal void ItemShown(int index)
        {
            var count = ItemsSource?.Cast<object>().Count() ?? 0;
            if (RemainingItemsThreshold < 0 || count - 1 - index > RemainingItemsThreshold) return;
            RemainingItemsThresholdReached?.Invoke(this, EventArgs.Empty);
            var command = RemainingItemsThresholdReachedCommand;
            if (command != null && command.CanExecute(RemainingItemsThresholdReachedCommandParameter)) command.Execute(RemainingItemsThresholdReachedCommandParameter);
        }
    }

    public class CarouselView : ItemsView
    {
        public static readonly BindableProperty PositionProperty = BindableProperty.Create(nameof(Position), typeof(int), typeof(CarouselView), 0, BindingMode.TwoWay,
            propertyChanged: (b, o, n) => ((CarouselView)b).PositionChanged());
        public static readonly BindableProperty IndicatorViewProperty = BindableProperty.Create(nameof(IndicatorView), typeof(IndicatorView), typeof(CarouselView), null,
            propertyChanged: (b, o, n) => ((CarouselView)b).PositionChanged());

        public int Position { get => (int)GetValue(PositionProperty); set => SetValue(PositionProperty, value); }
        public IndicatorView IndicatorView { get => (IndicatorView)GetValue(IndicatorViewProperty); set => SetValue(IndicatorViewProperty, value); }
        public object CurrentItem => ItemsSource?.Cast<object>().ElementAtOrDefault(Position);

        void PositionChanged()
        {
            if (IndicatorView != null)
            {
                IndicatorView.Count = ItemsSource?.Cast<object>().Count() ?? 0;
                IndicatorView.Position = Position;
            }
            ItemShown(Position);
        }
    }

    public class IndicatorView : View
    {
        public static readonly BindableProperty IndicatorsShapeProperty = BindableProperty.Create(nameof(IndicatorsShape), typeof(IndicatorShape), typeof(IndicatorView), IndicatorShape.Circle);
        public static readonly BindableProperty IndicatorSizeProperty = BindableProperty.Create(nameof(IndicatorSize), typeof(double), typeof(IndicatorView), 6d);
        public static readonly BindableProperty IndicatorColorProperty = BindableProperty.Create(nameof(IndicatorColor), typeof(Color), typeof(IndicatorView), Color.Default);
        public static readonly BindableProperty SelectedIndicatorColorProperty = BindableProperty.Create(nameof(SelectedIndicatorColor), typeof(Color), typeof(IndicatorView), Color.Default);
        public static readonly BindableProperty CountProperty = BindableProperty.Create(nameof(Count), typeof(int), typeof(IndicatorView), 0);
        public static readonly BindableProperty PositionProperty = BindableProperty.Create(nameof(Position), typeof(int), typeof(IndicatorView), 0);

        public IndicatorShape IndicatorsShape { get => (IndicatorShape)GetValue(IndicatorsShapeProperty); set => SetValue(IndicatorsShapeProperty, value); }
        public double IndicatorSize { get => (double)GetValue(IndicatorSizeProperty); set => SetValue(IndicatorSizeProperty, value); }
        public Color IndicatorColor { get => (Color)GetValue(IndicatorColorProperty); set => SetValue(IndicatorColorProperty, value); }
        public Color SelectedIndicatorColor { get => (Color)GetValue(SelectedIndicatorColorProperty); set => SetValue(SelectedIndicatorColorProperty, value); }
        public int Count { get => (int)GetValue(CountProperty); set => SetValue(CountProperty, value); }
        public int Position { get => (int)GetValue(PositionProperty); set => SetValue(PositionProperty, value); }
    }
}
