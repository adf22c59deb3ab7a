// Stand-in for Xamarin.Forms' Android platform (Xamarin.Forms.Platform.Android: Forms.Init, FormsAppCompatActivity,
// renderers) and Xamarin.Forms.Maps.Android's MapRenderer. Renderers are visual: the console screen draws the
// elements without them, so they are compiled and can be constructed, but nothing attaches them to elements.
using System;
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
            // the app's culture follows the device's locale, as on Android: this phone is a Brazilian one
            System.Globalization.CultureInfo.DefaultThreadCurrentCulture = System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo("pt-BR");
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

    public abstract class ViewRenderer<TView, TNativeView> : global::Android.Views.ViewGroup
        where TView : View where TNativeView : global::Android.Views.View
    {
        public TView Element { get; private set; }
        public TNativeView Control { get; private set; }

        protected virtual void OnElementChanged(ElementChangedEventArgs<TView> e) { }

        protected void SetNativeControl(TNativeView control) => Control = control;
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
            base.OnElementChanged(e);
        }

        protected virtual void OnMapReady(GoogleMap map) { }

        void IOnMapReadyCallback.OnMapReady(GoogleMap map)
        {
            NativeMap = map;
            OnMapReady(map);
        }

        protected virtual MarkerOptions CreateMarker(Pin pin) => new MarkerOptions()
            .SetPosition(new LatLng(pin.Position.Latitude, pin.Position.Longitude)).SetTitle(pin.Label).SetSnippet(pin.Address);
    }
}
