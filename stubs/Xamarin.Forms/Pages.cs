// Stand-in for Xamarin.Forms (the real library can't be had here): pages, navigation stacks, alerts,
// Application, Device, DependencyService and the assembly attributes the Android head uses.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;

namespace Xamarin.Forms;

public interface INavigation
{
    Task PushAsync(Page page);

    Task<Page> PopAsync();

    Task PopToRootAsync();

    Task PopToRootAsync(bool animated);

    Task PushModalAsync(Page page);

    Task<Page> PopModalAsync();

    void RemovePage(Page page);
}

public class Page : VisualElement
{
    public Page()
    {
        ToolbarItems = new ElementCollection<ToolbarItem>(this);
        Navigation = new PageNavigation(this);
    }

    public string Title { get => Get<string>(); set => Set(value); }
    public IList<ToolbarItem> ToolbarItems { get; }
    public INavigation Navigation { get; }

    public event EventHandler Appearing;

    public Task DisplayAlert(string title, string message, string cancel)
    {
        return ConsoleScreen.Alert(title, message, null, cancel);
    }

    public Task<bool> DisplayAlert(string title, string message, string accept, string cancel)
    {
        return ConsoleScreen.Alert(title, message, accept, cancel);
    }

    protected virtual void OnAppearing() { }

    protected virtual void OnDisappearing() { }

    protected virtual bool OnBackButtonPressed() => false;

    internal void SendAppearing()
    {
        OnAppearing();
        Appearing?.Invoke(this, EventArgs.Empty);
    }

    internal void SendDisappearing() => OnDisappearing();

    internal bool SendBackButtonPressed() => OnBackButtonPressed();

    internal override IEnumerable<Element> LogicalChildren => ToolbarItems;
}

[ContentProperty(nameof(Content))]
public class ContentPage : Page
{
    public View Content
    {
        get => Get<View>();
        set => SetChild(value);
    }

    internal override IEnumerable<Element> LogicalChildren => base.LogicalChildren.Concat(One(Content));
}

[ContentProperty(nameof(Children))]
public class TabbedPage : Page
{
    public TabbedPage()
    {
        Children = new ElementCollection<Page>(this);
    }

    public IList<Page> Children { get; }

    public Page CurrentPage
    {
        get => Get<Page>() ?? Children.FirstOrDefault();
        set
        {
            Set(value);
            Application.NavigationChanged();
        }
    }

    internal override IEnumerable<Element> LogicalChildren => base.LogicalChildren.Concat(Children);
}

public class NavigationPage : Page
{
    internal readonly List<Page> Stack = new List<Page>();

    public NavigationPage(Page root)
    {
        Push(root);
    }

    public Page CurrentPage => Stack.LastOrDefault();
    public Color BarTextColor { get => Get(Color.Default); set => Set(value); }

    public static void SetHasNavigationBar(BindableObject page, bool value) => page.SetAttached("NavigationPage.HasNavigationBar", value);

    public static void SetHasBackButton(Page page, bool value) => page.SetAttached("NavigationPage.HasBackButton", value);

    internal static bool HasNavigationBar(BindableObject page) => page.GetAttached("NavigationPage.HasNavigationBar", true);

    internal override IEnumerable<Element> LogicalChildren => base.LogicalChildren.Concat(Stack);

    internal void Push(Page page)
    {
        Stack.Add(page);
        page.Parent = this;
        Changed();
    }

    internal Page Pop()
    {
        if (Stack.Count < 2)
            return null;
        var page = Stack[Stack.Count - 1];
        Stack.RemoveAt(Stack.Count - 1);
        Changed();
        return page;
    }

    internal void PopToRoot()
    {
        Stack.RemoveRange(1, Stack.Count - 1);
        Changed();
    }

    internal void Remove(Page page)
    {
        if (page == CurrentPage && Stack.Count == 1)
            throw new InvalidOperationException("Cannot remove root page when it is also the currently displayed page.");
        if (page == CurrentPage)
        {
            Pop();
            return;
        }
        if (!Stack.Remove(page))
            throw new ArgumentException("Page to remove must be contained on this Navigation Page");
        Changed();
    }

    void Changed()
    {
        OnPropertyChanged(nameof(CurrentPage));
        Application.NavigationChanged();
    }
}

// a page's Navigation: the NavigationPage that holds it (or held it last), and the application's modal stack
sealed class PageNavigation : INavigation
{
    readonly Page owner;
    NavigationPage lastHost;

    internal PageNavigation(Page owner)
    {
        this.owner = owner;
    }

    NavigationPage Host(string operation)
    {
        for (Element element = owner; element != null; element = element.Parent)
            if (element is NavigationPage host)
                return lastHost = host;
        return lastHost ?? throw new InvalidOperationException($"{operation} is not supported globally on Android, please use a NavigationPage.");
    }

    static Application App => Application.Current ?? throw new InvalidOperationException("No application is running");

    public Task PushAsync(Page page)
    {
        Host("PushAsync").Push(page);
        return Task.CompletedTask;
    }

    public Task<Page> PopAsync() => Task.FromResult(Host("PopAsync").Pop());

    public Task PopToRootAsync() => PopToRootAsync(true);

    public Task PopToRootAsync(bool animated)
    {
        Host("PopToRootAsync").PopToRoot();
        return Task.CompletedTask;
    }

    public Task PushModalAsync(Page page)
    {
        App.Modals.Add(page);
        page.Parent = App;
        Application.NavigationChanged();
        return Task.CompletedTask;
    }

