// Stand-in for Xamarin.Forms (the real library can't be had here): value types, enums, image sources,
// commands, event args, and the string-to-value conversions that XAML and bindings use.
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Windows.Input;

namespace Xamarin.Forms;

public struct Color
{
    readonly bool isDefault;

    Color(double r, double g, double b, double a, bool isDefault = false)
    {
        R = r;
        G = g;
        B = b;
        A = a;
        this.isDefault = isDefault;
    }

    public double R { get; }
    public double G { get; }
    public double B { get; }
    public double A { get; }

    public static Color Default => new Color(-1, -1, -1, -1, true);
    public static readonly Color Transparent = new Color(1, 1, 1, 0);
    public static readonly Color White = new Color(1, 1, 1, 1);
    public static readonly Color Black = new Color(0, 0, 0, 1);
    public static readonly Color Red = new Color(1, 0, 0, 1);

    public static Color FromHex(string hex)
    {
        hex = (hex ?? "").Trim().TrimStart('#');
        if (hex.Length == 3 || hex.Length == 4)
            hex = string.Concat(hex.Select(c => new string(c, 2)));
        if ((hex.Length != 6 && hex.Length != 8) || !uint.TryParse(hex, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var v))
            return Default;
        if (hex.Length == 6)
            v |= 0xFF000000;
        return new Color(((v >> 16) & 255) / 255.0, ((v >> 8) & 255) / 255.0, (v & 255) / 255.0, (v >> 24) / 255.0);
    }

    internal static Color Parse(string text)
    {
        text = text.Trim();
        if (text.StartsWith("#"))
            return FromHex(text);
        var member = typeof(Color).GetMember(text, BindingFlags.Public | BindingFlags.Static | BindingFlags.IgnoreCase).FirstOrDefault();
        if (member is FieldInfo field)
            return (Color)field.GetValue(null);
        if (member is PropertyInfo property)
            return (Color)property.GetValue(null);
        var known = System.Drawing.Color.FromName(text);
        if (!known.IsKnownColor)
            throw new FormatException($"Cannot convert \"{text}\" into Xamarin.Forms.Color");
        return new Color(known.R / 255.0, known.G / 255.0, known.B / 255.0, known.A / 255.0);
    }

    public static bool operator ==(Color a, Color b) => a.Equals(b);

    public static bool operator !=(Color a, Color b) => !a.Equals(b);

    public static implicit operator System.Drawing.Color(Color color)
    {
        if (color.isDefault)
            return System.Drawing.Color.Empty;
        return System.Drawing.Color.FromArgb((int)(color.A * 255), (int)(color.R * 255), (int)(color.G * 255), (int)(color.B * 255));
    }

    public override bool Equals(object obj)
    {
        return obj is Color other && other.isDefault == isDefault && other.R == R && other.G == G && other.B == B && other.A == A;
    }

    public override int GetHashCode() => HashCode.Combine(R, G, B, A, isDefault);
}

public struct Thickness
{
    public Thickness(double uniformSize) : this(uniformSize, uniformSize, uniformSize, uniformSize) { }

    public Thickness(double horizontalSize, double verticalSize) : this(horizontalSize, verticalSize, horizontalSize, verticalSize) { }

    public Thickness(double left, double top, double right, double bottom)
    {
        Left = left;
        Top = top;
        Right = right;
        Bottom = bottom;
    }

    public double Left { get; set; }
    public double Top { get; set; }
    public double Right { get; set; }
    public double Bottom { get; set; }

    public static implicit operator Thickness(double uniformSize) => new Thickness(uniformSize);

    internal static Thickness Parse(string text)
    {
        var parts = text.Split(',').Select(p => double.Parse(p, CultureInfo.InvariantCulture)).ToArray();
        switch (parts.Length)
        {
            case 1: return new Thickness(parts[0]);
            case 2: return new Thickness(parts[0], parts[1]);
            case 4: return new Thickness(parts[0], parts[1], parts[2], parts[3]);
            default: throw new FormatException($"Cannot convert \"{text}\" into Xamarin.Forms.Thickness");
        }
    }
}

public struct CornerRadius
{
    readonly double radius;

    public CornerRadius(double uniformRadius)
    {
        radius = uniformRadius;
    }

