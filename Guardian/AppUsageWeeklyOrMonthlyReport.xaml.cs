/*
 * Shows a monthly app-usage report for one child. The constructor decrypts the child's name, reads
 * a cached month list from the session and calls LoadMonthlyReport, which fills the summary labels
 * and binds two bar series to the passed chart's months. Tapping a bar in either chart looks up
 * that index in the cached list and shows that month's total or per-day average in a frame that is
 * otherwise hidden. Every method except the home toolbar handler catches its exceptions and passes
 * them to CheckNetThenLog.
 */
using Syncfusion.SfChart.XForms;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Guardian.Resources;
using Guardian.PCL.Models;
using System.Collections.Generic;
using Guardian.PCL.Helpers;
using System.Linq;
using Guardian.Shared;

namespace Guardian
{
	public partial class AppUsageWeeklyOrMonthlyReport : ContentPage
	{
        private static readonly string _notFoundData = AppResources.CouldntObtainInformationOfDevice;
        private readonly AppUsageDetailChartModel _chart;
        /// <summary>
        /// Months from the session cache. Both selection handlers index this list rather than
        /// _chart.MonthCharts, so a tapped point's index is read against the cached order.
        /// </summary>
        private readonly List<MonthChart> _monthCharts;
        private readonly string _childName;

		public AppUsageWeeklyOrMonthlyReport(AppUsageDetailChartModel chart, ChildModel childModel)
		{
			InitializeComponent();
            try
            {
                SfMonthChart.SelectionChanged += SfMonthChart_SelectionChanged;
                SfMonthAverageChart.SelectionChanged += SfMonthAverageChart_SelectionChanged;
                _childName = childModel.Name.DecryptString();

                // With no chart the page shows only the not-found text, _chart and _monthCharts
                // stay null, and LoadMonthlyReport is not run.
                if (chart == null)
                {
                    lblPeriod.Text = _notFoundData;
                    return;
                }
                _chart = chart;
                AppUsageDetailChartModel cacheData = SessionManager.Get<AppUsageDetailChartModel>(SessionKey.AppUsageWeekChart);
                _monthCharts = cacheData.MonthCharts;
                Title = AppResources.AppUsageWeekReportPageTitleMonth;
                LoadMonthlyReport();
            }
            catch (Exception ex)
            {
                ex.CheckNetThenLog("AppUsageWeeklyOrMonthlyReport.AppUsageWeeklyOrMonthlyReport", false);
            }
		}

        private void SfMonthChart_SelectionChanged(object sender, ChartSelectionEventArgs e)
        {
            try
            {
                int index = e.SelectedDataPointIndex;

                // A negative index, as when a selection is cleared, hides the detail frame.
                if (index < 0)
                {
                    frmTimeUsed.IsVisible = false;
                    return;
                }

                TimeSpan time = TimeSpan.FromMilliseconds(_monthCharts[index].TimeUsed ?? 0);

                // TimeUsed is in milliseconds. For example, 90,000,000 ms is 25 hours and shows as
                // "1d 1h 0m", while 2,700,000 ms is under an hour and shows only "45m".
                if (time.Days > 0)
                {
                    lblTimeUsed.Text = $"{time.Days}d {time.Hours}h {time.Minutes}m";
                }
                else
                {
                    lblTimeUsed.Text = time.Hours > 0 ? $"{time.Hours}h {time.Minutes}m" : $"{time.Minutes}m";
                }

                frmTimeUsed.IsVisible = true;
            }
            catch (Exception ex)
            {
                ex.CheckNetThenLog("AppUsageWeeklyOrMonthlyReport.WeekChart_SelectionChanged", false);
            }
        }

        private void SfMonthAverageChart_SelectionChanged(object sender, ChartSelectionEventArgs e)
        {
            try
            {
                int index = e.SelectedDataPointIndex;
                if (index < 0)
                {
                    frmAverageTimeUsed.IsVisible = false;
                    return;
                }

                MonthChart monthChart = _monthCharts[index];
                // The month's total is divided by its day count using long division. A month
                // number later than the current month is taken to be from last year, so if the
                // current month is 3, month 11 uses November of the previous year.
                TimeSpan time = TimeSpan.FromMilliseconds((monthChart.TimeUsed ?? 0) / DateTime.DaysInMonth(Convert.ToInt32(monthChart.Month) > DateTime.Now.Month ? DateTime.Now.Year - 1 : DateTime.Now.Year, Convert.ToInt32(monthChart.Month)));

                if (time.Days > 0)
                {
                    lblAverageTimeUsed.Text = $"{time.Days}d {time.Hours}h {time.Minutes}m";
                }
                else
                {
                    lblAverageTimeUsed.Text = time.Hours > 0 ? $"{time.Hours}h {time.Minutes}m" : $"{time.Minutes}m";
                }

                frmAverageTimeUsed.IsVisible = true;
            }
            catch (Exception ex)
            {
                ex.CheckNetThenLog("AppUsageWeeklyOrMonthlyReport.WeekChart_SelectionChanged", false);
            }
        }

