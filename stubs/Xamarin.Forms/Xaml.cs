// Stand-in for Xamarin.Forms.Xaml (the real library can't be had here): the attributes the pages carry, and the
// runtime XAML loader. Each .xaml is an embedded resource ending ".xaml"; LoadFromXaml finds the one whose root
// x:Class is the calling type, builds its elements on the given root, and registers every x:Name in its NameScope.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Xml;
using System.Xml.Linq;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms.Xaml;

public enum XamlCompilationOptions { Skip = 1, Compile = 2 }

[AttributeUsage(AttributeTargets.Assembly | AttributeTargets.Module | AttributeTargets.Class, Inherited = false)]
public sealed class XamlCompilationAttribute : Attribute
{
    public XamlCompilationAttribute(XamlCompilationOptions xamlCompilationOptions) { }
}

[AttributeUsage(AttributeTargets.Class, Inherited = false)]
public sealed class XamlFilePathAttribute : Attribute
{
    public XamlFilePathAttribute([CallerFilePath] string filePath = "") { }
}

public interface IMarkupExtension
{
    object ProvideValue(IServiceProvider serviceProvider);
}

public class XamlParseException : Exception
{
    public XamlParseException(string message, IXmlLineInfo lineInfo, Exception innerException = null)
        : base(lineInfo != null && lineInfo.HasLineInfo() ? $"Position {lineInfo.LineNumber}:{lineInfo.LinePosition}. {message}" : message, innerException) { }
}

public static class Extensions
{
    public static TXaml LoadFromXaml<TXaml>(this TXaml view, Type callingType)
    {
        new XamlLoader(callingType.Assembly, view, null).LoadRoot(XamlLoader.Find(callingType));
        return view;
    }
}

internal sealed class XamlLoader
{
    const string FormsUri = "http://xamarin.com/schemas/2014/forms";
    const string XUri = "http://schemas.microsoft.com/winfx/2009/xaml";
    static readonly object Skip = new object();
    static readonly Dictionary<Assembly, Dictionary<string, string>> Resources = new Dictionary<Assembly, Dictionary<string, string>>();
    static readonly Dictionary<string, Type> XTypes = new Dictionary<string, Type>
    {
        ["String"] = typeof(string), ["Double"] = typeof(double), ["Single"] = typeof(float), ["Int32"] = typeof(int),
        ["Int64"] = typeof(long), ["Boolean"] = typeof(bool), ["Decimal"] = typeof(decimal), ["Char"] = typeof(char),
        ["TimeSpan"] = typeof(TimeSpan), ["DateTime"] = typeof(DateTime), ["Object"] = typeof(object)
    };

    readonly Assembly assembly;
    readonly object root;
    INameScope scope;
    readonly List<ResourceDictionary> resourceScopes = new List<ResourceDictionary>();
    HashSet<XNamespace> ignorable = new HashSet<XNamespace>();
    Type styleTarget;

    internal XamlLoader(Assembly assembly, object root, INameScope scope)
    {
        this.assembly = assembly;
        this.root = root;
        this.scope = scope;
    }

    internal static XDocument Find(Type type)
    {
        var assembly = type.Assembly;
        Dictionary<string, string> byClass;
        lock (Resources)
        {
            if (!Resources.TryGetValue(assembly, out byClass))
            {
                byClass = new Dictionary<string, string>();
                foreach (var name in assembly.GetManifestResourceNames().Where(n => n.EndsWith(".xaml", StringComparison.OrdinalIgnoreCase)))
                {
                    using var reader = XmlReader.Create(assembly.GetManifestResourceStream(name));
                    reader.MoveToContent();
                    var xClass = reader.GetAttribute("Class", XUri);
                    if (xClass != null)
                        byClass[xClass] = name;
                }
                Resources[assembly] = byClass;
            }
        }
        if (!byClass.TryGetValue(type.FullName, out var resource))
            throw new XamlParseException($"No embedded XAML resource has x:Class=\"{type.FullName}\" in {assembly.GetName().Name}", null);
        using var stream = assembly.GetManifestResourceStream(resource);
        return XDocument.Load(stream, LoadOptions.SetLineInfo);
    }