    public Task<Page> PopModalAsync()
    {
        var modals = App.Modals;
        if (modals.Count == 0)
            throw new InvalidOperationException("PopModalAsync failed because modal stack is currently empty.");
        var page = modals[modals.Count - 1];
        modals.RemoveAt(modals.Count - 1);
        Application.NavigationChanged();
        return Task.FromResult(page);
    }

    public void RemovePage(Page page) => Host("RemovePage").Remove(page);
}

public class Application : Element
{
    Page mainPage;
    ResourceDictionary resources;
    Page shown;
    bool updatePosted;
    internal readonly List<Page> Modals = new List<Page>();

    public Application()
    {
        Current = this;
    }

    public static Application Current { get; set; }

    public Page MainPage
    {
        get => mainPage;
        set
        {
            ReplaceChild(mainPage, value);
            mainPage = value;
            Modals.Clear();
            NavigationChanged();
        }
    }

    public ResourceDictionary Resources
    {
        get => resources ??= new ResourceDictionary();
        set => resources = value;
    }

    internal Page TopPage => Modals.LastOrDefault() ?? mainPage;

    internal override IEnumerable<Element> LogicalChildren => One(mainPage).Concat(Modals);

    internal static Page Leaf(Page page)
    {
        while (true)
        {
            if (page is NavigationPage navigation && navigation.CurrentPage != null)
                page = navigation.CurrentPage;
            else if (page is TabbedPage tabbed && tabbed.CurrentPage != null)
                page = tabbed.CurrentPage;
            else
                return page;
        }
    }

    // the page on top changed: it appears (and the one before disappears) once the UI thread is free
    internal static void NavigationChanged()
    {
        var app = Current;
        if (app == null || app.updatePosted)
            return;
        app.updatePosted = true;
        Device.BeginInvokeOnMainThread(() =>
        {
            app.updatePosted = false;
            var top = Leaf(app.TopPage);
            if (top == app.shown || app != Current)
                return;
            var old = app.shown;
            app.shown = top;
            old?.SendDisappearing();
            top?.SendAppearing();
        });
    }
}

public static class Device
{
    public const string Android = "Android";
    public const string iOS = "iOS";

    public static string RuntimePlatform { get; set; } = Android;
    public static TargetIdiom Idiom { get; internal set; } = TargetIdiom.Phone;

    public static void BeginInvokeOnMainThread(Action action) => UiContext.Instance.Post(_ => action(), null);

    public static Task InvokeOnMainThreadAsync(Func<Task> funcTask)
    {
        var done = new TaskCompletionSource<object>();
        BeginInvokeOnMainThread(async () =>
        {
            try
            {
                await funcTask();
                done.SetResult(null);
            }
            catch (Exception exception)
            {
                done.SetException(exception);
            }
        });
        return done.Task;
    }

    // ticks come on the UI thread; the timer goes on while the callback returns true
    public static void StartTimer(TimeSpan interval, Func<bool> callback) => UiContext.Instance.StartTimer(interval, callback);

    public static double GetNamedSize(NamedSize size, Type targetElementType)
    {
        switch (size)
        {
            case NamedSize.Medium: return 17;
            case NamedSize.Large: return 22;
            default: return 14;
        }
    }
}

public static class DependencyService
{
    static readonly object Gate = new object();
    static readonly Dictionary<Type, Type> Implementations = new Dictionary<Type, Type>();
    static readonly Dictionary<Type, object> Instances = new Dictionary<Type, object>();
    static readonly HashSet<Assembly> Scanned = new HashSet<Assembly>();

    // one shared instance per type asked for; implementations come from Register or from [assembly: Dependency]
    public static T Get<T>() where T : class
    {
        lock (Gate)
        {
            if (Instances.TryGetValue(typeof(T), out var instance))
                return (T)instance;
            if (!Implementations.ContainsKey(typeof(T)))
                Scan();
            if (!Implementations.TryGetValue(typeof(T), out var implementation))
                return null;
            instance = Activator.CreateInstance(implementation, true);
            Instances[typeof(T)] = instance;
            return (T)instance;
        }
    }

    public static void Register<T>() where T : class
    {
        lock (Gate)
            Add(typeof(T), true);
    }

    public static void Register<T, TImpl>() where T : class where TImpl : class, T
    {
        lock (Gate)
        {
            Implementations[typeof(T)] = typeof(TImpl);
            Instances.Remove(typeof(T));
        }
    }

    internal static void Reset()
    {
        lock (Gate)
        {
            Implementations.Clear();
            Instances.Clear();
            Scanned.Clear();
        }
    }

    static void Add(Type implementation, bool replace)
    {
        foreach (var type in implementation.GetInterfaces().Append(implementation))
        {
            if (replace)
            {
                Implementations[type] = implementation;
                Instances.Remove(type);
            }
            else
            {
                Implementations.TryAdd(type, implementation);
            }
        }
    }

    static void Scan()
    {
        foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
        {
            if (!Scanned.Add(assembly))
                continue;
            try
            {
                foreach (var attribute in assembly.GetCustomAttributes<DependencyAttribute>())
                    Add(attribute.Implementor, false);
            }
            catch (Exception)
            {
                // an assembly whose attributes can't be read holds no dependencies
            }
        }
    }
}

[AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
public sealed class DependencyAttribute : Attribute
{
    public DependencyAttribute(Type implementorType)
    {
        Implementor = implementorType;
    }

    internal Type Implementor { get; }
}

// the renderer (target) that the platform makes for elements of a type (handler), read by Internals.Registrar
[AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
public sealed class ExportRendererAttribute : Attribute
{
    public ExportRendererAttribute(Type handler, Type target)
    {
        Handler = handler;
        Target = target;
    }

    internal Type Handler { get; }
    internal Type Target { get; }
}
