// Stand-in for Xamarin.Forms (the real library can't be had here): name scopes (x:Name lookups) and the registrar of
// the renderers that the app exports.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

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

// the renderers of [assembly: ExportRenderer] in the assemblies loaded, for the platform to make
public static class Registrar
{
    static readonly Dictionary<Type, Type> Renderers = new Dictionary<Type, Type>();
    static readonly HashSet<Assembly> Scanned = new HashSet<Assembly>();

    // the renderer registered for the element's type, else for its nearest base type that has one; null if none
    public static Type GetRendererType(Type elementType)
    {
        lock (Renderers)
        {
            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies().Where(Scanned.Add))
            {
                try
                {
                    foreach (var export in assembly.GetCustomAttributes<ExportRendererAttribute>())
                        Renderers[export.Handler] = export.Target;
                }
                catch (Exception)
                {
                    // an assembly whose attributes can't be read exports no renderers
                }
            }
            for (var type = elementType; type != null; type = type.BaseType)
                if (Renderers.TryGetValue(type, out var renderer))
                    return renderer;
            return null;
        }
    }
}
