// Stands in for Xamarin.Forms.Xaml: reads a page's embedded .xaml and builds its element tree (types, converted attribute values,
// markup extensions, property elements, attached properties, collections, data templates, x:Name scopes and event handlers).
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms.Xaml
{
    public enum XamlCompilationOptions { Skip = 1, Compile = 2 }

    [AttributeUsage(AttributeTargets.Assembly | AttributeTargets.Module | AttributeTargets.Class, Inherited = false)]
    public sealed class XamlCompilationAttribute : Attribute
    {
        public XamlCompilationAttribute(XamlCompilationOptions xamlCompilationOptions) { XamlCompilationOptions = xamlCompilationOptions; }
        public XamlCompilationOptions XamlCompilationOptions { get; }
    }

    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public sealed class XamlFilePathAttribute : Attribute
    {
        public XamlFilePathAttribute(string filePath = "") { FilePath = filePath; }
        public string FilePath { get; }
    }

    [AttributeUsage(AttributeTargets.Assembly, Inherited = false, AllowMultiple = true)]
    public sealed class XamlResourceIdAttribute : Attribute
    {
        public XamlResourceIdAttribute(string resourceId, string path, Type type) { ResourceId = resourceId; Path = path; Type = type; }
        public string ResourceId { get; }
        public string Path { get; }
        public Type Type { get; }
    }

    public interface IMarkupExtension
    {
        object ProvideValue(IServiceProvider serviceProvider);
    }

    public interface IMarkupExtension<out T> : IMarkupExtension
    {
        new T ProvideValue(IServiceProvider serviceProvider);
    }

    public interface IProvideValueTarget
    {
        object TargetObject { get; }
        object TargetProperty { get; }
    }

    /// <summary>
    /// In this stub it has no ProvideValue and implements no markup interface, so the loader
    /// recognises it by its type, whereas the Xamarin.Forms class is itself a markup extension.
    /// </summary>
    public sealed class DynamicResourceExtension
    {
        public string Key { get; set; }
    }

    public class XamlParseException : Exception
    {
        /// <summary>
        /// Messages in this stub carry no line or position, which Xamarin.Forms adds from the
        /// element's XML line info.
        /// </summary>
        public XamlParseException(string message, Exception innerException = null) : base(message, innerException) { }
    }

    public static class Extensions
    {
        public static TXaml LoadFromXaml<TXaml>(this TXaml view, Type callingType)
        {
            var xaml = XamlLoader.ReadResource(callingType);
            new XamlLoader(XDocument.Parse(xaml).Root, callingType.Assembly, null).LoadInto(view);
            return view;
        }
    }

    internal sealed class XamlLoader
    {
        const string FormsNs = "http://xamarin.com/schemas/2014/forms";
        const string XNs = "http://schemas.microsoft.com/winfx/2009/xaml";

        readonly XElement rootNode;
        readonly Assembly assembly;
        readonly XamlLoader outer;
        readonly NameScope scope = new NameScope();
        readonly Dictionary<XElement, object> created = new Dictionary<XElement, object>();
        readonly List<Action> deferred = new List<Action>();
        object root;
        object eventTarget;

        sealed class ValueTarget : IProvideValueTarget, IServiceProvider
        {
            public object TargetObject { get; set; }
            public object TargetProperty { get; set; }
            /// <summary>
            /// This stub serves only IProvideValueTarget, so a markup extension that asks for any
            /// other service, such as a type resolver or a root-object provider, gets null, unlike
            /// in Xamarin.Forms.
            /// </summary>
            public object GetService(Type serviceType) => serviceType.IsInstanceOfType(this) ? this : null;
        }

        internal XamlLoader(XElement rootNode, Assembly assembly, XamlLoader outer)
        {
            this.rootNode = rootNode; this.assembly = assembly; this.outer = outer;
        }

        internal static string ReadResource(Type type)
        {
            var asm = type.Assembly;
            var names = asm.GetManifestResourceNames();
            var name = names.FirstOrDefault(n => n == type.FullName + ".xaml")
                ?? asm.GetCustomAttributes<XamlResourceIdAttribute>().Where(a => a.Type == type).Select(a => a.ResourceId).FirstOrDefault(names.Contains)
                ?? names.FirstOrDefault(n => n.EndsWith("." + type.Name + ".xaml"));
            if (name == null) throw new XamlParseException($"No embedded XAML resource found for type {type.FullName}");
            using (var reader = new StreamReader(asm.GetManifestResourceStream(name))) return reader.ReadToEnd();
        }

        // Builds the document's tree into an existing root object (a page or control calling InitializeComponent).
        internal void LoadInto(object rootObject)
        {
            root = rootObject;
            eventTarget = rootObject;
            created[rootNode] = rootObject;
            Build();
            if (rootObject is BindableObject bindable && NameScope.GetNameScope(bindable) == null) NameScope.SetNameScope(bindable, scope);
        }

        // Builds the document's tree from its root element (the content of a data template).
        object LoadNew(object templateEventTarget)
        {
            eventTarget = templateEventTarget;
            root = Create(rootNode);
            created[rootNode] = root;
            Build();
            if (root is BindableObject bindable) NameScope.SetNameScope(bindable, scope);
            return root;
        }

        void Build()
        {
            CreateAll(rootNode);
            foreach (var pair in created)
            {
                var name = pair.Key.Attribute(XName.Get("Name", XNs))?.Value;
                if (name == null) continue;
                scope.RegisterName(name, pair.Value);
                if (pair.Value is Element e && e.StyleId == null) e.StyleId = name;
            }
            Apply(rootNode);
            foreach (var action in deferred) action();
        }

        static bool IsPropertyElement(XElement node) => node.Name.LocalName.Contains('.');

        static bool IsTemplate(Type type) => typeof(DataTemplate).IsAssignableFrom(type) && !typeof(DataTemplateSelector).IsAssignableFrom(type);

        void CreateAll(XElement node)
        {
            if (!created.ContainsKey(node) && !IsPropertyElement(node)) created[node] = Create(node);
            if (!IsPropertyElement(node) && IsTemplate(created[node].GetType())) return;
            foreach (var child in node.Elements()) CreateAll(child);
        }

        object Create(XElement node)
        {
            var type = ResolveType(node.Name, node);
            var typeArguments = node.Attribute(XName.Get("TypeArguments", XNs))?.Value;
            if (typeArguments != null)
                type = type.MakeGenericType(typeArguments.Split(',').Select(t => ResolveTypeName(t.Trim(), node)).ToArray());
            if (type == typeof(Style)) return new Style(ResolveTypeName(node.Attribute("TargetType").Value, node));
            if (!node.HasElements && !string.IsNullOrWhiteSpace(node.Value) && ContentProperty(type) == null)
                return TypeConversion.To(node.Value.Trim(), type);
            if (type == typeof(string)) return node.Value;
            try { return Activator.CreateInstance(type); }
            catch (TargetInvocationException ex) { throw new XamlParseException($"Creating {type.FullName}: {ex.InnerException.Message}", ex.InnerException); }
        }

        // Applies a node's attributes and children to its object, then returns the object.
        object Apply(XElement node)
        {
            var target = created[node];
            if (target is DataTemplate template && IsTemplate(target.GetType()))
            {
                var content = node.Elements().FirstOrDefault(e => !IsPropertyElement(e));
                if (content != null)
                {
                    var owner = eventTarget;
                    template.LoadTemplate = () => new XamlLoader(content, assembly, this).LoadNew(owner);
                }
                return target;
            }
            if (target is Setter setter) { ApplySetter(node, setter); return target; }
            foreach (var attribute in node.Attributes()) ApplyAttribute(target, node, attribute);
            var contentProperty = ContentProperty(target.GetType());
            foreach (var child in node.Elements())
            {
                if (IsPropertyElement(child)) { ApplyPropertyElement(target, node, child); continue; }
                var value = Apply(child);
                if (target is ResourceDictionary dictionary && contentProperty == null) { AddResource(dictionary, child, value); continue; }
                if (contentProperty == null) throw new XamlParseException($"{target.GetType().Name} has no content property for <{child.Name.LocalName}>");
                SetMember(target, node, contentProperty, value, true);
            }
            if (!node.HasElements && contentProperty != null && !string.IsNullOrWhiteSpace(node.Value) && !(target is string))
                SetMember(target, node, contentProperty, node.Value.Trim(), false);
            return target;
        }

        void AddResource(ResourceDictionary dictionary, XElement child, object value)
        {
            var key = child.Attribute(XName.Get("Key", XNs))?.Value;
            if (key != null) dictionary[key] = value;
            else if (value is Style style) dictionary.Add(style);
            else if (value is ResourceDictionary merged) dictionary.MergedDictionaries.Add(merged);
        }

        void ApplySetter(XElement node, Setter setter)
        {
            var style = (Style)created[node.Parent.Name.LocalName.Contains('.') ? node.Parent.Parent : node.Parent];
            setter.Property = FindBindableProperty(style.TargetType, node.Attribute("Property").Value);
            if (setter.Property == null) throw new XamlParseException($"No property {node.Attribute("Property").Value} on {style.TargetType.Name}");
            var text = node.Attribute("Value")?.Value;
            object value = text;
            if (text != null && IsMarkup(text))
            {
                value = EvaluateMarkup(text, node, setter, null);
                // A binding in a style setter throws in this stub, unlike Xamarin.Forms, which
                // applies the binding to each element the style is set on.
                if (value is Binding) throw new XamlParseException("Bindings are not supported in style setters here");
            }
            else if (text == null) value = Apply(node.Elements().First(e => !IsPropertyElement(e)));
            setter.Value = value is DynamicResourceExtension ? value : TypeConversion.To(value, setter.Property.ReturnType);
        }

        void ApplyAttribute(object target, XElement node, XAttribute attribute)
        {
            if (attribute.IsNamespaceDeclaration) return;
            var ns = attribute.Name.NamespaceName;
            if (ns == XNs) return;
            if (ns != "" && !ns.StartsWith("clr-namespace:") && ns != FormsNs) return;
            var name = attribute.Name.LocalName;
            if (target is Style && name == "TargetType") return;
            if (name.Contains('.'))
            {
                var dot = name.LastIndexOf('.');
                var owner = ResolveTypeName((attribute.Name.NamespaceName == "" ? "" : node.GetPrefixOfNamespace(attribute.Name.Namespace) + ":") + name.Substring(0, dot), node);
                var attached = FindBindableProperty(owner, name.Substring(dot + 1));
                // An attached property that is not found is ignored in this stub, unlike
                // Xamarin.Forms, which throws a XamlParseException.
                if (attached != null && target is BindableObject b) SetBindable(b, node, attached, attribute.Value);
                return;
            }
            var eventInfo = target.GetType().GetEvent(name);
            if (eventInfo != null) { WireEvent(target, eventInfo, attribute.Value); return; }
            SetMember(target, node, name, attribute.Value, false);
        }

        void WireEvent(object target, EventInfo eventInfo, string handlerName)
        {
            var method = eventTarget?.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                .FirstOrDefault(m => m.Name == handlerName && m.GetParameters().Length == 2);
            if (method == null) throw new XamlParseException($"No method {handlerName} on {eventTarget?.GetType().Name} for event {eventInfo.Name}");
            eventInfo.AddEventHandler(target, Delegate.CreateDelegate(eventInfo.EventHandlerType, eventTarget, method));
        }

        void ApplyPropertyElement(object target, XElement node, XElement propertyNode)
        {
            var name = propertyNode.Name.LocalName;
            var dot = name.LastIndexOf('.');
            var ownerType = ResolveType(XName.Get(name.Substring(0, dot), propertyNode.Name.NamespaceName), propertyNode);
            var propertyName = name.Substring(dot + 1);
            var children = propertyNode.Elements().ToList();
            if (!ownerType.IsInstanceOfType(target))
            {
                var attached = FindBindableProperty(ownerType, propertyName)
                    ?? throw new XamlParseException($"No attached property {name}");
                var value = Apply(children.Single());
                if (target is BindableObject bindable) bindable.SetValue(attached, value);
                return;
            }
            var clr = FindClrProperty(target.GetType(), propertyName);
            var current = clr?.CanRead == true ? clr.GetValue(target) : null;
            if (current is ResourceDictionary dictionary)
            {
                foreach (var child in children)
                {
                    var value = Apply(child);
                    if (value is ResourceDictionary given && children.Count == 1 && child.Attribute(XName.Get("Key", XNs)) == null)
                    {
                        if (clr.CanWrite) clr.SetValue(target, given);
                        else foreach (var pair in given) dictionary[pair.Key] = pair.Value;
                    }
                    else AddResource(dictionary, child, value);
                }
                return;
            }
            foreach (var child in children)
            {
                var value = Apply(child);
                SetMember(target, node, propertyName, value, true);
            }
            if (children.Count == 0 && !string.IsNullOrWhiteSpace(propertyNode.Value))
                SetMember(target, node, propertyName, propertyNode.Value.Trim(), false);
        }

        // Sets a property from XAML: a bindable property (binding, resource or converted value), else a CLR property, else adds to its collection.
        void SetMember(object target, XElement node, string name, object value, bool isObject)
        {
            var bindableProperty = target is BindableObject ? FindBindableProperty(target.GetType(), name) : null;
            var clr = FindClrProperty(target.GetType(), name);
            if (clr != null && clr.CanRead && !(value is string && !isObject) && !(clr.PropertyType.IsInstanceOfType(value)) && !typeof(ResourceDictionary).IsAssignableFrom(clr.PropertyType))
            {
                var collection = clr.GetValue(target);
                if (collection is IList list && !(collection is string)) { list.Add(value); return; }
                var add = collection?.GetType().GetMethods().FirstOrDefault(m => m.Name == "Add" && m.GetParameters().Length == 1 && m.GetParameters()[0].ParameterType.IsInstanceOfType(value));
                if (add != null) { add.Invoke(collection, new[] { value }); return; }
            }
            if (bindableProperty != null)
            {
                if (value is string text && !isObject) SetBindable((BindableObject)target, node, bindableProperty, text);
                else ((BindableObject)target).SetValue(bindableProperty, value);
                return;
            }
            // A name that is neither a bindable nor a CLR property, and is not added as collection
            // content, is skipped without an error in this stub, unlike Xamarin.Forms, which
            // throws a XamlParseException.
            if (clr == null)
            {
                // The children of a collection element whose content is itself (e.g. SwipeItems) are added to it.
                if (isObject && name == ContentProperty(target.GetType()))
                    target.GetType().GetMethods().FirstOrDefault(m => m.Name == "Add" && m.GetParameters().Length == 1 && m.GetParameters()[0].ParameterType.IsInstanceOfType(value))?.Invoke(target, new[] { value });
                return;
            }
            if (value is string s && !isObject && IsMarkup(s)) value = EvaluateMarkup(s, node, target, clr);
            if (value is string reference && typeof(Element).IsAssignableFrom(clr.PropertyType))
            {
                deferred.Add(() => clr.SetValue(target, Lookup(reference)));
                return;
            }
            if (!clr.CanWrite) throw new XamlParseException($"Property {name} of {target.GetType().Name} is read-only");
            clr.SetValue(target, value is BindingBase && !typeof(BindingBase).IsAssignableFrom(clr.PropertyType) ? null : TypeConversion.To(value, clr.PropertyType));
        }

        void SetBindable(BindableObject target, XElement node, BindableProperty property, string text)
        {
            if (!IsMarkup(text))
            {
                if (typeof(Element).IsAssignableFrom(property.ReturnType)) { deferred.Add(() => target.SetValue(property, Lookup(text))); return; }
                target.SetValue(property, TypeConversion.To(text, property.ReturnType));
                return;
            }
            var value = EvaluateMarkup(text, node, target, property);
            if (value is BindingBase binding) target.SetBinding(property, binding);
            else if (value is DynamicResourceExtension dynamic)
            {
                if (target is Element element) element.SetDynamicResource(property, dynamic.Key);
                else if (TryFindResource(node, dynamic.Key, out var found)) target.SetValue(property, found);
            }
            else target.SetValue(property, value);
        }

        static bool IsMarkup(string text) => text.StartsWith("{") && !text.StartsWith("{}");

        static string Literal(string text) => IsMarkup(text) ? "{}" + text : text;

        static string Unescape(string text) => text.StartsWith("{}") ? text.Substring(2) : text;

        // Markup extensions: {Binding}, {StaticResource}, {DynamicResource}, {x:Static}, {x:Reference}, {x:Type}, {x:Null}, {RelativeSource}, and the app's own.
        object EvaluateMarkup(string text, XElement node, object targetObject, object targetProperty)
        {
            text = text.Trim();
            if (text.StartsWith("{}")) return text.Substring(2);
            var inner = text.Substring(1, text.Length - 2).Trim();
            var space = inner.IndexOfAny(new[] { ' ', ',' });
            var name = space < 0 ? inner : inner.Substring(0, space);
            var args = ParseArguments(space < 0 ? "" : inner.Substring(space + 1));
            object Arg(string key, bool positional = false)
            {
                var raw = args.FirstOrDefault(a => a.Key == key).Value ?? (positional ? args.FirstOrDefault(a => a.Key == null).Value : null);
                if (raw == null) return null;
                return IsMarkup(raw) ? EvaluateMarkup(raw, node, targetObject, targetProperty) : Unescape(raw);
            }
            switch (name)
            {
                case "Binding":
                    var binding = new Binding((string)Arg("Path", true) ?? ".");
                    if (Arg("Mode") is string mode) binding.Mode = (BindingMode)Enum.Parse(typeof(BindingMode), mode);
                    binding.Converter = (IValueConverter)Arg("Converter");
                    binding.ConverterParameter = Arg("ConverterParameter");
                    binding.StringFormat = (string)Arg("StringFormat");
                    binding.Source = Arg("Source");
                    binding.FallbackValue = Arg("FallbackValue");
                    binding.TargetNullValue = Arg("TargetNullValue");
                    return binding;
                case "StaticResource":
                    var key = (string)Arg("Key", true);
                    if (TryFindResource(node, key, out var resource)) return resource;
                    throw new XamlParseException($"StaticResource not found for key {key}");
                case "DynamicResource":
                    return new DynamicResourceExtension { Key = (string)Arg("Key", true) };
                case "x:Static":
                    var member = (string)Arg("Member", true);
                    var dot = member.LastIndexOf('.');
                    var type = ResolveTypeName(member.Substring(0, dot), node);
                    var memberName = member.Substring(dot + 1);
                    var field = type.GetField(memberName, BindingFlags.Public | BindingFlags.Static);
                    if (field != null) return field.GetValue(null);
                    var property = type.GetProperty(memberName, BindingFlags.Public | BindingFlags.Static);
                    if (property != null) return property.GetValue(null);
                    throw new XamlParseException($"No static member {member}");
                case "x:Reference":
                    var referenced = Lookup((string)Arg("Name", true));
                    return referenced ?? throw new XamlParseException($"Can not find the object referenced by {Arg("Name", true)}");
                case "x:Type":
                    return ResolveTypeName((string)Arg("TypeName", true), node);
                case "x:Null":
                    return null;
                case "RelativeSource":
                    // With no Mode given, this stub always uses FindAncestor, whereas
                    // Xamarin.Forms chooses FindAncestorBindingContext when AncestorType is not an
                    // Element type.
                    return new RelativeBindingSource
                    {
                        Mode = (RelativeBindingSourceMode)Enum.Parse(typeof(RelativeBindingSourceMode), (string)Arg("Mode") ?? "FindAncestor"),
                        AncestorType = (Type)Arg("AncestorType"),
                        AncestorLevel = Arg("AncestorLevel") is string level ? int.Parse(level) : 1
                    };
                default:
                    var extensionType = TryResolveTypeName(name + "Extension", node) ?? ResolveTypeName(name, node);
                    var extension = Activator.CreateInstance(extensionType);
                    foreach (var a in args)
                    {
                        var propertyName = a.Key ?? ContentProperty(extensionType);
                        var value = IsMarkup(a.Value) ? EvaluateMarkup(a.Value, node, targetObject, targetProperty) : Unescape(a.Value);
                        var p = FindClrProperty(extensionType, propertyName);
                        p?.SetValue(extension, TypeConversion.To(value, p.PropertyType));
                    }
                    if (!(extension is IMarkupExtension markup)) throw new XamlParseException($"{extensionType.Name} is not a markup extension");
                    return markup.ProvideValue(new ValueTarget { TargetObject = targetObject, TargetProperty = targetProperty });
            }
        }

        static List<KeyValuePair<string, string>> ParseArguments(string text)
        {
            var result = new List<KeyValuePair<string, string>>();
            var parts = new List<string>();
            int depth = 0, start = 0;
            bool quoted = false;
            for (var i = 0; i < text.Length; i++)
            {
                var c = text[i];
                if (c == '\'' && depth == 0) quoted = !quoted;
                else if (!quoted && c == '{') depth++;
                else if (!quoted && c == '}') depth--;
                else if (!quoted && depth == 0 && c == ',') { parts.Add(text.Substring(start, i - start)); start = i + 1; }
            }
            parts.Add(text.Substring(start));
            foreach (var part in parts.Select(p => p.Trim()).Where(p => p.Length > 0))
            {
                var eq = IndexOfTopLevel(part, '=');
                string key = null, value = part;
                if (eq > 0) { key = part.Substring(0, eq).Trim(); value = part.Substring(eq + 1).Trim(); }
                // A quoted value is text, never a markup extension (e.g. StringFormat='{0} (%)').
                if (value.Length >= 2 && value.StartsWith("'") && value.EndsWith("'")) value = Literal(value.Substring(1, value.Length - 2));
                result.Add(new KeyValuePair<string, string>(key, value));
            }
            return result;
        }

        static int IndexOfTopLevel(string text, char c)
        {
            int depth = 0;
            for (var i = 0; i < text.Length; i++)
            {
                if (text[i] == '{' || text[i] == '\'') return -1;
                if (text[i] == c && depth == 0) return i;
            }
            return -1;
        }

        object Lookup(string name)
        {
            for (var loader = this; loader != null; loader = loader.outer)
            {
                var found = loader.scope.FindByName(name);
                if (found != null) return found;
            }
            return null;
        }

        bool TryFindResource(XElement node, string key, out object value)
        {
            for (var loader = this; loader != null; loader = loader.outer)
            {
                for (var n = node; n != null; n = n.Parent)
                {
                    if (!loader.created.TryGetValue(n, out var obj)) continue;
                    if (obj is VisualElement ve && ve.HasResources && ve.Resources.TryGetValue(key, out value)) return true;
                    if (obj is ResourceDictionary rd && rd.TryGetValue(key, out value)) return true;
                }
                node = loader.rootNode.Parent;
            }
            value = null;
            return Application.Current != null && Application.Current.Resources.TryGetValue(key, out value);
        }

        static string ContentProperty(Type type)
            => type.GetCustomAttributes(typeof(ContentPropertyAttribute), true).OfType<ContentPropertyAttribute>().FirstOrDefault()?.Name;

        static BindableProperty FindBindableProperty(Type type, string name)
        {
            for (var t = type; t != null; t = t.BaseType)
            {
                var field = t.GetField(name + "Property", BindingFlags.Public | BindingFlags.Static | BindingFlags.DeclaredOnly);
                if (field != null && field.FieldType == typeof(BindableProperty)) return (BindableProperty)field.GetValue(null);
            }
            return null;
        }

        static PropertyInfo FindClrProperty(Type type, string name)
        {
            for (var t = type; t != null; t = t.BaseType)
            {
                var p = t.GetProperty(name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly);
                if (p != null) return p;
            }
            return null;
        }

        Type ResolveType(XName name, XElement context)
        {
            var prefix = context.GetPrefixOfNamespace(name.Namespace);
            return ResolveTypeName((string.IsNullOrEmpty(prefix) || name.NamespaceName == FormsNs ? "" : prefix + ":") + name.LocalName, context, name.NamespaceName);
        }

        Type ResolveTypeName(string qualified, XElement context, string namespaceUri = null)
            => TryResolveTypeName(qualified, context, namespaceUri) ?? throw new XamlParseException($"Type {qualified} not found");

        // A XAML type name: the forms namespace, x: built-ins, or a clr-namespace prefix.
        Type TryResolveTypeName(string qualified, XElement context, string namespaceUri = null)
        {
            var colon = qualified.IndexOf(':');
            var prefix = colon < 0 ? null : qualified.Substring(0, colon);
            var name = colon < 0 ? qualified : qualified.Substring(colon + 1);
            var uri = namespaceUri ?? (prefix == null ? context.GetDefaultNamespace().NamespaceName : context.GetNamespaceOfPrefix(prefix)?.NamespaceName);
            if (uri == XNs || prefix == "x")
            {
                // Only these six x: type names resolve in this stub, whereas Xamarin.Forms also
                // maps other XAML 2009 primitives such as x:Int64, x:Decimal, x:Char and
                // x:TimeSpan.
                switch (name)
                {
                    case "String": return typeof(string);
                    case "Double": return typeof(double);
                    case "Int32": return typeof(int);
                    case "Boolean": return typeof(bool);
                    case "Object": return typeof(object);
                    case "Single": return typeof(float);
                    default: return null;
                }
            }
            if (uri == null || uri == FormsNs || uri == "")
            {
                var forms = typeof(Element).Assembly;
                return forms.GetType("Xamarin.Forms." + name) ?? forms.GetType("Xamarin.Forms." + name + "`1") ?? forms.GetType("Xamarin.Forms.Maps." + name);
            }
            if (!uri.StartsWith("clr-namespace:")) return null;
            var parts = uri.Substring("clr-namespace:".Length).Split(';');
            var clrNamespace = parts[0];
            var assemblyName = parts.Skip(1).FirstOrDefault(p => p.StartsWith("assembly="))?.Substring("assembly=".Length);
            var candidates = new List<Assembly> { assembly };
            if (assemblyName != null)
            {
                try { candidates.Insert(0, Assembly.Load(assemblyName)); } catch (IOException) { }
            }
            candidates.AddRange(AppDomain.CurrentDomain.GetAssemblies());
            return candidates.Select(a => a.GetType(clrNamespace + "." + name) ?? a.GetType(clrNamespace + "." + name + "`1")).FirstOrDefault(t => t != null);
        }
    }
}