    public static implicit operator CornerRadius(double uniformRadius) => new CornerRadius(uniformRadius);
}

public enum GridUnitType { Absolute, Star, Auto }

public struct GridLength
{
    public GridLength(double value) : this(value, GridUnitType.Absolute) { }

    public GridLength(double value, GridUnitType type)
    {
        Value = value;
        GridUnitType = type;
    }

    public double Value { get; }
    public GridUnitType GridUnitType { get; }

    public static GridLength Auto => new GridLength(1, GridUnitType.Auto);
    public static GridLength Star => new GridLength(1, GridUnitType.Star);

    public static implicit operator GridLength(double absoluteValue) => new GridLength(absoluteValue);

    internal static GridLength Parse(string text)
    {
        text = text.Trim();
        if (text.Equals("Auto", StringComparison.OrdinalIgnoreCase))
            return Auto;
        if (text.EndsWith("*"))
            return new GridLength(text.Length == 1 ? 1 : double.Parse(text.TrimEnd('*'), CultureInfo.InvariantCulture), GridUnitType.Star);
        return new GridLength(double.Parse(text, CultureInfo.InvariantCulture));
    }
}

public struct LayoutOptions
{
    public static readonly LayoutOptions Start, Center, End, Fill, StartAndExpand, CenterAndExpand, EndAndExpand, FillAndExpand;
}

public enum TextAlignment { Start, Center, End }

public enum StackOrientation { Vertical, Horizontal }

[Flags]
public enum FontAttributes { None = 0, Bold = 1, Italic = 2 }

public enum Aspect { AspectFit, AspectFill }

public enum LineBreakMode { NoWrap, WordWrap }

public enum NamedSize { Default, Small, Medium, Large }

public enum TargetIdiom { Unsupported, Phone, Tablet }

public sealed class Keyboard
{
    Keyboard() { }

    public static Keyboard Default { get; } = new Keyboard();
    public static Keyboard Email { get; } = new Keyboard();
    public static Keyboard Numeric { get; } = new Keyboard();
    public static Keyboard Telephone { get; } = new Keyboard();
}

public sealed class Easing
{
    Easing() { }

    public static readonly Easing CubicIn = new Easing();
    public static readonly Easing BounceOut = new Easing();
    public static readonly Easing SinIn = new Easing();
}

public abstract class Brush { }

public class SolidColorBrush : Brush
{
    public SolidColorBrush() { }

    public SolidColorBrush(Color color)
    {
        Color = color;
    }

    public Color Color { get; set; }
}

public abstract class ImageSource : Element
{
    public static ImageSource FromFile(string file) => new FileImageSource { File = file };

    public static implicit operator ImageSource(string source) => source == null ? null : FromFile(source);
}

public sealed class FileImageSource : ImageSource
{
    public static readonly BindableProperty FileProperty = new BindableProperty(nameof(File), null);

    public string File
    {
        get => (string)GetValue(FileProperty);
        set => SetValue(FileProperty, value);
    }

    public override string ToString() => File;
}

public sealed class Command : ICommand
{
    readonly Action<object> execute;

    public Command(Action execute)
    {
        this.execute = _ => execute();
    }

    public Command(Action<object> execute)
    {
        this.execute = execute;
    }

    public event EventHandler CanExecuteChanged
    {
        add { }
        remove { }
    }

    public bool CanExecute(object parameter) => true;

    public void Execute(object parameter) => execute(parameter);
}

public class ToggledEventArgs : EventArgs
{
    public ToggledEventArgs(bool value)
    {
        Value = value;
    }

    public bool Value { get; }
}

public class TextChangedEventArgs : EventArgs
{
    public TextChangedEventArgs(string oldTextValue, string newTextValue)
    {
        NewTextValue = newTextValue;
    }

    public string NewTextValue { get; }
}

public class ValueChangedEventArgs : EventArgs
{
    public ValueChangedEventArgs(double oldValue, double newValue)
    {
        NewValue = newValue;
    }

    public double NewValue { get; }
}

public class ItemTappedEventArgs : EventArgs
{
    public ItemTappedEventArgs(object group, object item)
    {
        Item = item;
    }

    public object Item { get; }
}

public class WebNavigatingEventArgs : EventArgs
{
    internal WebNavigatingEventArgs() { }
}