        private void LoadMonthlyReport()
        {
            try
            {
                List<MonthChart> data = _chart.MonthCharts;
                if (data.Count < 1)
                {
                    lblPeriod.Text = _notFoundData;
                    return;
                }
                // The period runs from the first to the last month in list order, with each month
                // converted to its name.
                lblPeriod.Text = $"{AppResources.AppUsageWeekReportPeriod}:{data.FirstOrDefault().Month.ConvertToMonthFromString()} a {data.LastOrDefault().Month.ConvertToMonthFromString()}";
               
                lblTotalTimeTitle.Text = $"{AppResources.AppUsageWeekReportTimeEnd} {_childName} {AppResources.AppUsageWeekReportTimeApp}";

                // Sum over long? values skips nulls.
                lblTotalTime.Text = data.Sum(x => x.TimeUsed)?.ConvertMilesecondsToHumanView() ?? "";

                lblAverageTitle.Text = $"{AppResources.AppUsageWeekReportOnPeriod}{_childName} {AppResources.AppUsageWeekReportOnPeriodMedia}";

                // Average considers only months whose TimeUsed is not null.
                long average = (long)data.Average(x => x.TimeUsed);
                lblAverage.Text = average.ConvertMilesecondsToHumanView() ?? "";

                long? maxTime = data.Max(x => x.TimeUsed);
                // Find returns the first month holding the maximum, so on a tie the earliest month
                // in the list wins.
                MonthChart mostUsedMonth = data.Find(x => x.TimeUsed == maxTime);
                lblMonthUtilize.Text = AppResources.AppUsageWeekReportMonthUtilize ?? "";
                lblMaxMonth.Text = mostUsedMonth.Month.ConvertToMonthFromString() ?? "";
                lblMaxMonthTimeTitle.Text = $"{AppResources.AppUsageWeekReportTotalTime} {mostUsedMonth.Month.ConvertToMonthFromString()}:";
                lblMaxMonthTime.Text = mostUsedMonth.TimeUsed.Value.ConvertMilesecondsToHumanView() ?? "";

                // This loop must run before the next one, which replaces Month with its name,
                // because Convert.ToInt32 here needs the numeric month. For example, 3,720,000,000
                // ms in a 31-day January gives 120,000,000 ms per day, stored as 33.33 hours.
                foreach (MonthChart monthChart in data)
                {
                    TimeSpan time = TimeSpan.FromMilliseconds((monthChart.TimeUsed ?? 0) / DateTime.DaysInMonth(Convert.ToInt32(monthChart.Month) > DateTime.Now.Month ? DateTime.Now.Year - 1 : DateTime.Now.Year, Convert.ToInt32(monthChart.Month)));
                    monthChart.AverageTimeUsedByDay = time.TotalHours;
                }

                foreach (MonthChart monthChart in data)
                {
                    // Total time is charted in days, so 129,600,000 ms becomes 1.5.
                    TimeSpan time = TimeSpan.FromMilliseconds(monthChart.TimeUsed ?? 0);
                    monthChart.Month = monthChart.Month.ConvertToMonthFromString();
                    monthChart.TotalTimeUsed = time.TotalDays;
                }



                // Both series bind the same list objects, so they plot the month names and the two
                // derived fields set above.
                BarChartAverageUsage.ItemsSource = data;
                BarChartAverageUsage.YBindingPath = "AverageTimeUsedByDay";
                BarChartAverageUsage.XBindingPath = "Month";
                BarChartAverageUsage.Label = AppResources.AppUsageWeekReportAverageMonth ?? "";


                BarChartTotalUsage.ItemsSource = data;
                BarChartTotalUsage.YBindingPath = "TotalTimeUsed";
                BarChartTotalUsage.XBindingPath = "Month";
                BarChartTotalUsage.Label = AppResources.AppUsageWeekReportAverageDaysMonth ?? "";
            }
            catch (Exception ex)
            {
                ex.CheckNetThenLog("AppUsageWeeklyOrMonthlyReport.LoadMonthlyReport", false);
            }

        }

        async void ToolbarItemHome_Clicked(object sender, EventArgs e)
        {
            // Goes straight back to the root page, removing every page stacked above it.
            await Navigation.PopToRootAsync();
        }

        protected override bool OnBackButtonPressed()
        {
            try
            {
                return base.OnBackButtonPressed();
            }
            catch (Exception ex)
            {
                // On failure the back press is logged and false is returned, so it is not reported
                // as handled.
                ex.CheckNetThenLog("AppUsageWeeklyOrMonthlyReport.OnBackButtonPressed", true);
                return false;
            }
        }
    }
}
