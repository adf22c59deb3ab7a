// Stand-in for Xamarin.Forms (the real library can't be had here): visual elements, layouts, controls,
// lists and templates, styles, gestures and animations (animations finish at once with their end values).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;

namespace Xamarin.Forms;

public interface IAnimatable { }

public class VisualElement : Element, IAnimatable
{
    public static readonly BindableProperty IsVisibleProperty = new BindableProperty(nameof(IsVisible), true);

    public VisualElement()
    {
        Behaviors = new ElementCollection<Behavior>(this);
    }

    public bool IsVisible { get => Get(true); set => Set(value); }
    public bool IsEnabled { get => Get(true); set => Set(value); }
    public double Opacity { get => Get(1.0); set => Set(value); }
    public double WidthRequest { get => Get(-1.0); set => Set(value); }
    public double HeightRequest { get => Get(-1.0); set => Set(value); }
    public double TranslationX { get => Get<double>(); set => Set(value); }
    public double TranslationY { get => Get<double>(); set => Set(value); }
    public double Rotation { get => Get<double>(); set => Set(value); }
    public Color BackgroundColor { get => Get(Color.Default); set => Set(value); }
    public Brush Background { get => Get<Brush>(); set => Set(value); }
    public string Visual { get => Get<string>(); set => Set(value); }
    public IList<Behavior> Behaviors { get; }

    public Style Style
    {
        get => Get<Style>();
        set
        {
            Set(value);
            value?.ApplyTo(this);
        }
    }

    public bool Focus() => IsVisible && IsEnabled;
}

public class View : VisualElement
{
    public View()
    {
        GestureRecognizers = new ElementCollection<GestureRecognizer>(this);
    }

    public LayoutOptions HorizontalOptions { get => Get(LayoutOptions.Fill); set => Set(value); }
    public LayoutOptions VerticalOptions { get => Get(LayoutOptions.Fill); set => Set(value); }
    public Thickness Margin { get => Get<Thickness>(); set => Set(value); }
    public IList<GestureRecognizer> GestureRecognizers { get; }
}

public abstract class GestureRecognizer : Element { }

public sealed class TapGestureRecognizer : GestureRecognizer
{
    public ICommand Command { get => Get<ICommand>(); set => Set(value); }
    public object CommandParameter { get => Get<object>(); set => Set(value); }

    public event EventHandler Tapped;

    internal void SendTapped(View view)
    {
        Tapped?.Invoke(view, EventArgs.Empty);
        if (Command != null && Command.CanExecute(CommandParameter))
            Command.Execute(CommandParameter);
    }
}

public abstract class Layout : View
{
    public Thickness Padding { get => Get<Thickness>(); set => Set(value); }
}

[ContentProperty(nameof(Children))]
public class StackLayout : Layout
{
    public StackLayout()
    {
        Children = new ElementCollection<View>(this);
    }

    public StackOrientation Orientation { get => Get<StackOrientation>(); set => Set(value); }
    public double Spacing { get => Get(6.0); set => Set(value); }
    public IList<View> Children { get; }

    internal override IEnumerable<Element> LogicalChildren => Children;
}

[ContentProperty(nameof(Children))]
public class Grid : Layout
{
    public Grid()
    {
        Children = new GridList(this);
    }

    public double RowSpacing { get => Get(6.0); set => Set(value); }
    public double ColumnSpacing { get => Get(6.0); set => Set(value); }
    public IList<RowDefinition> RowDefinitions { get; } = new List<RowDefinition>();
    public IList<ColumnDefinition> ColumnDefinitions { get; } = new List<ColumnDefinition>();
    public IGridList<View> Children { get; }

    // the screen reads a grid row by row
    internal override IEnumerable<Element> LogicalChildren => Children.OrderBy(c => c.GetAttached("Grid.Row", 0)).ThenBy(c => c.GetAttached("Grid.Column", 0));

    public static void SetRow(BindableObject bindable, int value) => bindable.SetAttached("Grid.Row", value);

    public static void SetColumn(BindableObject bindable, int value) => bindable.SetAttached("Grid.Column", value);

    public static void SetRowSpan(BindableObject bindable, int value) => bindable.SetAttached("Grid.RowSpan", value);

    public static void SetColumnSpan(BindableObject bindable, int value) => bindable.SetAttached("Grid.ColumnSpan", value);

    public interface IGridList<T> : IList<T> where T : View
    {
        void Add(View view, int left, int top);
    }

