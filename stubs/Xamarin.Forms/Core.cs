// Stand-in for Xamarin.Forms (the real library can't be had here): bindable objects, elements, bindings,
// behaviors and name scopes. Property values live in a per-object store keyed by the property's name.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms;

public sealed class BindableProperty
{
    internal readonly string Name;
    internal readonly object DefaultValue;

    internal BindableProperty(string name, object defaultValue)
    {
        Name = name;
        DefaultValue = defaultValue;
    }
}

public abstract class BindableObject : INotifyPropertyChanged
{
    readonly Dictionary<string, object> values = new Dictionary<string, object>();
    Dictionary<string, BindingExpression> bindings;
    object context;
    bool contextSet;
    internal INameScope NameScope;

    public event PropertyChangedEventHandler PropertyChanged;

    public object BindingContext
    {
        get => context;
        set
        {
            contextSet = true;
            ApplyContext(value);
        }
    }

    public object GetValue(BindableProperty property)
    {
        return values.TryGetValue(property.Name, out var value) ? value : property.DefaultValue;
    }

    public void SetValue(BindableProperty property, object value)
    {
        SetValueCore(property.Name, value, property.DefaultValue);
    }

    internal T Get<T>(T defaultValue = default, [CallerMemberName] string name = null)
    {
        return values.TryGetValue(name, out var value) ? (T)value : defaultValue;
    }

    // the old value is what the property's getter gives (its default when unset)
    internal void Set(object value, [CallerMemberName] string name = null) => SetValueCore(name, value);

    internal void SetValueCore(string name, object value, object defaultValue = null)
    {
        var property = XamlValues.FindProperty(GetType(), name);
        var old = property != null ? property.GetValue(this) : values.TryGetValue(name, out var stored) ? stored : defaultValue;
        if (Equals(old, value))
            return;
        values[name] = value;
        // as in Xamarin.Forms, a two-way binding writes the value back to its source before the property's event
        if (bindings != null && bindings.TryGetValue(name, out var binding))
            binding.PushBack(value);
        OnValueChanged(name, old, value);
        OnPropertyChanged(name);
    }

    // back to the property's default (a binding whose source or path gives nothing)
    internal void ResetValue(string name)
    {
        if (!values.TryGetValue(name, out var old))
            return;
        values.Remove(name);
        var now = XamlValues.FindProperty(GetType(), name)?.GetValue(this);
        if (Equals(old, now))
            return;
        OnValueChanged(name, old, now);
        OnPropertyChanged(name);
    }

    // attached values (Grid.Row, NavigationPage.HasNavigationBar...): stored, no notification
    internal void SetAttached(string name, object value) => values[name] = value;

    internal T GetAttached<T>(string name, T defaultValue) => values.TryGetValue(name, out var v) ? (T)v : defaultValue;

    internal virtual void OnValueChanged(string name, object oldValue, object newValue) { }

    protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    protected virtual void OnBindingContextChanged() { }

    internal void SetBinding(string propertyName, BindingExpression binding)
    {
        bindings ??= new Dictionary<string, BindingExpression>();
        if (bindings.TryGetValue(propertyName, out var old))
            old.Detach();
        bindings[propertyName] = binding;
        binding.Attach(this, propertyName);
        binding.Apply(context);
    }

    internal void InheritContext(object value)
    {
        if (!contextSet)
            ApplyContext(value);
    }

    void ApplyContext(object value)
    {
        if (ReferenceEquals(context, value))
            return;
        context = value;
        if (bindings != null)
            foreach (var binding in bindings.Values.ToList())
                binding.Apply(value);
        PropagateContext();
        OnBindingContextChanged();
        OnPropertyChanged(nameof(BindingContext));
    }

    internal virtual void PropagateContext() { }
}

public static class BindableObjectExtensions
{
    public static void SetBinding(this BindableObject self, BindableProperty targetProperty, string path)
    {
        self.SetBinding(targetProperty.Name, new BindingExpression(path, null));
    }
}

// {Binding Path, Mode=...}: one per target property; follows the path and the sources' PropertyChanged
internal sealed class BindingExpression
{
    static readonly string[] TwoWayByDefault =
    {
        "Entry.Text", "Switch.IsToggled", "Slider.Value", "Picker.SelectedIndex", "Picker.SelectedItem",
        "TimePicker.Time", "ListView.SelectedItem"
    };

    readonly string[] path;
    bool? twoWay;
    BindableObject target;
    string property;
    object source;
    object leafOwner;
    PropertyInfo leafProperty;
    bool updating;
    readonly List<INotifyPropertyChanged> watched = new List<INotifyPropertyChanged>();

    internal BindingExpression(string path, bool? twoWay)
    {
        path = path?.Trim();
        this.path = string.IsNullOrEmpty(path) || path == "." ? new string[0] : path.Split('.');
        this.twoWay = twoWay;
    }

    internal void Attach(BindableObject target, string property)
    {
        this.target = target;
        this.property = property;
        if (twoWay == null)
        {
            twoWay = false;
            for (var type = target.GetType(); type != null; type = type.BaseType)
                if (TwoWayByDefault.Contains(type.Name + "." + property))
                    twoWay = true;
        }
    }

