// Stands in for Xamarin.Forms: bindings (path with dots and indexers, mode, source, relative source, converter, string format).
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace Xamarin.Forms
{
    public interface IValueConverter
    {
        object Convert(object value, Type targetType, object parameter, CultureInfo culture);
        object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture);
    }

    public abstract class BindingBase
    {
        public BindingMode Mode { get; set; }
        public string StringFormat { get; set; }
        public object FallbackValue { get; set; }
        public object TargetNullValue { get; set; }
    }

    public sealed class Binding : BindingBase
    {
        public const string SelfPath = ".";

        public Binding() { }

        public Binding(string path, BindingMode mode = BindingMode.Default, IValueConverter converter = null, object converterParameter = null,
            string stringFormat = null, object source = null)
        {
            Path = path; Mode = mode; Converter = converter; ConverterParameter = converterParameter; StringFormat = stringFormat; Source = source;
        }

        public string Path { get; set; }
        public IValueConverter Converter { get; set; }
        public object ConverterParameter { get; set; }
        public object Source { get; set; }
    }

    public enum RelativeBindingSourceMode { TemplatedParent, Self, FindAncestor, FindAncestorBindingContext }

    public sealed class RelativeBindingSource
    {
        public RelativeBindingSourceMode Mode { get; set; }
        public Type AncestorType { get; set; }
        public int AncestorLevel { get; set; } = 1;
    }

    public static class BindableObjectExtensions
    {
        public static void SetBinding(this BindableObject self, BindableProperty targetProperty, string path, BindingMode mode = BindingMode.Default,
            IValueConverter converter = null, string stringFormat = null)
            => self.SetBinding(targetProperty, new Binding(path, mode, converter, stringFormat: stringFormat));
    }

    // A binding applied to one target property: follows the path through INotifyPropertyChanged and writes back where the mode says so.
    internal sealed class BindingExpression
    {
        readonly BindableObject target;
        internal readonly BindableProperty Property;
        readonly BindingBase bindingBase;
        readonly List<(INotifyPropertyChanged, PropertyChangedEventHandler)> listeners = new List<(INotifyPropertyChanged, PropertyChangedEventHandler)>();
        object leafObject;
        string leafPart;
        bool resolved, applying;

        internal BindingExpression(BindableObject target, BindableProperty property, BindingBase binding)
        {
            this.target = target; Property = property; bindingBase = binding;
        }

        Binding Binding => bindingBase as Binding;

        BindingMode Mode => bindingBase.Mode == BindingMode.Default ? Property.DefaultBindingMode : bindingBase.Mode;

        internal bool IsRelative => Binding?.Source is RelativeBindingSource;

        internal void Detach()
        {
            foreach (var (source, handler) in listeners) source.PropertyChanged -= handler;
            listeners.Clear();
        }

        object Source()
        {
            var source = Binding?.Source;
            if (source is RelativeBindingSource relative)
            {
                if (relative.Mode == RelativeBindingSourceMode.Self) return target;
                var level = 0;
                // TemplatedParent gets no special case here and falls into this ancestor walk,
                // where a null AncestorType matches any element, so it yields the first parent;
                // Xamarin.Forms resolves TemplatedParent to the control that owns the template.
                for (var e = (target as Element)?.Parent; e != null; e = e.Parent)
                    if (relative.AncestorType == null || relative.AncestorType.IsInstanceOfType(e))
                        if (++level >= relative.AncestorLevel)
                            return relative.Mode == RelativeBindingSourceMode.FindAncestorBindingContext ? e.BindingContext : e;
                return null;
            }
            if (source != null) return source;
            if (Property == BindableObject.BindingContextProperty) return (target as Element)?.Parent?.BindingContext;
            return target.BindingContext;
        }

        internal void Apply()
        {
            if (applying) return;
            Detach();
            resolved = Resolve(Source(), out var value);
            var mode = Mode;
            if (mode == BindingMode.OneWayToSource) { TargetChanged(); return; }
            // When a DefaultValueCreator is set and there is no FallbackValue, this keeps the
            // target's current value, whereas Xamarin.Forms creates a fresh default through the
            // creator.
            if (!resolved) value = bindingBase.FallbackValue ?? (Property.DefaultValueCreator == null ? Property.DefaultValue : target.GetValue(Property));
            else value = ToTarget(value);
            applying = true;
            try { target.SetValueCore(Property, value, true); }
            finally { applying = false; }
            if (mode == BindingMode.OneTime) Detach();
        }

        object ToTarget(object value)
        {
            var binding = Binding;
            if (binding?.Converter != null)
                value = binding.Converter.Convert(value, Property.ReturnType, binding.ConverterParameter, CultureInfo.CurrentUICulture);
            if (value == null && bindingBase.TargetNullValue != null) return bindingBase.TargetNullValue;
            if (bindingBase.StringFormat != null && value != null)
                value = string.Format(CultureInfo.CurrentCulture, bindingBase.StringFormat, value);
            return value;
        }

        internal void TargetChanged()
        {
            var mode = Mode;
            if (applying || (mode != BindingMode.TwoWay && mode != BindingMode.OneWayToSource)) return;
            if (!resolved || leafObject == null) return;
            var value = target.GetValue(Property);
            var binding = Binding;
            var type = PathType(leafObject, leafPart) ?? typeof(object);
            if (binding?.Converter != null)
                value = binding.Converter.ConvertBack(value, type, binding.ConverterParameter, CultureInfo.CurrentUICulture);
            if (!TypeConversion.TryTo(value, type, out value)) return;
            applying = true;
            try { Write(leafObject, leafPart, value); }
            finally { applying = false; }
        }

        // Walks the path from the source, listening to each step; the last step's object and part are kept for writing back.
        bool Resolve(object current, out object value)
        {
            value = null; leafObject = null; leafPart = null;
            var path = Binding?.Path;
            if (string.IsNullOrWhiteSpace(path) || path.Trim() == ".") { value = current; return true; }
            var parts = Split(path.Trim());
            for (var i = 0; i < parts.Count; i++)
            {
                if (current == null) return false;
                Listen(current, parts[i]);
                if (i == parts.Count - 1) { leafObject = current; leafPart = parts[i]; }
                if (!TryRead(current, parts[i], out current)) return false;
            }
            value = current;
            return true;
        }

        static List<string> Split(string path)
        {
            var parts = new List<string>();
            foreach (var dotted in path.Split('.'))
            {
                var s = dotted.Trim();
                while (s.Length > 0)
                {
                    var b = s.IndexOf('[');
                    if (b > 0) { parts.Add(s.Substring(0, b)); s = s.Substring(b); continue; }
                    if (b == 0) { var e = s.IndexOf(']'); parts.Add(s.Substring(0, e + 1)); s = s.Substring(e + 1); continue; }
                    parts.Add(s); break;
                }
            }
            return parts;
        }

        void Listen(object current, string part)
        {
            if (!(current is INotifyPropertyChanged npc)) return;
            var name = part.StartsWith("[") ? null : part;
            PropertyChangedEventHandler handler = (s, e) =>
            {
                if (string.IsNullOrEmpty(e.PropertyName) || e.PropertyName == name || (name == null && e.PropertyName.StartsWith("Item")) ||
                    (name == null && part.Trim('[', ']') == e.PropertyName))
                    Device.BeginInvokeOnMainThread(Apply);
            };
            npc.PropertyChanged += handler;
            listeners.Add((npc, handler));
        }

        static PropertyInfo FindProperty(Type type, string name)
        {
            for (var t = type; t != null; t = t.BaseType)
            {
                var p = t.GetProperty(name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly);
                if (p != null && p.GetIndexParameters().Length == 0) return p;
            }
            return type.GetInterfaces().Select(i => i.GetProperty(name)).FirstOrDefault(p => p != null);
        }

        static bool TryRead(object obj, string part, out object value)
        {
            value = null;
            if (part.StartsWith("["))
            {
                var key = part.Substring(1, part.Length - 2).Trim();
                if (obj is IDictionary<string, object> dict) return dict.TryGetValue(key, out value);
                if (obj is IList list && int.TryParse(key, out var index)) { if (index >= list.Count) return false; value = list[index]; return true; }
                var indexer = obj.GetType().GetProperties().FirstOrDefault(p => p.GetIndexParameters().Length == 1);
                if (indexer == null) return false;
                try { value = indexer.GetValue(obj, new[] { TypeConversion.To(key, indexer.GetIndexParameters()[0].ParameterType) }); return true; }
                catch (Exception) { return false; }
            }
            // This stub reads a dictionary source by key even for a plain dotted name;
            // Xamarin.Forms reads such a part only through reflection on properties.
            if (obj is IDictionary<string, object> expando) return expando.TryGetValue(part, out value);
            var property = FindProperty(obj.GetType(), part);
            if (property == null || !property.CanRead) return false;
            value = property.GetValue(obj);
            return true;
        }

        static Type PathType(object obj, string part)
        {
            if (part.StartsWith("[") || obj is IDictionary<string, object>) return typeof(object);
            return FindProperty(obj.GetType(), part)?.PropertyType;
        }

        static void Write(object obj, string part, object value)
        {
            if (part.StartsWith("["))
            {
                var key = part.Substring(1, part.Length - 2).Trim();
                if (obj is IDictionary<string, object> dict) dict[key] = value;
                else if (obj is IList list && int.TryParse(key, out var index)) list[index] = value;
                // Here writing back to an indexer works only for a string-keyed dictionary or an
                // IList; for any other type the reflected indexer that TryRead reads from is never
                // written, whereas Xamarin.Forms sets the value through the indexer's setter.
                return;
            }
            if (obj is IDictionary<string, object> expando) { expando[part] = value; return; }
            var property = FindProperty(obj.GetType(), part);
            if (property != null && property.CanWrite && property.SetMethod.IsPublic) property.SetValue(obj, value);
        }
    }
}