    sealed class GridList : ElementCollection<View>, IGridList<View>
    {
        internal GridList(Grid owner) : base(owner) { }

        public void Add(View view, int left, int top)
        {
            SetColumn(view, left);
            SetRow(view, top);
            Add(view);
        }
    }
}

public sealed class RowDefinition
{
    public GridLength Height { get; set; } = GridLength.Star;
}

public sealed class ColumnDefinition
{
    public GridLength Width { get; set; } = GridLength.Star;
}

[ContentProperty(nameof(Content))]
public class ScrollView : Layout
{
    public View Content
    {
        get => Get<View>();
        set => SetChild(value);
    }

    internal override IEnumerable<Element> LogicalChildren => One(Content);
}

[ContentProperty(nameof(Content))]
public class Frame : Layout
{
    public View Content
    {
        get => Get<View>();
        set => SetChild(value);
    }

    public float CornerRadius { get => Get(-1f); set => Set(value); }
    public bool HasShadow { get => Get(true); set => Set(value); }

    internal override IEnumerable<Element> LogicalChildren => One(Content);
}

[ContentProperty(nameof(Text))]
public class Label : View
{
    public string Text { get => Get<string>(); set => Set(value); }
    public Color TextColor { get => Get(Color.Default); set => Set(value); }
    public double FontSize { get => Get<double>(); set => Set(value); }
    public FontAttributes FontAttributes { get => Get<FontAttributes>(); set => Set(value); }
    public TextAlignment HorizontalTextAlignment { get => Get<TextAlignment>(); set => Set(value); }
    public TextAlignment VerticalTextAlignment { get => Get<TextAlignment>(); set => Set(value); }
    public LineBreakMode LineBreakMode { get => Get(LineBreakMode.WordWrap); set => Set(value); }
    public Thickness Padding { get => Get<Thickness>(); set => Set(value); }
}

public class Button : View
{
    public string Text { get => Get<string>(); set => Set(value); }
    public Color TextColor { get => Get(Color.Default); set => Set(value); }
    public double FontSize { get => Get<double>(); set => Set(value); }
    public FontAttributes FontAttributes { get => Get<FontAttributes>(); set => Set(value); }
    public int CornerRadius { get => Get(-1); set => Set(value); }
    public Color BorderColor { get => Get(Color.Default); set => Set(value); }
    public double BorderWidth { get => Get(-1.0); set => Set(value); }
    public Thickness Padding { get => Get<Thickness>(); set => Set(value); }
    public ImageSource ImageSource { get => Get<ImageSource>(); set => Set(value); }
    public ICommand Command { get => Get<ICommand>(); set => Set(value); }
    public object CommandParameter { get => Get<object>(); set => Set(value); }

    public event EventHandler Clicked;

    internal void SendClicked()
    {
        Clicked?.Invoke(this, EventArgs.Empty);
        if (Command != null && Command.CanExecute(CommandParameter))
            Command.Execute(CommandParameter);
    }
}

public class ImageButton : View
{
    public ImageSource Source { get => Get<ImageSource>(); set => Set(value); }

    public event EventHandler Clicked;

    internal void SendClicked() => Clicked?.Invoke(this, EventArgs.Empty);
}

public class Image : View
{
    public ImageSource Source { get => Get<ImageSource>(); set => Set(value); }
    public Aspect Aspect { get => Get<Aspect>(); set => Set(value); }
}

public class BoxView : View
{
    public CornerRadius CornerRadius { get => Get<CornerRadius>(); set => Set(value); }
}

public class ActivityIndicator : View
{
    public bool IsRunning { get => Get<bool>(); set => Set(value); }
}

public class Entry : View
{
    public string Text { get => Get<string>(); set => Set(value); }
    public Color TextColor { get => Get(Color.Default); set => Set(value); }
    public string Placeholder { get => Get<string>(); set => Set(value); }
    public int MaxLength { get => Get(int.MaxValue); set => Set(value); }
    public bool IsPassword { get => Get<bool>(); set => Set(value); }
    public Keyboard Keyboard { get => Get(Keyboard.Default); set => Set(value); }
    public object ReturnCommandParameter { get => Get<object>(); set => Set(value); }

    public event EventHandler<TextChangedEventArgs> TextChanged;
    public event EventHandler Completed;

    internal void SendCompleted() => Completed?.Invoke(this, EventArgs.Empty);

    internal override void OnValueChanged(string name, object oldValue, object newValue)
    {
        if (name == nameof(Text))
            TextChanged?.Invoke(this, new TextChangedEventArgs((string)oldValue, (string)newValue));
    }
}

