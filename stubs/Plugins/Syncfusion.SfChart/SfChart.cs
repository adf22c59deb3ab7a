// Stands in for Syncfusion.SfChart.XForms (Syncfusion's Xamarin.Forms charts, which can't be had here): SfChart with
// pie, line and column series that read their points from ItemsSource through XBindingPath/YBindingPath, axes, a
// legend whose items raise LegendItemCreated, and data-point selection. On the console screen a chart shows its
// series' points as "x=y" (the selected one starred), then its legend; `item CHART N` selects point N of its
// selectable series (the same point again clears the selection) and raises SelectionChanged.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Xamarin.Forms;

namespace Syncfusion.SfChart.XForms
{
    public enum ZoomMode { X, Y, XY }

    public enum NumericalPadding { Auto, None, Round, Additional, Normal }

    public enum DataMarkerType { Ellipse, Rectangle, Triangle }

    public enum ChartLegendOverflowMode { Wrap, Scroll }

    public enum LegendPlacement { Top, Bottom, Left, Right }

    public enum ChartOrientation { Horizontal, Vertical }

    public class ChartBehavior { }

    public class ChartZoomPanBehavior : ChartBehavior
    {
        public ZoomMode ZoomMode { get; set; }
    }

    public class ChartAxisLabelStyle
    {
        public Color TextColor { get; set; }
        public double FontSize { get; set; }
    }

    public class ChartAxisTitle
    {
        public string Text { get; set; }
    }

    public class ChartAxis
    {
        public bool ShowMajorGridLines { get; set; } = true;
        public double Interval { get; set; }
        public ChartAxisLabelStyle LabelStyle { get; set; }
        public ChartAxisTitle Title { get; set; }
    }

    public class CategoryAxis : ChartAxis
    {
        public double LabelRotationAngle { get; set; }
        public bool ArrangeByIndex { get; set; }
    }

    public class NumericalAxis : ChartAxis
    {
        public double Minimum { get; set; }
        public NumericalPadding RangePadding { get; set; }
        public double PlotOffset { get; set; }
    }

    public class ChartDataMarker
    {
        public bool ShowLabel { get; set; }
        public bool ShowMarker { get; set; }
        public DataMarkerType MarkerType { get; set; }
        public double MarkerHeight { get; set; }
        public double MarkerWidth { get; set; }
    }

    public class ChartLegendLabelStyle
    {
        public double FontSize { get; set; }
    }

    public class ChartLegend
    {
        public ChartLegendOverflowMode OverflowMode { get; set; }
        public LegendPlacement DockPosition { get; set; }
        public ChartOrientation Orientation { get; set; }
        public ChartLegendLabelStyle LabelStyle { get; set; }
    }

    public class LegendItem
    {
        public string Label { get; set; }
    }

    public class ChartLegendItemCreatedEventArgs : EventArgs
    {
        public LegendItem LegendItem { get; internal set; }
    }

    public class ChartSelectionEventArgs : EventArgs
    {
        public ChartSeries SelectedSeries { get; internal set; }
        public int SelectedDataPointIndex { get; internal set; }
    }

    public abstract class ChartSeries
    {
        public object ItemsSource { get; set; }
        public string XBindingPath { get; set; }
        public string YBindingPath { get; set; }
        public string Label { get; set; }
        public bool EnableDataPointSelection { get; set; }
        public int SelectedDataPointIndex { get; set; } = -1;
        public Color SelectedDataPointColor { get; set; }
        public bool EnableAnimation { get; set; }
        public double AnimationDuration { get; set; }
        public Color Color { get; set; }

        // each item's X and Y member, as the chart plots them
        internal List<(string X, double Y)> Points() => (ItemsSource as IEnumerable)?.Cast<object>()
            .Select(item => (Convert.ToString(Member(item, XBindingPath), CultureInfo.InvariantCulture), Convert.ToDouble(Member(item, YBindingPath) ?? 0, CultureInfo.InvariantCulture)))
            .ToList() ?? new List<(string, double)>();

        static object Member(object item, string path) => path == null ? null : item?.GetType().GetProperty(path)?.GetValue(item);
    }

    public class PieSeries : ChartSeries { }

    public class ColumnSeries : ChartSeries { }

    public class LineSeries : ChartSeries
    {
        public ChartDataMarker DataMarker { get; set; }
    }

    public class SfChart : View, IScreenElement
    {
        object[] legendKey;
        List<LegendItem> legendItems;

        public IList<ChartSeries> Series { get; } = new List<ChartSeries>();
        public IList<ChartBehavior> ChartBehaviors { get; } = new List<ChartBehavior>();
        public ChartAxis PrimaryAxis { get; set; }
        public ChartAxis SecondaryAxis { get; set; }
        public ChartLegend Legend { get; set; }

        public event EventHandler<ChartLegendItemCreatedEventArgs> LegendItemCreated;
        public event EventHandler<ChartSelectionEventArgs> SelectionChanged;

        // the legend as drawn: an item per point of a pie, else per series, made (and announced) when the data changes
        List<LegendItem> LegendItems()
        {
            var key = Series.Select(s => s.ItemsSource).Prepend(Legend).ToArray();
            if (legendKey != null && key.SequenceEqual(legendKey))
                return legendItems;
            legendKey = key;
            legendItems = Series.Where(s => s.ItemsSource != null)
                .SelectMany(s => s is PieSeries ? s.Points().Select(p => p.X) : new[] { s.Label })
                .Select(label => new LegendItem { Label = label }).ToList();
            foreach (var item in legendItems)
                LegendItemCreated?.Invoke(this, new ChartLegendItemCreatedEventArgs { LegendItem = item });
            return legendItems;
        }

        string IScreenElement.ScreenText
        {
            get
            {
                var unit = SecondaryAxis?.Title?.Text;
                var series = Series.Select(s => (s.Label == null ? "" : s.Label + ": ") + string.Join(", ",
                    s.Points().Select((p, i) => (i == s.SelectedDataPointIndex ? "*" : "") + p.X + "=" + p.Y.ToString("0.##", CultureInfo.InvariantCulture))));
                var text = (unit == null ? "" : "(" + unit + ") ") + (Series.Any(s => s.Points().Count > 0) ? string.Join("; ", series) : "no data");
                return Legend == null ? text : text + "; legend: " + string.Join(" | ", LegendItems().Select(i => i.Label));
            }
        }

        IEnumerable<Element> IScreenElement.ScreenChildren => Enumerable.Empty<Element>();

        bool IScreenElement.ScreenCommand(string verb, string argument)
        {
            var series = Series.FirstOrDefault(s => s.EnableDataPointSelection);
            if (verb != "item" || series == null || !int.TryParse(argument, out var index) || index < 0 || index >= series.Points().Count)
                return false;
            series.SelectedDataPointIndex = series.SelectedDataPointIndex == index ? -1 : index;
            SelectionChanged?.Invoke(this, new ChartSelectionEventArgs { SelectedSeries = series, SelectedDataPointIndex = series.SelectedDataPointIndex });
            return true;
        }
    }
}
