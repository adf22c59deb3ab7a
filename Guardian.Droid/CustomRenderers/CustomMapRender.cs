using Android.Gms.Maps;
using Android.Gms.Maps.Model;
using Android.Graphics;
using Android.App;
using Android.Widget;
using Android.Views;

using Xamarin.Forms;
using Xamarin.Forms.Maps;
using Xamarin.Forms.Maps.Android;
using Xamarin.Forms.Platform.Android;

using System.Collections.Generic;

using Guardian.Helpers;

using Object = Java.Lang.Object;

namespace Guardian.Droid.CustomRenderers
{
    public class CustomMapRender: MapRenderer, GoogleMap.IInfoWindowAdapter
    {
        List<CustomPin> customPins;
        public CustomMapRender(Android.Content.Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<global::Xamarin.Forms.Maps.Map> e)
        {
            base.OnElementChanged(e);

            if (e.NewElement != null)
            {
                var formsMap = (CustomMap)e.NewElement;
                customPins = formsMap.CustomPins;
                Control.GetMapAsync(this);

            }
        }

        protected override void OnMapReady(GoogleMap map)
        {
            base.OnMapReady(map);
            this.NativeMap.SetInfoWindowAdapter(this);
        }

        protected override MarkerOptions CreateMarker(Pin pin)
        {
            var marker = new MarkerOptions();
            marker.SetPosition(new LatLng(pin.Position.Latitude, pin.Position.Longitude));
            marker.SetTitle(pin.Label);
            marker.SetSnippet(pin.Address); 
            return marker;
        }

        public Android.Views.View GetInfoContents(Marker marker)
        {
            var inflater = Android.App.Application.Context.GetSystemService(Android.Content.Context.LayoutInflaterService) as Android.Views.LayoutInflater;
            if (inflater != null)
            {
                Android.Views.View view;                  
                view = inflater.Inflate(Resource.Layout.MapInfoWindow, null);
                var first = view.FindViewById<TextView>(Resource.Id.InfoWindowFirst);
                var second = view.FindViewById<TextView>(Resource.Id.InfoWindowSecond);

                if (first != null)
                {
                    first.Text = marker.Title;
                }

                if (second != null)
                {
                    second.Text = marker.Snippet;
                }

                return view;
            }
            return null;

        }

        public Android.Views.View GetInfoWindow(Marker marker)
        {
            return null;
        }
    }    
}