public class Switch : View
{
    public bool IsToggled { get => Get<bool>(); set => Set(value); }

    public event EventHandler<ToggledEventArgs> Toggled;

    internal override void OnValueChanged(string name, object oldValue, object newValue)
    {
        if (name == nameof(IsToggled))
            Toggled?.Invoke(this, new ToggledEventArgs((bool)newValue));
    }
}

public class Slider : View
{
    public double Minimum { get => Get<double>(); set => Set(value); }
    public double Maximum { get => Get(1.0); set => Set(value); }
    public double Value { get => Get<double>(); set => Set(Math.Max(Minimum, Math.Min(Maximum, value))); }

    public event EventHandler<ValueChangedEventArgs> ValueChanged;

    internal override void OnValueChanged(string name, object oldValue, object newValue)
    {
        if (name == nameof(Value))
            ValueChanged?.Invoke(this, new ValueChangedEventArgs((double)oldValue, (double)newValue));
    }
}

public class TimePicker : View
{
    public TimeSpan Time { get => Get<TimeSpan>(); set => Set(value); }
}

public class Picker : View
{
    public string Title { get => Get<string>(); set => Set(value); }
    public IList ItemsSource { get => Get<IList>(); set => Set(value); }
    public IList<string> Items { get; } = new List<string>();
    public int SelectedIndex { get => Get(-1); set => Set(value); }
    public object SelectedItem { get => Get<object>(); set => Set(value); }

    public event EventHandler SelectedIndexChanged;

    internal IList Choices => ItemsSource ?? (IList)Items;

    internal override void OnValueChanged(string name, object oldValue, object newValue)
    {
        var count = Choices.Count;
        if (name == nameof(ItemsSource))
        {
            SelectedIndex = Math.Max(-1, Math.Min(SelectedIndex, count - 1));
            SetValueCore(nameof(SelectedItem), SelectedIndex >= 0 ? Choices[SelectedIndex] : null, null);
        }
        else if (name == nameof(SelectedIndex))
        {
            var index = (int)newValue;
            SelectedItem = index >= 0 && index < count ? Choices[index] : null;
            SelectedIndexChanged?.Invoke(this, EventArgs.Empty);
        }
        else if (name == nameof(SelectedItem))
        {
            SelectedIndex = Choices.IndexOf(newValue);
        }
    }
}

public abstract class WebViewSource
{
    public static implicit operator WebViewSource(string url) => new UrlWebViewSource { Url = url };
}

public class UrlWebViewSource : WebViewSource
{
    public string Url { get; set; }

    public override string ToString() => Url;
}

public class WebView : View
{
    public WebViewSource Source { get => Get<WebViewSource>(); set => Set(value); }

    public event EventHandler<WebNavigatingEventArgs> Navigating;
    public event EventHandler<WebNavigatedEventArgs> Navigated;

    // no page is loaded here and no script runs
    public Task<string> EvaluateJavaScriptAsync(string script) => Task.FromResult<string>(null);

    internal override void OnValueChanged(string name, object oldValue, object newValue)
    {
        if (name != nameof(Source) || newValue == null)
            return;
        Device.BeginInvokeOnMainThread(() =>
        {
            Navigating?.Invoke(this, new WebNavigatingEventArgs());
            Navigated?.Invoke(this, new WebNavigatedEventArgs());
        });
    }
}

public sealed class ToolbarItem : Element
{
    public string Text { get => Get<string>(); set => Set(value); }
    public ImageSource IconImageSource { get => Get<ImageSource>(); set => Set(value); }

    public event EventHandler Clicked;

    internal void SendClicked() => Clicked?.Invoke(this, EventArgs.Empty);
}

public class DataTemplate
{
    readonly Func<object> factory;

    internal DataTemplate() { }

    internal DataTemplate(Func<object> factory)
    {
        this.factory = factory;
    }

    public DataTemplate(Type type)
    {
        factory = () => Activator.CreateInstance(type);
    }

    internal object CreateContent() => factory();
}

public abstract class DataTemplateSelector : DataTemplate
{
    protected DataTemplateSelector() { }

    protected abstract DataTemplate OnSelectTemplate(object item, BindableObject container);

    internal DataTemplate Select(object item, BindableObject container) => OnSelectTemplate(item, container);
}

[ContentProperty(nameof(View))]
public class ViewCell : Element
{
    public View View
    {
        get => Get<View>();
        set => SetChild(value);
    }

