// Stands in for Xamarin.Forms: the element tree (parents, inherited BindingContext, resources, name scopes, behaviors, styles).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms
{
    /// <summary>
    /// Imitates the Xamarin.Forms element tree in memory. Setting Parent pushes the inherited
    /// BindingContext down, reapplies relative bindings and re-resolves dynamic resources across
    /// the subtree. Resource and name lookups walk up through Parent, and resource lookups end at
    /// Application.Current.
    /// </summary>
    public interface IElementController
    {
        IReadOnlyList<Element> LogicalChildren { get; }
    }

    public abstract class Element : BindableObject, IElementController
    {
        Element parent;
        readonly List<Element> logicalChildren = new List<Element>();
        Dictionary<BindableProperty, string> dynamicResources;
        static readonly List<WeakReference<Element>> withDynamicResources = new List<WeakReference<Element>>();

        public string AutomationId { get; set; }
        public string StyleId { get; set; }
        public string ClassId { get; set; }

        public Element Parent
        {
            get => parent;
            set
            {
                if (parent == value) return;
                parent = value;
                if (value != null) SetInheritedBindingContext(this, value.BindingContext);
                foreach (var b in Bindings.Where(b => b.IsRelative || b.Property == BindingContextProperty).ToList()) b.Apply();
                RefreshDynamicResources();
                foreach (var d in Descendants())
                {
                    foreach (var b in d.Bindings.Where(b => b.IsRelative).ToList()) b.Apply();
                    d.RefreshDynamicResources();
                }
                OnParentSet();
            }
        }

        protected virtual void OnParentSet() { }

        internal IReadOnlyList<Element> LogicalChildren => logicalChildren;

        IReadOnlyList<Element> IElementController.LogicalChildren => logicalChildren.ToList();

        internal void AddLogicalChild(Element child)
        {
            if (child == null) return;
            if (!logicalChildren.Contains(child)) logicalChildren.Add(child);
            child.Parent = this;
        }

        internal void RemoveLogicalChild(Element child)
        {
            if (child == null) return;
            logicalChildren.Remove(child);
            if (child.Parent == this) child.Parent = null;
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            foreach (var child in logicalChildren.ToList())
            {
                var bound = child.Bindings.FirstOrDefault(b => b.Property == BindingContextProperty);
                if (bound != null) bound.Apply();
                else SetInheritedBindingContext(child, BindingContext);
            }
        }

        /// <summary>
        /// This stub keeps climbing to outer name scopes when the nearest scope has no match, and
        /// it returns null when the element sits in no scope at all. Xamarin.Forms looks only in
        /// the nearest scope and throws InvalidOperationException when the element is in none.
        /// </summary>
        public object FindByName(string name)
        {
            for (Element e = this; e != null; e = e.Parent)
            {
                var scope = NameScope.GetNameScope(e);
                var found = scope?.FindByName(name);
                if (found != null) return found;
            }
            return null;
        }

        public T FindByName<T>(string name) => (T)FindByName(name);

        public void SetDynamicResource(BindableProperty property, string key)
        {
            if (dynamicResources == null)
            {
                dynamicResources = new Dictionary<BindableProperty, string>();
                lock (withDynamicResources) withDynamicResources.Add(new WeakReference<Element>(this));
            }
            dynamicResources[property] = key;
            RefreshDynamicResources();
        }

        void RefreshDynamicResources()
        {
            if (dynamicResources == null) return;
            foreach (var pair in dynamicResources.ToList())
                if (TryFindResource(pair.Value, out var value)) SetValue(pair.Key, value);
        }

        internal static void ResourcesChanged()
        {
            List<Element> live;
            lock (withDynamicResources)
            {
                withDynamicResources.RemoveAll(w => !w.TryGetTarget(out _));
                live = withDynamicResources.Select(w => w.TryGetTarget(out var e) ? e : null).Where(e => e != null).ToList();
            }
            foreach (var e in live) e.RefreshDynamicResources();
        }

        internal bool TryFindResource(string key, out object value)
        {
            for (Element e = this; e != null; e = e.Parent)
                if (e is VisualElement ve && ve.HasResources && ve.Resources.TryGetValue(key, out value)) return true;
            value = null;
            return Application.Current != null && Application.Current.Resources.TryGetValue(key, out value);
        }

        internal IEnumerable<Element> Descendants()
        {
            foreach (var child in logicalChildren.ToList())
            {
                yield return child;
                foreach (var d in child.Descendants()) yield return d;
            }
        }
    }

    public abstract class NavigableElement : Element
    {
        public static readonly BindableProperty StyleProperty = BindableProperty.Create(nameof(Style), typeof(Style), typeof(NavigableElement), null,
            propertyChanged: (b, o, n) => ((Style)n)?.Apply(b));

        internal NavigationProxy NavigationProxy { get; } = new NavigationProxy();

        public INavigation Navigation => this is Page ? NavigationProxy : (Parent as NavigableElement)?.Navigation ?? NavigationProxy;

        public Style Style
        {
            get => (Style)GetValue(StyleProperty);
            set => SetValue(StyleProperty, value);
        }
    }

    public class VisualElement : NavigableElement
    {
        public static readonly BindableProperty IsVisibleProperty = BindableProperty.Create(nameof(IsVisible), typeof(bool), typeof(VisualElement), true);
        public static readonly BindableProperty IsEnabledProperty = BindableProperty.Create(nameof(IsEnabled), typeof(bool), typeof(VisualElement), true);
        public static readonly BindableProperty BackgroundColorProperty = BindableProperty.Create(nameof(BackgroundColor), typeof(Color), typeof(VisualElement), Color.Default);
        public static readonly BindableProperty WidthRequestProperty = BindableProperty.Create(nameof(WidthRequest), typeof(double), typeof(VisualElement), -1d);
        public static readonly BindableProperty HeightRequestProperty = BindableProperty.Create(nameof(HeightRequest), typeof(double), typeof(VisualElement), -1d);
        public static readonly BindableProperty MinimumHeightRequestProperty = BindableProperty.Create(nameof(MinimumHeightRequest), typeof(double), typeof(VisualElement), -1d);
        /// <summary>
        /// There is no coercion here, so any double is stored, while Xamarin.Forms clamps Opacity
        /// to the range 0 to 1.
        /// </summary>
        public static readonly BindableProperty OpacityProperty = BindableProperty.Create(nameof(Opacity), typeof(double), typeof(VisualElement), 1d);
        public static readonly BindableProperty RotationProperty = BindableProperty.Create(nameof(Rotation), typeof(double), typeof(VisualElement), 0d);
        public static readonly BindableProperty InputTransparentProperty = BindableProperty.Create(nameof(InputTransparent), typeof(bool), typeof(VisualElement), false);
        public static readonly BindableProperty IsFocusedProperty = BindableProperty.Create(nameof(IsFocused), typeof(bool), typeof(VisualElement), false);

        ResourceDictionary resources;
        readonly ObservableCollection<Behavior> behaviors = new ObservableCollection<Behavior>();

        public VisualElement()
        {
            behaviors.CollectionChanged += (s, e) =>
            {
                // ObservableCollection.Clear raises a Reset with null OldItems, so clearing
                // Behaviors detaches nothing in this stub, while Xamarin.Forms detaches every
                // behavior when the collection is cleared.
                foreach (Behavior b in e.OldItems ?? new Behavior[0]) b.DetachFrom(this);
                foreach (Behavior b in e.NewItems ?? new Behavior[0]) b.AttachTo(this);
            };
        }

        public bool IsVisible { get => (bool)GetValue(IsVisibleProperty); set => SetValue(IsVisibleProperty, value); }
        public bool IsEnabled { get => (bool)GetValue(IsEnabledProperty); set => SetValue(IsEnabledProperty, value); }
        public Color BackgroundColor { get => (Color)GetValue(BackgroundColorProperty); set => SetValue(BackgroundColorProperty, value); }
        public double WidthRequest { get => (double)GetValue(WidthRequestProperty); set => SetValue(WidthRequestProperty, value); }
        public double HeightRequest { get => (double)GetValue(HeightRequestProperty); set => SetValue(HeightRequestProperty, value); }
        public double MinimumHeightRequest { get => (double)GetValue(MinimumHeightRequestProperty); set => SetValue(MinimumHeightRequestProperty, value); }
        public double Opacity { get => (double)GetValue(OpacityProperty); set => SetValue(OpacityProperty, value); }
        public double Rotation { get => (double)GetValue(RotationProperty); set => SetValue(RotationProperty, value); }
        public bool InputTransparent { get => (bool)GetValue(InputTransparentProperty); set => SetValue(InputTransparentProperty, value); }
        public bool IsFocused => (bool)GetValue(IsFocusedProperty);
        /// <summary>
        /// In this stub Width and Height only echo WidthRequest and HeightRequest, so both are -1
        /// until a request is set. In Xamarin.Forms they report the size that layout gave the
        /// element.
        /// </summary>
        public double Width => WidthRequest;
        public double Height => HeightRequest;

        public IList<Behavior> Behaviors => behaviors;

        internal bool HasResources => resources != null;

        public ResourceDictionary Resources
        {
            get => resources ?? (resources = new ResourceDictionary());
            set { resources = value; Element.ResourcesChanged(); }
        }

        public event EventHandler<FocusEventArgs> Focused;
        public event EventHandler<FocusEventArgs> Unfocused;

        /// <summary>
        /// In this stub Focus sets IsFocused, raises Focused and returns true with no platform view
        /// involved. Xamarin.Forms hands the request to the platform, which decides whether focus
        /// actually moves.
        /// </summary>
        public bool Focus()
        {
            if (IsFocused) return true;
            SetValue(IsFocusedProperty, true);
            Focused?.Invoke(this, new FocusEventArgs(this, true));
            return true;
        }

        public void Unfocus()
        {
            if (!IsFocused) return;
            SetValue(IsFocusedProperty, false);
            Unfocused?.Invoke(this, new FocusEventArgs(this, false));
        }
    }

    public class View : VisualElement
    {
        public static readonly BindableProperty HorizontalOptionsProperty = BindableProperty.Create(nameof(HorizontalOptions), typeof(LayoutOptions), typeof(View), LayoutOptions.Fill);
        public static readonly BindableProperty VerticalOptionsProperty = BindableProperty.Create(nameof(VerticalOptions), typeof(LayoutOptions), typeof(View), LayoutOptions.Fill);
        public static readonly BindableProperty MarginProperty = BindableProperty.Create(nameof(Margin), typeof(Thickness), typeof(View), default(Thickness));

        readonly ObservableCollection<IGestureRecognizer> gestureRecognizers = new ObservableCollection<IGestureRecognizer>();

        public View()
        {
            gestureRecognizers.CollectionChanged += (s, e) =>
            {
                foreach (var g in (e.OldItems ?? new object[0]).OfType<Element>()) RemoveLogicalChild(g);
                foreach (var g in (e.NewItems ?? new object[0]).OfType<Element>()) AddLogicalChild(g);
            };
        }

        public LayoutOptions HorizontalOptions { get => (LayoutOptions)GetValue(HorizontalOptionsProperty); set => SetValue(HorizontalOptionsProperty, value); }
        public LayoutOptions VerticalOptions { get => (LayoutOptions)GetValue(VerticalOptionsProperty); set => SetValue(VerticalOptionsProperty, value); }
        public Thickness Margin { get => (Thickness)GetValue(MarginProperty); set => SetValue(MarginProperty, value); }
        public IList<IGestureRecognizer> GestureRecognizers => gestureRecognizers;
    }

    public abstract class Behavior : BindableObject
    {
        internal void AttachTo(BindableObject bindable) => OnAttachedTo(bindable);
        internal void DetachFrom(BindableObject bindable) => OnDetachingFrom(bindable);
        protected virtual void OnAttachedTo(BindableObject bindable) { }
        protected virtual void OnDetachingFrom(BindableObject bindable) { }
    }

    public abstract class Behavior<T> : Behavior where T : BindableObject
    {
        protected override void OnAttachedTo(BindableObject bindable) { base.OnAttachedTo(bindable); OnAttachedTo((T)bindable); }
        protected override void OnDetachingFrom(BindableObject bindable) { OnDetachingFrom((T)bindable); base.OnDetachingFrom(bindable); }
        protected virtual void OnAttachedTo(T bindable) { }
        protected virtual void OnDetachingFrom(T bindable) { }
    }

    public sealed class Setter
    {
        public BindableProperty Property { get; set; }
        public object Value { get; set; }
    }

    [ContentProperty("Setters")]
    public sealed class Style
    {
        public Style(Type targetType) { TargetType = targetType; }
        public Type TargetType { get; }
        public Style BasedOn { get; set; }
        public IList<Setter> Setters { get; } = new List<Setter>();

        internal void Apply(BindableObject target)
        {
            BasedOn?.Apply(target);
            foreach (var setter in Setters)
            {
                if (setter.Value is Xaml.DynamicResourceExtension dynamic && target is Element e) e.SetDynamicResource(setter.Property, dynamic.Key);
                else if (!target.IsSet(setter.Property)) target.SetValue(setter.Property, setter.Value);
            }
        }
    }

    public class ResourceDictionary : IDictionary<string, object>
    {
        readonly Dictionary<string, object> own = new Dictionary<string, object>();
        readonly ObservableCollection<ResourceDictionary> merged = new ObservableCollection<ResourceDictionary>();

        public ResourceDictionary()
        {
            merged.CollectionChanged += (s, e) => Element.ResourcesChanged();
        }

        public ICollection<ResourceDictionary> MergedDictionaries => merged;

        public bool TryGetValue(string key, out object value)
        {
            if (own.TryGetValue(key, out value)) return true;
            for (var i = merged.Count - 1; i >= 0; i--)
                if (merged[i].TryGetValue(key, out value)) return true;
            value = null;
            return false;
        }

        public object this[string key]
        {
            get => TryGetValue(key, out var value) ? value : throw new KeyNotFoundException($"The resource '{key}' is not present in the dictionary.");
            set { own[key] = value; Element.ResourcesChanged(); }
        }

        public void Add(string key, object value) { own.Add(key, value); Element.ResourcesChanged(); }
        /// <summary>
        /// The style is stored under its target type's full name, but neither Element nor Style
        /// here ever looks styles up by that key. Xamarin.Forms applies such implicit styles to
        /// elements of that type.
        /// </summary>
        public void Add(Style style) => own[style.TargetType.FullName] = style;
        public bool ContainsKey(string key) => TryGetValue(key, out _);
        public bool Remove(string key) => own.Remove(key);
        public ICollection<string> Keys => own.Keys;
        public ICollection<object> Values => own.Values;
        public int Count => own.Count;
        public bool IsReadOnly => false;
        public void Add(KeyValuePair<string, object> item) => Add(item.Key, item.Value);
        public void Clear() => own.Clear();
        public bool Contains(KeyValuePair<string, object> item) => ((ICollection<KeyValuePair<string, object>>)own).Contains(item);
        public void CopyTo(KeyValuePair<string, object>[] array, int arrayIndex) => ((ICollection<KeyValuePair<string, object>>)own).CopyTo(array, arrayIndex);
        public bool Remove(KeyValuePair<string, object> item) => own.Remove(item.Key);
        public IEnumerator<KeyValuePair<string, object>> GetEnumerator() => own.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    // A list whose items become logical children of an element (layout children, spans, pins).
    internal sealed class ElementCollection<T> : ObservableCollection<T>
    {
        internal ElementCollection(Element owner)
        {
            CollectionChanged += (s, e) =>
            {
                if (e.Action == NotifyCollectionChangedAction.Reset) return;
                foreach (var c in (e.OldItems ?? new object[0]).OfType<Element>()) owner.RemoveLogicalChild(c);
                foreach (var c in (e.NewItems ?? new object[0]).OfType<Element>()) owner.AddLogicalChild(c);
            };
        }

        protected override void ClearItems()
        {
            var items = this.ToList();
            base.ClearItems();
            foreach (var c in items.OfType<Element>()) c.Parent?.RemoveLogicalChild(c);
        }
    }
}

namespace Xamarin.Forms.Internals
{
    public interface INameScope
    {
        object FindByName(string name);
        void RegisterName(string name, object scopedElement);
    }

    public class NameScope : INameScope
    {
        public static readonly BindableProperty NameScopeProperty = BindableProperty.CreateAttached("NameScope", typeof(INameScope), typeof(NameScope), null);
        readonly Dictionary<string, object> names = new Dictionary<string, object>();

        public object FindByName(string name) => names.TryGetValue(name, out var value) ? value : null;

        public void RegisterName(string name, object scopedElement)
        {
            if (names.ContainsKey(name)) throw new ArgumentException($"An element with the name \"{name}\" already exists in this NameScope");
            names[name] = scopedElement;
        }

        public static INameScope GetNameScope(BindableObject bindable) => (INameScope)bindable.GetValue(NameScopeProperty);
        public static void SetNameScope(BindableObject bindable, INameScope value) => bindable.SetValue(NameScopeProperty, value);
    }

    public interface IDataTemplate
    {
        Func<object> LoadTemplate { get; set; }
    }
}
