// Stands in for Syncfusion.SfRating.XForms (Syncfusion's Xamarin.Forms rating control, which can't be had here):
// SfRating, a row of ItemCount stars whose Value raises ValueChanged. On the console screen it shows as
// "★★★★☆ 4"; `slide TARGET V` gives it V stars.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Xamarin.Forms;

namespace Syncfusion.SfRating.XForms
{
    public class ValueEventArgs : EventArgs
    {
        public ValueEventArgs(double value)
        {
            Value = value;
        }

        public double Value { get; }
    }

    public class SfRating : View, IScreenElement
    {
        double value;

        public event EventHandler<ValueEventArgs> ValueChanged;

        public int ItemCount { get; set; } = 5;

        public double Value
        {
            get => value;
            set
            {
                value = Math.Max(0, Math.Min(ItemCount, value));
                if (this.value == value)
                    return;
                this.value = value;
                OnPropertyChanged();
                ValueChanged?.Invoke(this, new ValueEventArgs(value));
            }
        }

        string IScreenElement.ScreenText => new string('★', (int)Value) + new string('☆', ItemCount - (int)Value) + " " + Value;

        IEnumerable<Element> IScreenElement.ScreenChildren => Enumerable.Empty<Element>();

        bool IScreenElement.ScreenCommand(string verb, string argument)
        {
            if (verb != "slide" || !IsEnabled || !double.TryParse(argument, NumberStyles.Float, CultureInfo.InvariantCulture, out var stars))
                return false;
            Value = stars;
            return true;
        }
    }
}