    static XamlParseException Error(string message, XObject node, Exception inner = null) => new XamlParseException(message, node, inner);

    internal void LoadRoot(XDocument document)
    {
        var element = document.Root;
        var mc = element.Attributes().FirstOrDefault(a => a.Name.LocalName == "Ignorable" && a.Name.NamespaceName.Contains("markup-compatibility"));
        if (mc != null)
        {
            ignorable.Add(mc.Name.Namespace);
            foreach (var prefix in mc.Value.Split(' ', StringSplitOptions.RemoveEmptyEntries))
                ignorable.Add(element.GetNamespaceOfPrefix(prefix));
        }
        var type = ResolveType(element.Name, element);
        if (!type.IsInstanceOfType(root))
            throw Error($"The root {element.Name.LocalName} doesn't fit {root.GetType().FullName}", element);
        if (root is BindableObject bindable)
        {
            scope = NameScope.GetNameScope(bindable) ?? new NameScope();
            NameScope.SetNameScope(bindable, scope);
        }
        Apply(root, element);
    }

    // ---- types ----

    Type ResolveType(XName name, XElement context) => FindType(name) ?? throw Error($"Type {name.LocalName} not found in xmlns {name.NamespaceName}", context);

    Type ResolveTypeName(string qualified, XElement context)
    {
        var colon = qualified.IndexOf(':');
        var ns = colon < 0 ? context.GetDefaultNamespace() : context.GetNamespaceOfPrefix(qualified.Substring(0, colon));
        if (ns == null)
            throw Error($"Undeclared xmlns prefix in {qualified}", context);
        return ResolveType(ns + qualified.Substring(colon + 1), context);
    }

    // the default xmlns: Xamarin.Forms(.Maps); clr-namespace:NS[;assembly=A]: NS in A, the XAML's assembly, or any
    // assembly loaded or referenced (a stand-in may live in another assembly than the real library)
    Type FindType(XName name)
    {
        var uri = name.NamespaceName;
        if (uri == XUri)
            return XTypes.TryGetValue(name.LocalName, out var primitive) ? primitive : null;
        var parts = uri == FormsUri ? new[] { "Xamarin.Forms", "Xamarin.Forms.Maps" } : uri.StartsWith("clr-namespace:") ? uri.Substring(14).Split(';') : null;
        Type Look(Assembly candidate) => parts.Where(p => !p.Contains('=')).Select(ns => candidate.GetType(ns + "." + name.LocalName)).FirstOrDefault(t => t != null);
        Type LookIn(AssemblyName assemblyName)
        {
            try
            {
                return Look(Assembly.Load(assemblyName));
            }
            catch (Exception)
            {
                return null;
            }
        }
        var named = parts?.FirstOrDefault(p => p.StartsWith("assembly="));
        return parts == null ? null : (named == null ? null : LookIn(new AssemblyName(named.Substring(9)))) ?? Look(typeof(XamlLoader).Assembly) ?? Look(assembly)
            ?? AppDomain.CurrentDomain.GetAssemblies().Select(Look).FirstOrDefault(t => t != null) ?? assembly.GetReferencedAssemblies().Select(LookIn).FirstOrDefault(t => t != null);
    }

    // ---- elements ----

    bool Ignored(XName name) => ignorable.Contains(name.Namespace);

    object Create(XElement element)
    {
        var ns = element.Name.NamespaceName;
        var local = element.Name.LocalName;
        if (ns == XUri && local == "Null")
            return null;
        if (ns == FormsUri && local == "OnPlatform")
            return OnPlatform(element);
        if (ns == FormsUri && local == "DataTemplate")
        {
            var content = element.Elements().Where(e => !Ignored(e.Name)).ToList();
            if (content.Count != 1)
                throw Error("A DataTemplate holds exactly one element", element);
            var resources = resourceScopes.ToList();
            return new DataTemplate(() =>
            {
                var loader = new XamlLoader(assembly, root, new NameScope()) { ignorable = ignorable };
                loader.resourceScopes.AddRange(resources);
                var made = loader.Create(content[0]);
                if (made is BindableObject bindable)
                    NameScope.SetNameScope(bindable, loader.scope);
                return made;
            });
        }
        var type = ResolveType(element.Name, element);
        if (type.IsValueType || type == typeof(string) || ns == XUri)
            return Convert(element.Value, type, element);
        object made;
        try
        {
            made = Activator.CreateInstance(type, true);
        }
        catch (Exception exception)
        {
            throw Error($"Can't create {type.Name}: {exception.InnerException?.Message ?? exception.Message}", element, exception);
        }
        if (made is VisualElement visual && Lookup(type.FullName) is Style implicitStyle)
            visual.Style = implicitStyle;
        Apply(made, element);
        return made;
    }

