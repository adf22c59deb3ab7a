// Stand-in for Xamarin.Forms' Android platform (Xamarin.Forms.Platform.Android: Forms.Init, FormsAppCompatActivity,
// renderers) and Xamarin.Forms.Maps.Android's MapRenderer. When the console screen first shows an element whose type
// the app exports a renderer for ([assembly: ExportRenderer]), the platform makes it (with the activity as its Context
// where its constructor takes one), sets its Element and calls OnElementChanged; the renderer's native view then shows
// on the element's line and takes the screen's commands on it first.
using System;
using System.Collections.Specialized;
using Android.Content.Res;
using Android.Gms.Maps;
using Android.Gms.Maps.Model;
using Android.Graphics.Drawables;
using Android.Runtime;
using Android.Widget;
using AndroidColor = Android.Graphics.Color;
using Context = Android.Content.Context;

namespace Xamarin.Forms
{
    public static class Forms
    {
        static Context context;

        [Obsolete("Context is obsolete as of version 2.5. Please use a local context instead.")]
        public static Context Context => context;

        public static void Init(global::Android.App.Activity activity, global::Android.OS.Bundle bundle)
        {
            context = activity;
            ConsoleScreen.UseRenderers(element => Platform.Android.Platform.CreateRenderer(element, activity));
            // the app's culture follows the device's locale, and its clock the device's time zone, as on Android: this
            // phone is a Brazilian one
            System.Globalization.CultureInfo.DefaultThreadCurrentCulture = System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo("pt-BR");
            Environment.SetEnvironmentVariable("TZ", "America/Sao_Paulo");
            TimeZoneInfo.ClearCachedData();
            AndroidDevice.AddOpenCommand();
        }
    }
}

namespace Xamarin.Forms.Platform.Android
{
    public class FormsAppCompatActivity : global::Android.App.Activity
    {
        protected void LoadApplication(Application application)
        {
            Application.Current = application;
            AndroidDevice.AppLoaded();
        }
    }

    public class ElementChangedEventArgs<TElement> : EventArgs where TElement : Element
    {
        public ElementChangedEventArgs(TElement oldElement, TElement newElement)
        {
            OldElement = oldElement;
            NewElement = newElement;
        }

        public TElement OldElement { get; }
        public TElement NewElement { get; }
    }

    internal static class Platform
    {
        // the renderer registered for the element's type, with its Element set; null if none is
        internal static IScreenRenderer CreateRenderer(VisualElement element, Context context)
        {
            var type = Internals.Registrar.GetRendererType(element.GetType());
            if (type == null)
                return null;
            var renderer = (IVisualElementRenderer)(type.GetConstructor(new[] { typeof(Context) }) != null
                ? Activator.CreateInstance(type, context) : Activator.CreateInstance(type));
            renderer.SetElement(element);
            return renderer;
        }
    }

    internal interface IVisualElementRenderer : IScreenRenderer
    {
        void SetElement(VisualElement element);
    }

    public abstract class ViewRenderer<TView, TNativeView> : global::Android.Views.ViewGroup, IVisualElementRenderer
        where TView : View where TNativeView : global::Android.Views.View
    {
        public TView Element { get; private set; }
        public TNativeView Control { get; private set; }

        protected virtual void OnElementChanged(ElementChangedEventArgs<TView> e) { }

        protected void SetNativeControl(TNativeView control) => Control = control;

        void IVisualElementRenderer.SetElement(VisualElement element)
        {
            var old = Element;
            Element = (TView)element;
            OnElementChanged(new ElementChangedEventArgs<TView>(old, Element));
        }

        string IScreenRenderer.ScreenText => Control?.ScreenText;

        bool IScreenRenderer.ScreenCommand(string verb, string argument) => Control?.ScreenCommand(verb, argument) == true;
    }

    public class SliderRenderer : ViewRenderer<Slider, SeekBar>
    {
        protected override void OnElementChanged(ElementChangedEventArgs<Slider> e)
        {
            if (Control == null)
                SetNativeControl(new SeekBar());
            base.OnElementChanged(e);
        }
    }

    public static class ResourceManager
    {
        public static Drawable GetDrawable(this Resources resource, string name) => new Drawable();
    }

    public static class ColorExtensions
    {
        public static AndroidColor ToAndroid(this Color self) => new AndroidColor
        {
            Argb = (int)(self.A * 255) << 24 | (int)(self.R * 255) << 16 | (int)(self.G * 255) << 8 | (int)(self.B * 255),
        };
    }
}

namespace Xamarin.Forms.Maps.Android
{
    using Xamarin.Forms.Platform.Android;

    public class MapRenderer : ViewRenderer<Map, MapView>, IOnMapReadyCallback
    {
        public MapRenderer(Context context) { }

        protected GoogleMap NativeMap { get; private set; }

        protected override void OnElementChanged(ElementChangedEventArgs<Map> e)
        {
            if (Control == null)
                SetNativeControl(new MapView());
            if (e.OldElement != null)
                ((INotifyCollectionChanged)e.OldElement.Pins).CollectionChanged -= PinsChanged;
            if (e.NewElement != null)
                ((INotifyCollectionChanged)e.NewElement.Pins).CollectionChanged += PinsChanged;
            base.OnElementChanged(e);
        }

        // once the map is ready, and as pins are added or cleared: a marker for each pin of the element
        void PinsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (NativeMap == null)
                return;
            NativeMap.Clear();
            foreach (var pin in Element.Pins)
                NativeMap.AddMarker(CreateMarker(pin));
        }

        protected virtual void OnMapReady(GoogleMap map) => PinsChanged(this, null);

        void IOnMapReadyCallback.OnMapReady(GoogleMap map)
        {
            NativeMap = map;
            OnMapReady(map);
        }

        protected virtual MarkerOptions CreateMarker(Pin pin) => new MarkerOptions()
            .SetPosition(new LatLng(pin.Position.Latitude, pin.Position.Longitude)).SetTitle(pin.Label).SetSnippet(pin.Address);
    }
}
