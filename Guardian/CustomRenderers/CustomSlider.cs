using Xamarin.Forms;

namespace Guardian.CustomRenderers
{
    // A slider whose thumb and track colours the Android head's renderer paints
    public class CustomSlider : Slider
    {
        public string ThumbImage { get; set; }
        public Color ThumbColor { get; set; } = Color.Default;
        public Color MaxColor { get; set; } = Color.Default;
        public Color MinColor { get; set; } = Color.Default;
    }
}
