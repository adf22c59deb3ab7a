// Stand-in for Xamarin.Forms (the real library can't be had here): name scopes (x:Name lookups).
using System;
using System.Collections.Generic;

namespace Xamarin.Forms.Internals;

public interface INameScope
{
    object FindByName(string name);

    void RegisterName(string name, object scopedElement);
}

public class NameScope : INameScope
{
    readonly Dictionary<string, object> names = new Dictionary<string, object>();

    public object FindByName(string name)
    {
        return names.TryGetValue(name, out var element) ? element : null;
    }

    public void RegisterName(string name, object scopedElement)
    {
        if (names.ContainsKey(name))
            throw new ArgumentException($"An element with the name \"{name}\" already exists in this NameScope");
        names[name] = scopedElement;
    }

    public static INameScope GetNameScope(BindableObject bindable) => bindable.NameScope;

    public static void SetNameScope(BindableObject bindable, INameScope value) => bindable.NameScope = value;
}
