// Stands in for ImageCircle.Forms.Plugin (the real one can't be had here): an Image drawn in a circle;
// on the console screen it is an image like any other.
using Xamarin.Forms;

namespace ImageCircle.Forms.Plugin.Abstractions
{
    public class CircleImage : Image
    {
    }
}
