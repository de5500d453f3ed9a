// Stands in for Xamarin.Forms: bindable properties and objects, with values, defaults, change callbacks and bindings.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Xamarin.Forms
{
    public enum BindingMode { Default, TwoWay, OneWay, OneWayToSource, OneTime }

    public sealed class BindableProperty
    {
        public delegate bool ValidateValueDelegate(BindableObject bindable, object value);
        public delegate void BindingPropertyChangedDelegate(BindableObject bindable, object oldValue, object newValue);
        public delegate void BindingPropertyChangingDelegate(BindableObject bindable, object oldValue, object newValue);
        public delegate object CoerceValueDelegate(BindableObject bindable, object value);
        public delegate object CreateDefaultValueDelegate(BindableObject bindable);

        public static readonly object UnsetValue = new object();

        public string PropertyName { get; private set; }
        public Type ReturnType { get; private set; }
        public Type DeclaringType { get; private set; }
        public object DefaultValue { get; private set; }
        public BindingMode DefaultBindingMode { get; private set; }
        internal ValidateValueDelegate ValidateValue;
        internal BindingPropertyChangedDelegate PropertyChanged;
        internal BindingPropertyChangingDelegate PropertyChanging;
        internal CoerceValueDelegate CoerceValue;
        internal CreateDefaultValueDelegate DefaultValueCreator;
        internal bool IsAttached;

        public static BindableProperty Create(string propertyName, Type returnType, Type declaringType, object defaultValue = null,
            BindingMode defaultBindingMode = BindingMode.OneWay, ValidateValueDelegate validateValue = null,
            BindingPropertyChangedDelegate propertyChanged = null, BindingPropertyChangingDelegate propertyChanging = null,
            CoerceValueDelegate coerceValue = null, CreateDefaultValueDelegate defaultValueCreator = null)
        {
            if (defaultValue == null && returnType.IsValueType) defaultValue = Activator.CreateInstance(returnType);
            return new BindableProperty
            {
                PropertyName = propertyName, ReturnType = returnType, DeclaringType = declaringType,
                DefaultValue = TypeConversion.To(defaultValue, returnType),
                DefaultBindingMode = defaultBindingMode == BindingMode.Default ? BindingMode.OneWay : defaultBindingMode,
                ValidateValue = validateValue, PropertyChanged = propertyChanged, PropertyChanging = propertyChanging,
                CoerceValue = coerceValue, DefaultValueCreator = defaultValueCreator
            };
        }

        public static BindableProperty CreateAttached(string propertyName, Type returnType, Type declaringType, object defaultValue,
            BindingMode defaultBindingMode = BindingMode.OneWay, ValidateValueDelegate validateValue = null,
            BindingPropertyChangedDelegate propertyChanged = null, BindingPropertyChangingDelegate propertyChanging = null,
            CoerceValueDelegate coerceValue = null, CreateDefaultValueDelegate defaultValueCreator = null)
        {
            var p = Create(propertyName, returnType, declaringType, defaultValue, defaultBindingMode, validateValue, propertyChanged, propertyChanging, coerceValue, defaultValueCreator);
            p.IsAttached = true;
            return p;
        }

        public override string ToString() => DeclaringType.Name + "." + PropertyName;
    }

    public abstract class BindableObject : INotifyPropertyChanged
    {
        public static readonly BindableProperty BindingContextProperty =
            BindableProperty.Create(nameof(BindingContext), typeof(object), typeof(BindableObject), null, BindingMode.OneWay,
                propertyChanged: (b, o, n) => b.OnBindingContextChanged());

        readonly Dictionary<BindableProperty, object> values = new Dictionary<BindableProperty, object>();
        readonly Dictionary<BindableProperty, BindingExpression> bindings = new Dictionary<BindableProperty, BindingExpression>();
        internal bool BindingContextIsInherited = true;

        public event PropertyChangedEventHandler PropertyChanged;
        public event PropertyChangingEventHandler PropertyChanging;
        public event EventHandler BindingContextChanged;

        public object BindingContext
        {
            get => GetValue(BindingContextProperty);
            set { BindingContextIsInherited = false; SetValue(BindingContextProperty, value); }
        }

        public object GetValue(BindableProperty property)
        {
            if (values.TryGetValue(property, out var value)) return value;
            if (property.DefaultValueCreator != null)
            {
                value = property.DefaultValueCreator(this);
                values[property] = value;
                return value;
            }
            return property.DefaultValue;
        }

        public bool IsSet(BindableProperty property) => values.ContainsKey(property);

        /// <summary>
        /// A value set from code here keeps any binding on the property and pushes the value into
        /// it through TargetChanged; Xamarin.Forms instead removes a OneWay or OneTime binding when
        /// SetValue is called from code.
        /// </summary>
        public void SetValue(BindableProperty property, object value) => SetValueCore(property, value, false);

        /// <summary>
        /// Clearing here raises no PropertyChanging, and it raises the change callback and
        /// PropertyChanged even when the default equals the old value; Xamarin.Forms raises
        /// changing and changed only when the value actually differs.
        /// </summary>
        public void ClearValue(BindableProperty property)
        {
            if (!values.ContainsKey(property)) return;
            var old = GetValue(property);
            values.Remove(property);
            Changed(property, old, GetValue(property), false);
        }

        internal void SetValueCore(BindableProperty property, object value, bool fromBinding)
        {
            value = TypeConversion.To(value, property.ReturnType);
            if (property.CoerceValue != null) value = property.CoerceValue(this, value);
            if (property.ValidateValue != null && !property.ValidateValue(this, value))
                throw new ArgumentException($"Value is an invalid value for {property.PropertyName}", nameof(value));
            var old = GetValue(property);
            if (Equals(old, value)) { values[property] = value; return; }
            property.PropertyChanging?.Invoke(this, old, value);
            OnPropertyChanging(property.PropertyName);
            values[property] = value;
            Changed(property, old, value, fromBinding);
        }

        void Changed(BindableProperty property, object old, object value, bool fromBinding)
        {
            property.PropertyChanged?.Invoke(this, old, value);
            OnPropertyChanged(property.PropertyName);
            if (!fromBinding && bindings.TryGetValue(property, out var expression)) expression.TargetChanged();
        }

        public void SetBinding(BindableProperty targetProperty, BindingBase binding)
        {
            if (bindings.TryGetValue(targetProperty, out var existing)) existing.Detach();
            if (targetProperty == BindingContextProperty) BindingContextIsInherited = false;
            var expression = new BindingExpression(this, targetProperty, binding);
            bindings[targetProperty] = expression;
            expression.Apply();
        }

        public void RemoveBinding(BindableProperty targetProperty)
        {
            if (bindings.TryGetValue(targetProperty, out var existing)) { existing.Detach(); bindings.Remove(targetProperty); }
        }

        internal IEnumerable<BindingExpression> Bindings => bindings.Values;

        public static void SetInheritedBindingContext(BindableObject bindable, object value)
        {
            if (!bindable.BindingContextIsInherited) return;
            bindable.SetValueCore(BindingContextProperty, value, true);
        }

        protected virtual void OnBindingContextChanged()
        {
            foreach (var expression in new List<BindingExpression>(bindings.Values))
                if (expression.Property != BindingContextProperty) expression.Apply();
            BindingContextChanged?.Invoke(this, EventArgs.Empty);
        }

        internal virtual BindableObject BindingParent => null;

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
            => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

        protected virtual void OnPropertyChanging([CallerMemberName] string propertyName = null)
            => PropertyChanging?.Invoke(this, new PropertyChangingEventArgs(propertyName));
    }
}