    internal void Detach()
    {
        foreach (var notifier in watched)
            notifier.PropertyChanged -= SourceChanged;
        watched.Clear();
    }

    internal void Apply(object newSource)
    {
        Detach();
        source = newSource;
        leafOwner = null;
        leafProperty = null;
        object value = newSource;
        var found = newSource != null;
        foreach (var name in path)
        {
            if (value == null)
            {
                found = false;
                break;
            }
            if (value is INotifyPropertyChanged notifier)
            {
                notifier.PropertyChanged += SourceChanged;
                watched.Add(notifier);
            }
            var info = value.GetType().GetProperties().FirstOrDefault(p => p.Name == name && p.GetIndexParameters().Length == 0);
            if (info == null)
            {
                found = false;
                break;
            }
            leafOwner = value;
            leafProperty = info;
            value = info.GetValue(value);
        }
        updating = true;
        try
        {
            if (found)
                XamlValues.SetProperty(target, property, value);
            else
                target.ResetValue(property);
        }
        catch (Exception)
        {
            // as in Xamarin.Forms, a value that doesn't fit leaves the target as it is
        }
        finally
        {
            updating = false;
        }
    }

    void SourceChanged(object sender, PropertyChangedEventArgs e)
    {
        if (string.IsNullOrEmpty(e.PropertyName) || path.Contains(e.PropertyName))
            Apply(source);
    }

    internal void PushBack(object value)
    {
        if (updating || twoWay != true || leafProperty == null || !leafProperty.CanWrite)
            return;
        try
        {
            leafProperty.SetValue(leafOwner, XamlValues.Convert(value, leafProperty.PropertyType));
        }
        catch (Exception) { }
    }
}

public abstract class Element : BindableObject
{
    Element parent;

    public string StyleId { get; set; }

    public Element Parent
    {
        get => parent;
        set
        {
            parent = value;
            InheritContext(value?.BindingContext);
        }
    }

    internal virtual IEnumerable<Element> LogicalChildren => Enumerable.Empty<Element>();

    internal static IEnumerable<Element> One(Element element) => element == null ? Enumerable.Empty<Element>() : new[] { element };

    internal void ReplaceChild(Element oldChild, Element newChild)
    {
        if (oldChild != null && oldChild.Parent == this)
            oldChild.Parent = null;
        if (newChild != null)
            newChild.Parent = this;
    }

    // a property holding this element's one child (Content, View): the old child leaves, the new one is adopted
    internal void SetChild(Element child, [CallerMemberName] string name = null)
    {
        ReplaceChild(Get<Element>(null, name), child);
        Set(child, name);
    }

    internal override void PropagateContext()
    {
        foreach (var child in LogicalChildren.ToList())
            child.InheritContext(BindingContext);
    }
}

// children of an element: sets their Parent, attaches behaviors
internal class ElementCollection<T> : Collection<T> where T : class
{
    readonly BindableObject owner;

    internal ElementCollection(BindableObject owner)
    {
        this.owner = owner;
    }

    // as Xamarin.Forms' ObservableWrapper: an element already in the collection is not added again
    protected override void InsertItem(int index, T item)
    {
        if (Contains(item))
            return;
        base.InsertItem(index, item);
        Adopt(item);
    }

    protected override void SetItem(int index, T item)
    {
        Release(this[index]);
        base.SetItem(index, item);
        Adopt(item);
    }

    protected override void RemoveItem(int index)
    {
        Release(this[index]);
        base.RemoveItem(index);
    }

    protected override void ClearItems()
    {
        foreach (var item in this.ToList())
            Release(item);
        base.ClearItems();
    }

    void Adopt(T item)
    {
        if (item is Element element && owner is Element parent)
            element.Parent = parent;
        if (item is Behavior behavior)
            behavior.AttachTo(owner);
    }

    void Release(T item)
    {
        if (item is Element element && element.Parent == owner)
            element.Parent = null;
        if (item is Behavior behavior)
            behavior.DetachFrom(owner);
    }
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
    protected override void OnAttachedTo(BindableObject bindable)
    {
        base.OnAttachedTo(bindable);
        OnAttachedTo((T)bindable);
    }

    protected override void OnDetachingFrom(BindableObject bindable)
    {
        OnDetachingFrom((T)bindable);
        base.OnDetachingFrom(bindable);
    }

    protected virtual void OnAttachedTo(T bindable) { }

    protected virtual void OnDetachingFrom(T bindable) { }
}

public static class NameScopeExtensions
{
    public static T FindByName<T>(this Element element, string name)
    {
        for (var current = element; current != null; current = current.Parent)
        {
            var scope = Internals.NameScope.GetNameScope(current);
            if (scope != null)
                return (T)scope.FindByName(name);
        }
        return default;
    }
}

[AttributeUsage(AttributeTargets.Class)]
public sealed class ContentPropertyAttribute : Attribute
{
    public ContentPropertyAttribute(string name)
    {
        Name = name;
    }

    public string Name { get; }
}
