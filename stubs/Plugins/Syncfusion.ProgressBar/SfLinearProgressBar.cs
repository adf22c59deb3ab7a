// Stands in for Syncfusion.XForms.ProgressBar (Syncfusion's Xamarin.Forms progress bars, which can't be had here):
// SfLinearProgressBar, a bar filled to Progress (0 to 100). On the console screen it shows as "[#####-----] 50%".
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

namespace Syncfusion.XForms.ProgressBar
{
    public class SfLinearProgressBar : View, IScreenElement
    {
        double progress;

        public double Progress
        {
            get => progress;
            set
            {
                progress = Math.Max(0, Math.Min(100, value));
                OnPropertyChanged();
            }
        }

        string IScreenElement.ScreenText => "[" + new string('#', (int)(Progress / 10)) + new string('-', 10 - (int)(Progress / 10)) + "] " + (int)Progress + "%";

        IEnumerable<Element> IScreenElement.ScreenChildren => Enumerable.Empty<Element>();

        bool IScreenElement.ScreenCommand(string verb, string argument) => false;
    }
}