    void Apply(object target, XElement element)
    {
        var attributes = element.Attributes().Where(a => !a.IsNamespaceDeclaration && !Ignored(a.Name) && a.Name.Namespace != XNamespace.Get("http://schemas.openxmlformats.org/markup-compatibility/2006"))
            .OrderBy(a => a.Name.NamespaceName == XUri ? 0 : a.Name.LocalName == "Style" || a.Name.LocalName == "TargetType" ? 1 : 2).ToList();
        foreach (var attribute in attributes)
        {
            if (attribute.Name.NamespaceName == XUri)
            {
                switch (attribute.Name.LocalName)
                {
                    case "Name":
                        Register(target, attribute.Value, attribute);
                        break;
                    case "Class":
                    case "Key":
                    case "TypeArguments":
                    case "FieldModifier":
                    case "DataType":
                        break;
                    default:
                        throw Error($"x:{attribute.Name.LocalName} is not supported here", attribute);
                }
                continue;
            }
            var name = attribute.Name.LocalName;
            var dot = name.IndexOf('.');
            var value = Parse(attribute.Value, element, attribute);
            if (dot < 0)
            {
                SetMember(target, name, value, attribute);
                continue;
            }
            var ns = attribute.Name.Namespace == XNamespace.None ? element.GetDefaultNamespace() : attribute.Name.Namespace;
            SetQualified(target, ResolveType(ns + name.Substring(0, dot), element), name.Substring(dot + 1), value, attribute);
        }

        var content = new List<XNode>();
        foreach (var node in element.Nodes())
        {
            if (node is XElement child && !Ignored(child.Name))
            {
                var dot = child.Name.LocalName.IndexOf('.');
                if (dot < 0)
                {
                    content.Add(child);
                    continue;
                }
                var owner = ResolveType(child.Name.Namespace + child.Name.LocalName.Substring(0, dot), child);
                var property = child.Name.LocalName.Substring(dot + 1);
                var values = child.Elements().Where(e => !Ignored(e.Name)).Cast<XNode>().ToList();
                if (values.Count == 0 && child.Value.Trim().Length > 0)
                    values.Add(new XText(child.Value.Trim()));
                if (owner.IsInstanceOfType(target))
                    SetValues(target, property, values, child);
                else if (values.Count == 1)
                    SetQualified(target, owner, property, values[0] is XElement value ? Create(value) : ((XText)values[0]).Value, child);
                else
                    throw Error($"The property '{property}' is set more than once.", child);
            }
            else if (node is XText text && text.Value.Trim().Length > 0)
            {
                content.Add(new XText(text.Value.Trim()));
            }
        }
        if (content.Count == 0 || target is DataTemplate)
            return;
        if (target is ResourceDictionary dictionary)
        {
            Fill(dictionary, content, element);
            return;
        }
        var contentProperty = target.GetType().GetCustomAttribute<ContentPropertyAttribute>(true);
        if (contentProperty == null)
            throw Error($"Can not set the content of {target.GetType().Name} as it doesn't have a ContentPropertyAttribute", element);
        SetValues(target, contentProperty.Name, content, element);
    }

    void Register(object target, string name, XObject node)
    {
        try
        {
            scope?.RegisterName(name, target);
        }
        catch (ArgumentException exception)
        {
            throw Error(exception.Message, node);
        }
        if (target is Element element && element.StyleId == null)
            element.StyleId = name;
    }

    object Value(XNode node) => node is XElement element ? Create(element) : ((XText)node).Value;

