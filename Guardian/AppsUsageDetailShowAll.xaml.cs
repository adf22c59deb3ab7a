using System.Collections.Generic;
using System.Linq;
using Guardian.PCL.Helpers;
using Guardian.PCL.Models;
using Xamarin.Forms;

namespace Guardian
{
    // Every app of the chosen period (AppsUsageDetail's "show all"), most used first, with its time
    public partial class AppsUsageDetailShowAll : ContentPage
    {
        public AppsUsageDetailShowAll(List<AppUsageChartModel> apps)
        {
            InitializeComponent();

            lstApps.ItemsSource = apps.Select(a => a.Name + ": " + a.TimeUsed.ConvertMilesecondsToHumanView()).ToList();
        }
    }
}