    internal override IEnumerable<Element> LogicalChildren => One(View);
}

public class ListView : View
{
    List<(object Item, Element Row)> rows;
    bool rowsPosted;

    public IEnumerable ItemsSource { get => Get<IEnumerable>(); set => Set(value); }
    public DataTemplate ItemTemplate { get => Get<DataTemplate>(); set => Set(value); }
    public object SelectedItem { get => Get<object>(); set => Set(value); }
    public bool HasUnevenRows { get => Get<bool>(); set => Set(value); }
    public Color SeparatorColor { get => Get(Color.Default); set => Set(value); }

    public event EventHandler<ItemTappedEventArgs> ItemTapped;

    internal override void OnValueChanged(string name, object oldValue, object newValue)
    {
        if (name == nameof(ItemsSource))
        {
            if (oldValue is INotifyCollectionChanged oldCollection)
                oldCollection.CollectionChanged -= ItemsChanged;
            if (newValue is INotifyCollectionChanged newCollection)
                newCollection.CollectionChanged += ItemsChanged;
        }
        if (name == nameof(ItemsSource) || name == nameof(ItemTemplate))
            MakeRows();
    }

    void ItemsChanged(object sender, NotifyCollectionChangedEventArgs e) => MakeRows();

    // the rows as the screen shows them: each item through ItemTemplate (a cell whose BindingContext is the item),
    // made on the UI thread once the items have changed, so that the screen waits for what their bindings start
    internal List<(object Item, Element Row)> Rows => rows ?? new List<(object, Element)>();

    void MakeRows()
    {
        if (rowsPosted)
            return;
        rowsPosted = true;
        Device.BeginInvokeOnMainThread(() =>
        {
            rowsPosted = false;
            rows = new List<(object, Element)>();
            foreach (var item in ItemsSource ?? new object[0])
            {
                var template = ItemTemplate is DataTemplateSelector selector ? selector.Select(item, this) : ItemTemplate;
                var row = template?.CreateContent() as Element;
                if (row != null)
                {
                    row.Parent = this;
                    row.BindingContext = item;
                }
                rows.Add((item, row));
            }
        });
    }

    internal override IEnumerable<Element> LogicalChildren => Rows.Where(r => r.Row != null).Select(r => r.Row);

    internal void TapItem(int index)
    {
        var item = Rows[index].Item;
        SelectedItem = item;
        ItemTapped?.Invoke(this, new ItemTappedEventArgs(null, item));
    }
}

[ContentProperty(nameof(Setters))]
public sealed class Style
{
    internal Style() { }

    public Style(Type targetType)
    {
        TargetType = targetType;
    }

    public Type TargetType { get; internal set; }
    public Style BasedOn { get; set; }
    public IList<Setter> Setters { get; } = new List<Setter>();

    internal void ApplyTo(BindableObject target)
    {
        BasedOn?.ApplyTo(target);
        foreach (var setter in Setters)
            XamlValues.SetProperty(target, setter.Property.Name, setter.Value);
    }
}

[ContentProperty(nameof(Value))]
public sealed class Setter
{
    public BindableProperty Property { get; set; }
    public object Value { get; set; }
}

public class ResourceDictionary : Dictionary<string, object> { }

public class Animation
{
    readonly Action<double> callback;
    readonly double start;
    readonly double end;

    public Animation(Action<double> callback, double start = 0, double end = 1)
    {
        this.callback = callback;
        this.start = start;
        this.end = end;
    }

    // runs at once: the callback sees the start and then the end value
    public void Commit(IAnimatable owner, string name, uint rate = 16, uint length = 250, Easing easing = null,
        Action<double, bool> finished = null, Func<bool> repeat = null)
    {
        callback(start);
        callback(end);
        finished?.Invoke(end, false);
    }
}

public static class ViewExtensions
{
    public static Task<bool> FadeTo(this VisualElement view, double opacity, uint length = 250, Easing easing = null)
    {
        view.Opacity = opacity;
        return Task.FromResult(false);
    }

    public static Task<bool> TranslateTo(this VisualElement view, double x, double y, uint length = 250, Easing easing = null)
    {
        view.TranslationX = x;
        view.TranslationY = y;
        return Task.FromResult(false);
    }

    public static Task<bool> RotateTo(this VisualElement view, double rotation, uint length = 250, Easing easing = null)
    {
        view.Rotation = rotation;
        return Task.FromResult(false);
    }
}