    // a property given by elements (content or <Type.Property>): a single value, or items added to its collection
    void SetValues(object target, string name, List<XNode> nodes, XElement where)
    {
        var property = XamlValues.FindProperty(target.GetType(), name);
        if (property == null)
            throw Error($"No property, bindable property, or event found for '{name}'", where);
        var type = property.PropertyType;
        if (typeof(ResourceDictionary).IsAssignableFrom(type) && !(nodes.Count == 1 && nodes[0] is XElement single && single.Name.LocalName == "ResourceDictionary"))
        {
            Fill((ResourceDictionary)property.GetValue(target), nodes, where);
            return;
        }
        var collection = typeof(IEnumerable).IsAssignableFrom(type) && type != typeof(string);
        if (!collection)
        {
            if (nodes.Count > 1)
                throw Error($"The property '{name}' is set more than once.", nodes[1]);
            Assign(target, property, Value(nodes[0]), where);
            return;
        }
        var values = nodes.Select(Value).Where(v => v != Skip).ToList();
        if (values.Count == 1 && type.IsInstanceOfType(values[0]) && property.CanWrite)
        {
            Assign(target, property, values[0], where);
            return;
        }
        var items = property.GetValue(target);
        if (items == null)
            throw Error($"The collection '{name}' of {target.GetType().Name} is null", where);
        foreach (var item in values)
            Add(items, item, where);
    }

    static void Add(object collection, object item, XObject where)
    {
        if (collection is IList list)
        {
            list.Add(item);
            return;
        }
        var add = collection.GetType().GetMethods().FirstOrDefault(m => m.Name == "Add" && m.GetParameters().Length == 1 && (item == null || m.GetParameters()[0].ParameterType.IsInstanceOfType(item)));
        if (add == null)
            throw Error($"Can't add {item?.GetType().Name} to {collection.GetType().Name}", where);
        add.Invoke(collection, new[] { item });
    }

    void Fill(ResourceDictionary dictionary, List<XNode> nodes, XElement where)
    {
        resourceScopes.Add(dictionary);
        try
        {
            foreach (var node in nodes)
            {
                if (!(node is XElement element))
                    throw Error("Text can't be a resource", where);
                var value = Create(element);
                var key = (string)element.Attribute(XName.Get("Key", XUri)) ?? (value as Style)?.TargetType?.FullName;
                if (key == null)
                    throw Error("Resources in ResourceDictionary require a x:Key attribute", element);
                if (dictionary.ContainsKey(key))
                    throw Error($"A resource with the key '{key}' is already present in the ResourceDictionary.", element);
                dictionary[key] = value;
            }
        }
        finally
        {
            resourceScopes.Remove(dictionary);
        }
    }

