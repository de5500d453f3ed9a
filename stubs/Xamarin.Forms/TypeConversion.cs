// Stands in for Xamarin.Forms: the type converters that turn XAML text and bound values into a property's type.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace Xamarin.Forms
{
    internal static class TypeConversion
    {
        internal static object To(object value, Type type)
        {
            if (TryTo(value, type, out var result)) return result;
            throw new ArgumentException($"Cannot convert {value} ({value.GetType().Name}) to {type.Name}");
        }

        internal static bool TryTo(object value, Type type, out object result)
        {
            result = value;
            if (type == null || type == typeof(object)) return true;
            var underlying = Nullable.GetUnderlyingType(type);
            if (value == null || (value is string e && e.Length == 0 && underlying != null))
            {
                result = type.IsValueType && underlying == null ? Activator.CreateInstance(type) : null;
                return true;
            }
            if (type.IsInstanceOfType(value)) return true;
            type = underlying ?? type;
            if (type.IsInstanceOfType(value)) return true;
            try
            {
                if (!(value is string))
                {
                    var op = type.GetMethods(BindingFlags.Public | BindingFlags.Static).Concat(value.GetType().GetMethods(BindingFlags.Public | BindingFlags.Static))
                        .FirstOrDefault(m => m.Name == "op_Implicit" && m.ReturnType == type && m.GetParameters()[0].ParameterType.IsInstanceOfType(value));
                    if (op != null) { result = op.Invoke(null, new[] { value }); return true; }
                }
                if (type == typeof(string)) { result = value is IFormattable f ? f.ToString(null, CultureInfo.CurrentCulture) : value.ToString(); return true; }
                if (value is string text) return FromString(text, type, out result);
                if (type.IsEnum) { result = Enum.ToObject(type, value); return true; }
                if (value is IConvertible && typeof(IConvertible).IsAssignableFrom(type)) { result = Convert.ChangeType(value, type, CultureInfo.InvariantCulture); return true; }
            }
            catch (Exception ex) when (ex is FormatException || ex is InvalidCastException || ex is OverflowException) { }
            result = null;
            return false;
        }

        static bool FromString(string text, Type type, out object result)
        {
            result = null;
            if (type.IsEnum) { result = Enum.Parse(type, text.Trim(), true); return true; }
            if (type == typeof(bool)) { result = bool.Parse(text.Trim()); return true; }
            // Any double target takes a named size here, always sized as for a Label, while
            // Xamarin.Forms sizes it for the target element's type.
            if (type == typeof(double) && Enum.TryParse<NamedSize>(text.Trim(), out var named) && !double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out _))
            { result = Device.GetNamedSize(named, typeof(Label)); return true; }
            if (type == typeof(Color)) { result = Color.Parse(text); return true; }
            if (type == typeof(Thickness)) { result = Thickness.Parse(text); return true; }
            if (type == typeof(GridLength)) { result = GridLength.Parse(text); return true; }
            if (type == typeof(LayoutOptions)) { result = typeof(LayoutOptions).GetField(text.Trim()).GetValue(null); return true; }
            if (type == typeof(Keyboard)) { result = Keyboard.Parse(text); return true; }
            if (type == typeof(Easing)) { result = Easing.Parse(text); return true; }
            // Text always gives a FileImageSource in this stub, while the Xamarin.Forms
            // ImageSourceConverter gives a UriImageSource for an absolute URI that is not a file
            // URI.
            if (type == typeof(ImageSource) || type == typeof(FileImageSource)) { result = new FileImageSource { File = text }; return true; }
            if (type == typeof(Uri)) { result = new Uri(text, UriKind.RelativeOrAbsolute); return true; }
            if (type == typeof(TimeSpan)) { result = TimeSpan.Parse(text, CultureInfo.InvariantCulture); return true; }
            if (type == typeof(DateTime)) { result = DateTime.Parse(text, CultureInfo.InvariantCulture); return true; }
            if (type == typeof(Type)) { result = Type.GetType(text); return result != null; }
            if (type == typeof(IList<string>)) { result = text.Split(',').Select(p => p.Trim()).ToList(); return true; }
            if (typeof(IConvertible).IsAssignableFrom(type)) { result = Convert.ChangeType(text, type, CultureInfo.InvariantCulture); return true; }
            return false;
        }
    }
}
