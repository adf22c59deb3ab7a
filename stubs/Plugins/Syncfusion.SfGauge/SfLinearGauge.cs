// Stands in for Syncfusion.SfGauge.XForms (Syncfusion's Xamarin.Forms gauges, which can't be had here): SfLinearGauge
// with its LinearScales, their colour bands (GradientStops) and pointers. On the console screen a gauge shows each
// scale as "0..4, pointer at 2.5 (#F0F000)": its range, and each pointer's value with the colour of the band it is in.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using Xamarin.Forms;

namespace Syncfusion.SfGauge.XForms
{
    public enum CornerRadiusType { None, Start, End, Both }

    public class GaugeGradientStop
    {
        public double Value { get; set; }
        public Color Color { get; set; }
    }

    public abstract class LinearPointer
    {
        public double Value { get; set; }
        public Color Color { get; set; }
        public bool EnableAnimation { get; set; }
    }

    public class SymbolPointer : LinearPointer { }

    public class LinearScale
    {
        public Color ScaleBarColor { get; set; }
        public double ScaleBarSize { get; set; }
        public double MinimumValue { get; set; }
        public double MaximumValue { get; set; } = 100;
        public CornerRadiusType CornerRadiusType { get; set; }
        public double CornerRadius { get; set; }
        public bool ShowTicks { get; set; } = true;
        public bool ShowLabels { get; set; } = true;
        public ObservableCollection<GaugeGradientStop> GradientStops { get; } = new ObservableCollection<GaugeGradientStop>();
        public ObservableCollection<LinearPointer> Pointers { get; } = new ObservableCollection<LinearPointer>();

        // the colour under a value: that of the last stop at or below it, else the bar's
        internal Color ColorAt(double value) => GradientStops.Where(s => s.Value <= value).Select(s => (Color?)s.Color).LastOrDefault() ?? ScaleBarColor;
    }

    public class SfLinearGauge : View, IScreenElement
    {
        public IList<LinearScale> Scales { get; } = new List<LinearScale>();

        static string Number(double value) => value.ToString("0.##", CultureInfo.InvariantCulture);

        static string Hex(Color c) => "#" + string.Concat(new[] { c.R, c.G, c.B }.Select(v => ((int)System.Math.Round(v * 255)).ToString("X2")));

        string IScreenElement.ScreenText => string.Join("; ", Scales.Select(s => Number(s.MinimumValue) + ".." + Number(s.MaximumValue)
            + string.Concat(s.Pointers.Select(p => $", pointer at {Number(p.Value)} ({Hex(s.ColorAt(p.Value))})"))));

        IEnumerable<Element> IScreenElement.ScreenChildren => Enumerable.Empty<Element>();

        bool IScreenElement.ScreenCommand(string verb, string argument) => false;
    }
}