    // an attribute: event, property, or (Style's) TargetType / (Setter's) Property
    void SetMember(object target, string name, object value, XObject where)
    {
        var type = target.GetType();
        var eventInfo = type.GetEvent(name);
        if (eventInfo != null)
        {
            Wire(target, eventInfo, value as string, where);
            return;
        }
        var property = XamlValues.FindProperty(type, name);
        if (property == null)
            throw Error($"No property, bindable property, or event found for '{name}'", where);
        var element = where as XElement ?? where.Parent;
        if (property.PropertyType == typeof(Type) && value is string typeName)
        {
            value = ResolveTypeName(typeName, element);
            if (target is Style)
                styleTarget = (Type)value;
        }
        else if (property.PropertyType == typeof(BindableProperty) && value is string propertyName)
        {
            if (styleTarget == null || XamlValues.FindProperty(styleTarget, propertyName) == null)
                throw Error($"No property {propertyName} on {styleTarget?.Name ?? "the style's TargetType"}", where);
            value = new BindableProperty(propertyName, null);
        }
        Assign(target, property, value, where);
    }

    void SetQualified(object target, Type owner, string name, object value, XObject where)
    {
        if (owner.IsInstanceOfType(target))
        {
            SetMember(target, name, value, where);
            return;
        }
        if (value == Skip)
            return;
        var setter = owner.GetMethod("Set" + name, BindingFlags.Public | BindingFlags.Static);
        var parameters = setter?.GetParameters();
        if (setter == null || parameters.Length != 2 || !parameters[0].ParameterType.IsInstanceOfType(target))
            throw Error($"No attached property {owner.Name}.{name} for {target.GetType().Name}", where);
        setter.Invoke(null, new[] { target, Convert(value, parameters[1].ParameterType, where) });
    }

    void Assign(object target, PropertyInfo property, object value, XObject where)
    {
        if (value == Skip)
            return;
        if (value is BindingExpression binding)
        {
            if (!(target is BindableObject bindable))
                throw Error($"{{Binding}} needs a bindable target, not {target.GetType().Name}", where);
            bindable.SetBinding(property.Name, binding);
            return;
        }
        if (!property.CanWrite)
            throw Error($"The property '{property.Name}' is read-only", where);
        var converted = Convert(value, property.PropertyType, where);
        try
        {
            property.SetValue(target, converted);
        }
        catch (TargetInvocationException exception)
        {
            throw Error($"Setting {property.Name}: {exception.InnerException?.Message}", where, exception.InnerException);
        }
    }

    static object Convert(object value, Type type, XObject where)
    {
        try
        {
            return XamlValues.Convert(value, type);
        }
        catch (Exception exception)
        {
            throw Error(exception.Message, where, exception);
        }
    }

    void Wire(object target, EventInfo eventInfo, string handler, XObject where)
    {
        MethodInfo method = null;
        for (var type = root.GetType(); type != null && method == null; type = type.BaseType)
            method = type.GetMethod(handler ?? "", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
        if (method == null)
            throw Error($"No method {handler} with correct signature found on type {root.GetType().FullName}", where);
        Delegate callback;
        try
        {
            callback = Delegate.CreateDelegate(eventInfo.EventHandlerType, root, method);
        }
        catch (ArgumentException)
        {
            throw Error($"Method {handler} doesn't fit the event {eventInfo.Name}", where);
        }
        eventInfo.AddEventHandler(target, callback);
    }

    // <OnPlatform x:TypeArguments="T"><On Platform="iOS" Value="..."/></OnPlatform>: the running platform's value
    object OnPlatform(XElement element)
    {
        var type = ResolveTypeName((string)element.Attribute(XName.Get("TypeArguments", XUri)) ?? throw Error("OnPlatform needs x:TypeArguments", element), element);
        foreach (var on in element.Elements(XName.Get("On", FormsUri)))
        {
            var platforms = ((string)on.Attribute("Platform") ?? "").Split(',').Select(p => p.Trim());
            if (platforms.Contains(Device.RuntimePlatform))
                return Convert(Parse((string)on.Attribute("Value"), on, on), type, on);
        }
        var fallback = element.Attribute("Default");
        return fallback == null ? Skip : Convert(Parse(fallback.Value, element, fallback), type, element);
    }

    // ---- attribute values and markup extensions ----

    object Parse(string text, XElement context, XObject where)
    {
        if (text == null || !text.StartsWith("{"))
            return text;
        if (text.StartsWith("{}"))
            return text.Substring(2);
        var position = 0;
        return Markup(text, ref position, context, where);
    }

    object Markup(string text, ref int position, XElement context, XObject where)
    {
        position++;
        var start = position;
        while (position < text.Length && !char.IsWhiteSpace(text[position]) && text[position] != '}')
            position++;
        var name = text.Substring(start, position - start);
        var positional = new List<object>();
        var named = new Dictionary<string, object>();
        while (true)
        {
            while (position < text.Length && (char.IsWhiteSpace(text[position]) || text[position] == ','))
                position++;
            if (position >= text.Length)
                throw Error($"Unterminated markup extension {text}", where);
            if (text[position] == '}')
            {
                position++;
                break;
            }
            string key = null;
            var equals = text.IndexOfAny(new[] { '=', ',', '}', '{' }, position);
            if (equals > 0 && text[equals] == '=')
            {
                key = text.Substring(position, equals - position).Trim();
                position = equals + 1;
                while (position < text.Length && char.IsWhiteSpace(text[position]))
                    position++;
            }
            object value;
            if (position < text.Length && text[position] == '{')
            {
                value = Markup(text, ref position, context, where);
            }
            else if (position < text.Length && text[position] == '\'')
            {
                var end = text.IndexOf('\'', position + 1);
                value = text.Substring(position + 1, end - position - 1);
                position = end + 1;
            }
            else
            {
                var end = text.IndexOfAny(new[] { ',', '}' }, position);
                if (end < 0)
                    throw Error($"Unterminated markup extension {text}", where);
                value = text.Substring(position, end - position).Trim();
                position = end;
            }
            if (key == null)
                positional.Add(value);
            else
                named[key] = value;
        }
        return Evaluate(name, positional, named, context, where);
    }

    object Evaluate(string name, List<object> positional, Dictionary<string, object> named, XElement context, XObject where)
    {
        var colon = name.IndexOf(':');
        var ns = colon < 0 ? context.GetDefaultNamespace() : context.GetNamespaceOfPrefix(name.Substring(0, colon));
        if (ns == null)
            throw Error($"Undeclared xmlns prefix in {{{name}}}", where);
        var local = name.Substring(colon + 1);
        string First(string key) => (positional.FirstOrDefault() ?? (named.TryGetValue(key, out var v) ? v : null)) as string;
        if (ns.NamespaceName == XUri && local == "Static")
        {
            var member = First("Member") ?? throw Error("x:Static needs a member", where);
            var dot = member.LastIndexOf('.');
            var type = ResolveTypeName(member.Substring(0, dot), context);
            var found = type.GetMember(member.Substring(dot + 1), BindingFlags.Public | BindingFlags.Static).FirstOrDefault();
            if (found is PropertyInfo staticProperty)
                return staticProperty.GetValue(null);
            if (found is FieldInfo staticField)
                return staticField.GetValue(null);
            throw Error($"No static member {member}", where);
        }
        if (ns.NamespaceName == XUri && local == "Null")
            return null;
        if (ns.NamespaceName == FormsUri)
        {
            switch (local)
            {
                case "Binding":
                    bool? twoWay = null;
                    if (named.TryGetValue("Mode", out var mode))
                        twoWay = (string)mode == "TwoWay" ? true : (string)mode == "Default" ? (bool?)null : false;
                    foreach (var key in named.Keys.Where(k => k != "Mode" && k != "Path"))
                        throw Error($"Binding {key} is not supported here", where);
                    return new BindingExpression(First("Path"), twoWay);
                case "StaticResource":
                    var resourceKey = First("Key");
                    return Lookup(resourceKey) ?? throw Error($"StaticResource not found for key {resourceKey}", where);
                case "OnPlatform":
                    return named.TryGetValue(Device.RuntimePlatform, out var platformValue) ? platformValue
                        : named.TryGetValue("Default", out var defaultValue) ? defaultValue : Skip;
            }
        }
        var extensionType = FindType(ns + (local + "Extension")) ?? FindType(ns + local);
        if (extensionType == null || !typeof(IMarkupExtension).IsAssignableFrom(extensionType))
            throw Error($"Markup extension {name} not found", where);
        var extension = (IMarkupExtension)Activator.CreateInstance(extensionType);
        foreach (var pair in named)
        {
            var property = XamlValues.FindProperty(extensionType, pair.Key) ?? throw Error($"{extensionType.Name} has no property {pair.Key}", where);
            property.SetValue(extension, Convert(pair.Value, property.PropertyType, where));
        }
        var content = extensionType.GetCustomAttribute<ContentPropertyAttribute>(true);
        if (positional.Count > 0 && content != null)
        {
            var property = XamlValues.FindProperty(extensionType, content.Name);
            property.SetValue(extension, Convert(positional[0], property.PropertyType, where));
        }
        return extension.ProvideValue(null);
    }

    object Lookup(string key)
    {
        if (key == null)
            return null;
        for (var i = resourceScopes.Count - 1; i >= 0; i--)
            if (resourceScopes[i].TryGetValue(key, out var value))
                return value;
        var app = Application.Current;
        return app != null && app.Resources.TryGetValue(key, out var appValue) ? appValue : null;
    }
}