public class WebNavigatedEventArgs : EventArgs
{
    internal WebNavigatedEventArgs() { }
}

// conversions used by the XAML loader and by bindings
internal static class XamlValues
{
    internal static PropertyInfo FindProperty(Type type, string name)
    {
        for (; type != null; type = type.BaseType)
        {
            var property = type.GetProperty(name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly);
            if (property != null && property.GetIndexParameters().Length == 0)
                return property;
        }
        return null;
    }

    internal static void SetProperty(object target, string name, object value)
    {
        var property = FindProperty(target.GetType(), name);
        if (property != null && property.CanWrite)
            property.SetValue(target, Convert(value, property.PropertyType));
        else if (target is BindableObject bindable && property == null)
            bindable.SetValueCore(name, value, null);
        else
            throw new InvalidOperationException($"Property {name} of {target.GetType().Name} can't be set");
    }

    internal static object Convert(object value, Type type)
    {
        if (type == typeof(object))
            return value;
        var underlying = Nullable.GetUnderlyingType(type);
        if (value == null)
            return type.IsValueType && underlying == null ? Activator.CreateInstance(type) : null;
        if (type.IsInstanceOfType(value))
            return value;
        type = underlying ?? type;
        if (value is string text)
            return FromString(text, type);
        if (type == typeof(string))
            return System.Convert.ToString(value, CultureInfo.CurrentCulture);
        if (value is Color color && typeof(Brush).IsAssignableFrom(type))
            return new SolidColorBrush(color);
        var implicitOperator = FindImplicit(value.GetType(), type);
        if (implicitOperator != null)
            return implicitOperator.Invoke(null, new[] { value });
        if (value is IConvertible && (type.IsPrimitive || type == typeof(decimal)))
            return System.Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
        if (value is IConvertible && type.IsEnum)
            return Enum.ToObject(type, value);
        throw new InvalidCastException($"Cannot convert {value.GetType().Name} to {type.Name}");
    }

    static MethodInfo FindImplicit(Type from, Type to)
    {
        return to.GetMethods(BindingFlags.Public | BindingFlags.Static).Concat(from.GetMethods(BindingFlags.Public | BindingFlags.Static))
            .FirstOrDefault(m => m.Name == "op_Implicit" && m.ReturnType == to && m.GetParameters()[0].ParameterType.IsAssignableFrom(from));
    }

    internal static object FromString(string text, Type type)
    {
        var invariant = CultureInfo.InvariantCulture;
        if (type == typeof(string) || type == typeof(object))
            return text;
        if (type == typeof(bool))
            return bool.Parse(text.Trim());
        if (type.IsEnum)
            return Enum.Parse(type, text.Trim(), true);
        if (type == typeof(double))
        {
            if (double.TryParse(text, NumberStyles.Float, invariant, out var number))
                return number;
            return Device.GetNamedSize((NamedSize)Enum.Parse(typeof(NamedSize), text.Trim(), true), null);
        }
        if (type.IsPrimitive || type == typeof(decimal))
            return System.Convert.ChangeType(text.Trim(), type, invariant);
        if (type == typeof(Color))
            return Color.Parse(text);
        if (type == typeof(Thickness))
            return Thickness.Parse(text);
        if (type == typeof(GridLength))
            return GridLength.Parse(text);
        if (type == typeof(TimeSpan))
            return TimeSpan.Parse(text, invariant);
        if (type == typeof(DateTime))
            return DateTime.Parse(text, invariant);
        if (typeof(Brush).IsAssignableFrom(type))
            return new SolidColorBrush(Color.Parse(text));
        var member = type.GetMember(text.Trim(), MemberTypes.Field | MemberTypes.Property, BindingFlags.Public | BindingFlags.Static).FirstOrDefault();
        if (member is FieldInfo field && type.IsAssignableFrom(field.FieldType))
            return field.GetValue(null);
        if (member is PropertyInfo property && type.IsAssignableFrom(property.PropertyType))
            return property.GetValue(null);
        var implicitOperator = FindImplicit(typeof(string), type);
        if (implicitOperator != null)
            return implicitOperator.Invoke(null, new object[] { text });
        throw new FormatException($"Cannot convert \"{text}\" into {type.FullName}");
    }
}
