using System.Collections.Generic;
using Xamarin.Forms.Maps;

namespace Guardian.Helpers
{
    // The map of the children's locations; the Android head's CustomMapRender draws its pins
    public class CustomMap : Map
    {
        public List<CustomPin> CustomPins { get; set; }
    }

    public class CustomPin : Pin
    {
        public string Url { get; set; }
    }
}
