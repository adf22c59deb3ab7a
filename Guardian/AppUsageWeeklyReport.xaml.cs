/*
 * Shows a child's app usage for the last seven entries of a weekly chart model: a period label,
 * total and average time, the busiest day, a line chart of hours per day and an age-banded gauge.
 * The constructor trims the data and then calls LoadWeeklyReport before LoadIndex, because
 * LoadWeeklyReport sets _averageTime, which LoadIndex uses to place the gauge pointer and pick the
 * comment text. The button handlers for age and usage status only store a choice in _age or
 * _usageStatus. The gauge is redrawn when BtnChangeGauge_Clicked runs LoadIndex again. Exceptions
 * in the loaders and handlers are caught and passed to SessionManager.CheckNetThenLog.
 */
using Guardian.PCL.Models;
using Guardian.Resources;
using Guardian.Shared;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Guardian.PCL.Helpers;

namespace Guardian
{

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AppUsageWeeklyReport : ContentPage
    {
        /// <summary>
        /// Static, so every page instance shares the same text. It is shown in lblPeriod when there
        /// is no chart model or when the model holds no entries.
        /// </summary>
        static readonly string _notFoundData = AppResources.CouldntObtainInformationOfDevice;
        readonly AppUsageDetailChartModel _chart;
        readonly List<WeekChart> _weekCharts;
        readonly ChildModel _childModel;
        readonly string _childName;
        /// <summary>
        /// Average daily usage in hours, set by LoadWeeklyReport. It stays 0 when there are no
        /// entries, so the gauge pointer then sits at 0 and the comment reads as ideal.
        /// </summary>
        double _averageTime;
        /// <summary>
        /// 0 means the child's stored birthday is used. Any other value, set by BtnAge_Clicked,
        /// replaces the birthday in LoadIndex.
        /// </summary>
        private int _age;
        /// <summary>
        /// When null or empty, the gauge pointer shows the measured average. "ideal", "soso" or any
        /// other text moves the pointer to a fixed spot instead.
        /// </summary>
        private string _usageStatus;

        public AppUsageWeeklyReport(AppUsageDetailChartModel chart, ChildModel childModel)
        {
            InitializeComponent();

            SfWeekChart.SelectionChanged += WeekChart_SelectionChanged;
            btnInfoGraph.Clicked += BtnInfoGraph_Clicked;
            btnInfoIndex.Clicked += BtnInfoIndex_Clicked;

            Title = AppResources.AppUsageMainMonthReportTitleWeekly;

            // With no model the constructor returns early, leaving _chart, _childModel,
            // _weekCharts and _childName null, and neither loader runs.
            if (chart == null)
            {
                lblPeriod.Text = _notFoundData;
                return;
            }

            _chart = chart;
            _childModel = childModel;

            // Keeps only the newest seven entries by removing from the front. For example, 10
            // entries give dif = 3, so indices 0 to 2 go and the last seven stay. This changes the
            // caller's list in place.
            if (_chart.WeekCharts.Count > 7)
            {
                var dif = _chart.WeekCharts.Count - 7;
                _chart.WeekCharts.RemoveRange(0, dif);
            }

            // Points to the same list the line chart is bound to, so a selected point index in
            // WeekChart_SelectionChanged maps straight onto this list.
            _weekCharts = _chart.WeekCharts;
            _childName = _childModel.Name.DecryptString();

            LoadWeeklyReport();
            LoadIndex();
        }

        private void BtnInfoIndex_Clicked(object sender, EventArgs e)
        {
            DisplayAlert(
                    AppResources.AlertTitleHint,
                    AppResources.AppUsageWeekReportExperts + "\n" + AppResources.AppUsageWeekReportExposionChildren + "\n " + AppResources.AppUsageWeekReportLimitChildren + "\n" + AppResources.AppUsageWeekReportLimitChildrenMax + "\n" + AppResources.AppUsageWeekReportLimitTeens + "\n\n" + AppResources.AppUsageWeekReportFont,
                    AppResources.AlertBtnOk
                );
        }

        private void BtnInfoGraph_Clicked(object sender, EventArgs e)
        {
            DisplayAlert(
                    AppResources.AlertTitleHint,
                    AppResources.AppUsageWeekReportCircleHelp,
                    AppResources.AlertBtnOk
                );
        }

        /// <summary>
        /// Sets up the gauge for the child's age band: the scale maximum, green, yellow and red
        /// zones, the pointer position and the comment text. Without a status, the thresholds are 1
        /// and 2 hours for ages 0 to 4, 2 and 3 hours for ages 5 to 9, and 3 and 4 hours for every
        /// other age.
        /// </summary>
        void LoadIndex()
        {
            try
            {
                // Uses a fixed fallback date when the child has no birthday.
                var birthday = _childModel.BirthDay ?? new DateTime(2012, 12, 12);

                // A chosen age becomes a made-up birthday on 12 December of (current year − _age).
                if (_age != 0)
                {
                    var startYear = DateTime.Now.Year;

                    birthday = new DateTime(startYear - _age, 12, 12);
                }

                var data = DateTime.Now;

                var dif = data.Subtract(birthday);
                // Whole years by integer division of days by 365. For example, _age = 6 with today
                // in June gives about 5.5 years, so age 5 and the 5 to 9 band. A birthday in the
                // future gives a negative age, which falls to the default case.
                var age = dif.Days / 365;

                var colorOK = Color.FromHex("00ad0c");
                var colorRisk = Color.FromHex("f0f000");
                var colorBad = Color.FromHex("ff0000");

                switch (age)
                {
                    case 0:
                    case 1:
                    case 2:
                    case 3:
                    case 4:
                        // The scale runs from 0 to 3 hours: green up to 0.75, yellow from 1 to
                        // 1.75 and red from 2. The gaps between stops blend the two colours.
                        Scale.MaximumValue = 3;

                        Scale.GradientStops.Clear();
                        Scale.GradientStops.Add(GenerateGradientStop(0, colorOK));
                        Scale.GradientStops.Add(GenerateGradientStop(.75, colorOK));
                        Scale.GradientStops.Add(GenerateGradientStop(1, colorRisk));
                        Scale.GradientStops.Add(GenerateGradientStop(1.75, colorRisk));
                        Scale.GradientStops.Add(GenerateGradientStop(2, colorBad));
                        Scale.GradientStops.Add(GenerateGradientStop(3, colorBad));

                        // With no status chosen, the pointers are rebuilt at _averageTime and the
                        // text follows the measured hours. The break leaves the switch before the
                        // status branch runs.
                        if (String.IsNullOrEmpty(_usageStatus))
                        {
                            Scale.Pointers.Clear();
                            Scale.Pointers.Add(GenerateSymbolPointer());

                            if (_averageTime <= 1)
                                lblIndexComment.Text = _childName + " " + AppResources.AppUsageWeekReportTimeIdeal;
                            else if (_averageTime > 1 && _averageTime < 2)
                                lblIndexComment.Text = _childName + " " + AppResources.AppUsageWeekReportTimeExceeded;
                            else
                                lblIndexComment.Text = _childName + " " + AppResources.AppUsageWeekReportBeyondExceeded + " " + _childName + " " + AppResources.AppUsageWeekReportBeyond;

                            break;
                        }

                        // A chosen status keeps the pointers as they are and moves the first one
                        // to a fixed spot inside the matching colour zone. Any value other than
                        // "ideal" or "soso" is shown as beyond the limit.
                        if (_usageStatus == "ideal")
                        {
                            lblIndexComment.Text = _childName + " " + AppResources.AppUsageWeekReportTimeIdeal;
                            Scale.Pointers.FirstOrDefault().Value = .5;
                        }
                        else if (_usageStatus == "soso")
                        {
                            lblIndexComment.Text = _childName + " " + AppResources.AppUsageWeekReportTimeExceeded;
                            Scale.Pointers.FirstOrDefault().Value = 1.4;
                        }
                        else
                        {
                            lblIndexComment.Text = _childName + " " + AppResources.AppUsageWeekReportBeyondExceeded + " " + _childName + " " + AppResources.AppUsageWeekReportBeyond;
                            Scale.Pointers.FirstOrDefault().Value = 2.4;
                        }

                        break;
                    case 5:
                    case 6:
                    case 7:
                    case 8:
                    case 9:
                        // Same layout shifted up one hour. For example, age 7 with a 2.5-hour
                        // average falls between 2 and 3, so it gets the exceeded text, with the
                        // pointer in the yellow zone from 2 to 2.75.
                        Scale.MaximumValue = 4;

                        Scale.GradientStops.Clear();
                        Scale.GradientStops.Add(GenerateGradientStop(0, colorOK));
                        Scale.GradientStops.Add(GenerateGradientStop(1.75, colorOK));
                        Scale.GradientStops.Add(GenerateGradientStop(2, colorRisk));
                        Scale.GradientStops.Add(GenerateGradientStop(2.75, colorRisk));
                        Scale.GradientStops.Add(GenerateGradientStop(3, colorBad));
                        Scale.GradientStops.Add(GenerateGradientStop(4, colorBad));

                        if (String.IsNullOrEmpty(_usageStatus))
                        {
                            Scale.Pointers.Clear();
                            Scale.Pointers.Add(GenerateSymbolPointer());

                            if (_averageTime <= 2)
                                lblIndexComment.Text = _childName + " " + AppResources.AppUsageWeekReportTimeIdeal;
                            else if (_averageTime > 2 && _averageTime < 3)
                                lblIndexComment.Text = _childName + " " + AppResources.AppUsageWeekReportTimeExceeded;
                            else
                                lblIndexComment.Text = _childName + " " + AppResources.AppUsageWeekReportBeyondExceeded + " " + _childName + " " + AppResources.AppUsageWeekReportBeyond;
                            break;

                        }

                        if (_usageStatus == "ideal")
                        {
                            lblIndexComment.Text = _childName + " " + AppResources.AppUsageWeekReportTimeIdeal;
                            Scale.Pointers.FirstOrDefault().Value = 1.7;
                        }
                        else if (_usageStatus == "soso")
                        {
                            lblIndexComment.Text = _childName + " " + AppResources.AppUsageWeekReportTimeExceeded;
                            Scale.Pointers.FirstOrDefault().Value = 2.32;
                        }
                        else
                        {
                            lblIndexComment.Text = _childName + " " + AppResources.AppUsageWeekReportBeyondExceeded + " " + _childName + " " + AppResources.AppUsageWeekReportBeyond; ;
                            Scale.Pointers.FirstOrDefault().Value = 3.8;
                        }

                        break;
                    default:
                        // Used for ages of 10 and over and for negative ages, with a scale up to 5
                        // hours.
                        Scale.MaximumValue = 5;

                        Scale.GradientStops.Clear();
                        Scale.GradientStops.Add(GenerateGradientStop(0, colorOK));
                        Scale.GradientStops.Add(GenerateGradientStop(2.75, colorOK));
                        Scale.GradientStops.Add(GenerateGradientStop(3, colorRisk));
                        Scale.GradientStops.Add(GenerateGradientStop(3.75, colorRisk));
                        Scale.GradientStops.Add(GenerateGradientStop(4, colorBad));
                        Scale.GradientStops.Add(GenerateGradientStop(5, colorBad));

                        if (String.IsNullOrEmpty(_usageStatus))
                        {
                            Scale.Pointers.Clear();
                            Scale.Pointers.Add(GenerateSymbolPointer());

                            if (_averageTime <= 3)
                                lblIndexComment.Text = _childName + " " + AppResources.AppUsageWeekReportTimeIdeal;
                            else if (_averageTime > 3 && _averageTime < 4)
                                lblIndexComment.Text = _childName + " " + AppResources.AppUsageWeekReportTimeExceeded;
                            else
                                lblIndexComment.Text = _childName + " " + AppResources.AppUsageWeekReportBeyondExceeded + " " + _childName + " " + AppResources.AppUsageWeekReportBeyond;
                            break;
                        }

                        if (_usageStatus == "ideal")
                        {
                            lblIndexComment.Text = _childName + " " + AppResources.AppUsageWeekReportTimeIdeal;
                            Scale.Pointers.FirstOrDefault().Value = 2.4;
                        }
                        else if (_usageStatus == "soso")
                        {
                            lblIndexComment.Text = _childName + " " + AppResources.AppUsageWeekReportTimeExceeded;
                            Scale.Pointers.FirstOrDefault().Value = 3.6;
                        }
                        else
                        {
                            lblIndexComment.Text = _childName + " " + AppResources.AppUsageWeekReportBeyondExceeded + " " + _childName + " " + AppResources.AppUsageWeekReportBeyond; ;
                            Scale.Pointers.FirstOrDefault().Value = 4.5;
                        }

                        break;
                }
            }
            catch (Exception ex)
            {
                SessionManager.CheckNetThenLog(ex, "AppUsageWeeklyReport.LoadIndex", false);
            }
        }

        private Syncfusion.SfGauge.XForms.GaugeGradientStop GenerateGradientStop(double value, Color color)
        {
            return new Syncfusion.SfGauge.XForms.GaugeGradientStop()
            {
                Value = value,
                Color = color
            };
        }

        /// <summary>
        /// Creates a pointer at the current _averageTime, so it must be called after
        /// LoadWeeklyReport has set that value.
        /// </summary>
        private Syncfusion.SfGauge.XForms.SymbolPointer GenerateSymbolPointer()
        {
            return new Syncfusion.SfGauge.XForms.SymbolPointer()
            {
                Value = _averageTime,
                EnableAnimation = true,
                Color = Color.FromHex("#707070")
            };
        }

        /// <summary>
        /// Fills the summary labels and the line chart from _chart.WeekCharts. With no entries, it
        /// hides all the report frames and leaves _averageTime at 0.
        /// </summary>
        void LoadWeeklyReport()
        {
            try
            {
                var items = _chart.WeekCharts;

                if (items.Count < 1)
                {
                    lblPeriod.Text = _notFoundData;

                    frmWeekChart.IsVisible = false;
                    frmTotalTime.IsVisible = false;
                    frmAverageTitle.IsVisible = false;
                    frmUsed.IsVisible = false;
                    frmTestGauge.IsVisible = false;
                    frmWeekGauge.IsVisible = false;
                    return;
                }

                // The period runs from the first to the last entry's WeekDay, so the list order
                // sets the range shown.
                lblPeriod.Text = AppResources.AppUsageWeekReporPeriodTitle + " " + items.FirstOrDefault().WeekDay + " " + AppResources.AppUsageWeekReporA + " " + items.LastOrDefault().WeekDay;

                lblTotalTimeTitle.Text = AppResources.AppUsageWeekReportTimeEnd + " " + _childName + " " + AppResources.AppUsageWeekReportTimeApp;
                lblTotalTime.Text = (items.Sum(x => x.TimeUsed))?.ConvertMilesecondsToHumanView() ?? "";

                lblAverageTitle.Text = AppResources.AppUsageWeekReporWeekly + " " + _childName + " " + AppResources.AppUsageWeekReportOnPeriodMedia;
                // Average of the non-null TimeUsed values in milliseconds, truncated to a long.
                // For example, 9,000,000 ms gives an _averageTime of 2.5 hours.
                var avg = (long)items.Average(x => x.TimeUsed).Value;
                lblAverage.Text = avg.ConvertMilesecondsToHumanView() ?? "";
                _averageTime = TimeSpan.FromMilliseconds(avg).TotalHours;


                var maxTime = items.Max(x => x.TimeUsed);
                // Find returns the first entry with the highest time, so on a tie the earliest day
                // is shown.
                var maxDay = items.Find(x => x.TimeUsed == maxTime);
                lblMaxDay.Text = maxDay.WeekDay ?? "";

                foreach (var item in items)
                {
                    var time = item.TimeUsed;
                    // Converts each entry to hours for the chart's Y axis, with a null time
                    // counted as 0. This runs before ItemsSource is assigned, so the chart reads
                    // the filled-in values.
                    item.TotalTimeUsed = TimeSpan.FromMilliseconds((double)time.GetValueOrDefault()).TotalHours;
                }

                this.LineChart.ItemsSource = items;
                this.LineChart.YBindingPath = "TotalTimeUsed";
                this.LineChart.XBindingPath = "WeekDay";
            }
            catch (Exception ex)
            {
                SessionManager.CheckNetThenLog(ex, "AppUsageWeeklyOrMonthlyReport.LoadWeeklyReport", false);
            }
        }

        /// <summary>
        /// Shows the time for the tapped point. A negative index means nothing is selected, and the
        /// frame is hidden.
        /// </summary>
        void WeekChart_SelectionChanged(object sender, Syncfusion.SfChart.XForms.ChartSelectionEventArgs e)
        {
            try
            {
                var index = e.SelectedDataPointIndex;
                if (index < 0)
                {
                    this.frmTimeUsed.IsVisible = false;
                    return;
                }

                var time = TimeSpan.FromMilliseconds((double)_weekCharts[index].TimeUsed.GetValueOrDefault());
                // Uses the TimeSpan's hour and minute parts and drops seconds. For example,
                // 5,400,000 ms shows "1h 30m" and 1,800,000 ms shows "30m".
                lblTimeUsed.Text = time.Hours > 0 ? $"{time.Hours}h {time.Minutes}m" : $"{time.Minutes}m";

                this.frmTimeUsed.IsVisible = true;
            }
            catch (Exception ex)
            {
                SessionManager.CheckNetThenLog(ex, "AppUsageWeeklyOrMonthlyReport.WeekChart_SelectionChanged", false);
            }
        }

        /// <summary>
        /// If the base handler throws, the error is logged with the flag set to true and false is
        /// returned.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            try
            {
                return base.OnBackButtonPressed();
            }
            catch (Exception ex)
            {
                SessionManager.CheckNetThenLog(ex, "AppUsageWeeklyOrMonthlyReport.OnBackButtonPressed", true);
                return false;
            }
        }

        /// <summary>
        /// Only records the age from the button's CommandParameter. Convert.ToInt32 throws if the
        /// parameter is not a number. The gauge changes when BtnChangeGauge_Clicked runs.
        /// </summary>
        void BtnAge_Clicked(object sender, EventArgs e)
        {
            var button = (Button)sender;
            _age = Convert.ToInt32(button.CommandParameter.ToString());
        }

        /// <summary>
        /// Only records the status. The gauge takes it into account on the next LoadIndex call.
        /// </summary>
        void BtnUsageStatus_Clicked(object sender, EventArgs e)
        {
            var button = (Button)sender;
            _usageStatus = button.CommandParameter.ToString();
        }

        /// <summary>
        /// Redraws the gauge using the current _age, _usageStatus and _averageTime.
        /// </summary>
        void BtnChangeGauge_Clicked(object sender, EventArgs e)
        {
            LoadIndex();
        }

        async void ToolbarItemHome_Clicked(object sender, EventArgs e)
            => await Navigation.PopToRootAsync();
    }
}
