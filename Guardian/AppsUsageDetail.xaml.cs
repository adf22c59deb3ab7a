using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Guardian.PCL.Business;
using Guardian.PCL.Enums;
using Guardian.PCL.Helpers;
using Guardian.PCL.Models;
using Guardian.Resources;
using Guardian.Shared;
using Syncfusion.SfChart.XForms;
using Xamarin.Forms;

namespace Guardian
{
    public partial class AppsUsageDetail : TabbedPage
    {
        private List<AppUsageChartModel> _dailyApps;
        private List<AppUsageChartModel> _weeklyApps;
        private List<AppUsageChartModel> _monthlyApps;
        private List<AppUsageChartModel> _dailyAppsChart;
        private List<AppUsageChartModel> _weeklyAppsChart;
        private List<AppUsageChartModel> _monthlyAppsChart;
        private List<AppModel> _apps;
        private List<AppUsageChartModel> _appsChart;

        private readonly string _childId;
        private ChildModel _childModel;
        private ParentModel _parentModel;

        public AppsUsageDetail(string childId)
        {
            InitializeComponent();

            _childId = childId;

            //Events
            TabDaily.Appearing += TabDailyOnAppearing;
            TabWeekly.Appearing += TabWeeklyOnAppearing;
            TabMonthly.Appearing += TabMonthlyOnAppearing;

            BtnShowAllDaily.Clicked += BtnShowAllDailyOnClicked;
            BtnShowAllWeekly.Clicked += BtnShowAllWeeklyOnClicked;
            BtnShowAllMonthly.Clicked += BtnShowAllMonthlyOnClicked;

            //Load page
            Device.BeginInvokeOnMainThread(LoadPage);

            AnalyticsService.TrackPage(PageCategory.AppsUsage);
        }

        private async void BtnShowAllMonthlyOnClicked(object sender, EventArgs e)
        {
            if (!_parentModel.IsPremiumOrFreemium)
            {
                await ShowBePremiumDialog();

                return;
            }

            if (_monthlyApps != null)
            {
                await Navigation.PushAsync(new AppsUsageDetailShowAll(_monthlyApps));
            }
        }

        private async void BtnShowAllWeeklyOnClicked(object sender, EventArgs e)
        {
            if (!_parentModel.IsPremiumOrFreemium)
            {
                await ShowBePremiumDialog();

                return;
            }

            if (_weeklyApps != null)
            {
                await Navigation.PushAsync(new AppsUsageDetailShowAll(_weeklyApps));
            }
        }

        private async void BtnShowAllDailyOnClicked(object sender, EventArgs e)
        {
            if (!_parentModel.IsPremiumOrFreemium)
            {
                await ShowBePremiumDialog();

                return;
            }

            if (_dailyAppsChart != null)
            {
                await Navigation.PushAsync(new AppsUsageDetailShowAll(_dailyApps));
            }
        }

        private async Task ShowBePremiumDialog()
        {
            if (await DisplayAlert(AppResources.PlanRestrictionTitle, AppResources.PlanRestrictionTextWouldBePremium2, AppResources.AlertBtnYes, AppResources.AlertBtnNo))
            {
                if (Device.RuntimePlatform == Device.iOS)
                {
                    await Navigation.PushAsync(new AppPayment());
                }
                else
                {
                    await Navigation.PushModalAsync(new ChoosePayment());
                }
            }
        }

        private async void LoadPage()
        {
            if (!await SessionManager.CheckNetThenShowToast(true))
            {
                return;
            }

            //Load parent
            _parentModel = SessionManager.GetParentFromSession();
        }

        private async Task<List<AppUsageChartModel>> LoadChart()
        {
            try
            {
                if (_appsChart != null)
                {
                    return _appsChart;
                }

                _parentModel = _parentModel ?? SessionManager.GetParentFromSession();
                _childModel = await SessionManager.GetChildFromSession(_childId);
                _apps = await DeviceBusiness.GetAppsFromAllDevices(_childModel, true);

                if (_apps == null)
                {
                    return _appsChart;
                }

                _appsChart = new List<AppUsageChartModel>();

                foreach (var app in _apps)
                {
                    if (app.Usage == null || !app.Usage.Any())
                    {
                        continue;
                    }

                    foreach (var time in app.Usage)
                    {
                        if (time.TimeUsed <= 0)
                        {
                            continue;
                        }

                        _appsChart.Add(new AppUsageChartModel
                        {
                            Name = app.Name.DecryptString(),
                            PackageName = app.PackageName,
                            Interval = time.Interval,
                            TimeUsed = time.TimeUsed
                        });
                    }
                }

                return _appsChart;
            }
            catch (Exception ex)
            {
                SessionManager.CheckNetThenLog(ex, "AppsUsageDetail.LoadPage", true);

                return null;
            }
        }

        private async void TabDailyOnAppearing(object sender, EventArgs e)
        {
            try
            {
                var chart = await LoadChart();

                if (chart == null || !chart.Any())
                {
                    //Message
                    lblDaily.Text = _childModel?.Devices?.Count == 0
                        ? AppResources.NoDeviceFoundFor + " " + _childModel.Name.DecryptString() + "."
                        : AppResources.CouldntObtainInformationOfDevice;

                    //Show all Daily button
                    BtnShowAllDaily.IsVisible = false;

                    return;
                }

                //Verifica se já está populado
                if (seriesDaily.ItemsSource != null)
                {
                    return;
                }

                _dailyApps = _appsChart.FindAll(f => f.Interval == AppUsageType.Daily).OrderByDescending(a => a.TimeUsed).ToList();

                //No apps
                if (!_dailyApps.Any())
                {
                    //Mensagem
                    lblDaily.Text = AppResources.AppUsageDeviceDidntSendAppUsageDailyYet;

                    return;
                }

                //Limitado aos 3 primeiros
                _dailyAppsChart = _dailyApps.Take(3).ToList();
                var remainingApps = _dailyApps.Skip(3);

                var others = new AppUsageChartModel
                {
                    Name = AppResources.AppUsageOthers,
                    Interval = AppUsageType.Daily,
                    TimeUsed = remainingApps.Sum(s => s.TimeUsed)
                };

                _dailyAppsChart.Add(others);

                if (_parentModel.IsPremiumOrFreemium)
                {
                    BtnShowAllDaily.IsVisible = true;

                    //Legenda
                    ChartDaily.Legend = new ChartLegend
                    {
                        OverflowMode = ChartLegendOverflowMode.Wrap,
                        DockPosition = LegendPlacement.Bottom,
                        Orientation = ChartOrientation.Horizontal,
                        LabelStyle = new ChartLegendLabelStyle { FontSize = 18 }
                    };

                    ChartDaily.LegendItemCreated += ChartOnLegendItemCreated;
                    frmPremiumDay.IsVisible = false;
                }
                else
                {
                    frmPremiumDay.IsVisible = true;
                }

                //Adicionar total de tempo
                lblDailyTotalTime.Text =
                    AppResources.AppUsageTotal + " " +
                    Convert.ToString(_dailyApps.Sum(z => z.TimeUsed).ConvertMilesecondsToHumanView());

                //Adicionar dados
                seriesDaily.ItemsSource = _dailyAppsChart;
                seriesDaily.XBindingPath = "Name";
                seriesDaily.YBindingPath = "TimeUsed";

                //Analytics
                AnalyticsService.TrackEvent(PageCategory.AppsUsage, EventCategory.DailyReport);
            }
            catch (Exception ex)
            {
                SessionManager.CheckNetThenLog(ex, "AppsUsageDetail.TabDailyOnAppearing", true);
            }
        }

        private async void TabWeeklyOnAppearing(object sender, EventArgs e)
        {
            try
            {
                var chart = await LoadChart();

                if (chart == null || !chart.Any())
                {
                    //Message
                    lblWeekly.Text = _childModel?.Devices?.Count == 0
                        ? AppResources.NoDeviceFoundFor + " " + _childModel.Name.DecryptString() + "."
                        : AppResources.CouldntObtainInformationOfDevice;

                    //Show all Weekly button
                    BtnShowAllWeekly.IsVisible = false;

                    return;
                }

                //Verifica se já está populado
                if (seriesWeekly.ItemsSource != null)
                {
                    return;
                }

                _weeklyApps = _appsChart.FindAll(f => f.Interval == AppUsageType.Weekly).OrderByDescending(a => a.TimeUsed).ToList();

                if (!_weeklyApps.Any())
                {
                    lblWeekly.Text = AppResources.CouldntObtainInformationOfDevice;

                    return;
                }

                _weeklyAppsChart = _weeklyApps.Take(3).ToList();
                var remainingApps = _weeklyApps.Skip(3);
                var others = new AppUsageChartModel
                {
                    Name = AppResources.AppUsageOthers,
                    Interval = AppUsageType.Weekly,
                    TimeUsed = remainingApps.Sum(s => s.TimeUsed)
                };

                _weeklyAppsChart.Add(others);

                if (_parentModel.IsPremiumOrFreemium)
                {
                    //Legenda
                    ChartWeekly.Legend = new ChartLegend
                    {
                        OverflowMode = ChartLegendOverflowMode.Wrap,
                        DockPosition = LegendPlacement.Bottom,
                        Orientation = ChartOrientation.Horizontal,
                        LabelStyle = new ChartLegendLabelStyle { FontSize = 18 }
                    };

                    ChartWeekly.LegendItemCreated += ChartWeeklyOnLegendItemCreated;
                    frmPremiumWeek.IsVisible = false;
                }
                else
                {
                    frmPremiumWeek.IsVisible = true;
                }

                //Tempo total
                lblWeeklyTotalTime.Text = AppResources.AppUsageTotal + " " + Convert.ToString(_weeklyApps.Sum(z => z.TimeUsed).ConvertMilesecondsToHour()) + " " + AppResources.AppUsageHours;

                //Refresh
                seriesWeekly.ItemsSource = _weeklyAppsChart;
                seriesWeekly.XBindingPath = "Name";
                seriesWeekly.YBindingPath = "TimeUsed";

                //Analytics
                AnalyticsService.TrackEvent(PageCategory.AppsUsage, EventCategory.WeeklyReport);
            }
            catch (Exception ex)
            {
                SessionManager.CheckNetThenLog(ex, "AppsUsageDetail.TabWeeklyOnAppearing", true);
            }
        }

        private async void TabMonthlyOnAppearing(object sender, EventArgs e)
        {
            try
            {
                var chart = await LoadChart();

                if (chart == null || !chart.Any())
                {
                    //Message
                    lblMonthly.Text = _childModel?.Devices?.Count == 0
                        ? AppResources.NoDeviceFoundFor + " " + _childModel.Name.DecryptString() + "."
                        : AppResources.CouldntObtainInformationOfDevice;

                    //Show all Monthly button
                    BtnShowAllMonthly.IsVisible = false;

                    return;
                }

                //Verifica se já está populado
                if (seriesMonthly.ItemsSource != null)
                {
                    return;
                }

                _monthlyApps = _appsChart.FindAll(f => f.Interval == AppUsageType.Monthly).OrderByDescending(a => a.TimeUsed).ToList();

                if (!_monthlyApps.Any())
                {
                    lblMonthly.Text = AppResources.CouldntObtainInformationOfDevice;

                    return;
                }

                _monthlyAppsChart = _monthlyApps.Take(3).ToList();
                var remainingApps = _monthlyApps.Skip(3);
                var others = new AppUsageChartModel
                {
                    Name = AppResources.AppUsageOthers,
                    Interval = AppUsageType.Monthly,
                    TimeUsed = remainingApps.Sum(s => s.TimeUsed)
                };

                _monthlyAppsChart.Add(others);

                if (_parentModel.IsPremiumOrFreemium)
                {
                    //Legenda
                    ChartMonthly.Legend = new ChartLegend
                    {
                        OverflowMode = ChartLegendOverflowMode.Wrap,
                        DockPosition = LegendPlacement.Bottom,
                        Orientation = ChartOrientation.Horizontal,
                        LabelStyle = new ChartLegendLabelStyle { FontSize = 18 }
                    };

                    ChartMonthly.LegendItemCreated += ChartMonthlyOnLegendItemCreated;
                    frmPremiumMonth.IsVisible = false;
                }
                else
                {
                    frmPremiumMonth.IsVisible = true;
                }

                //Tempo total
                lblMonthlyTotalTime.Text = AppResources.AppUsageTotal + " " + Convert.ToString(_monthlyApps.Sum(z => z.TimeUsed).ConvertMilesecondsToHour()) + " " + AppResources.AppUsageHours;

                //Refresh
                seriesMonthly.ItemsSource = _monthlyAppsChart;
                seriesMonthly.XBindingPath = "Name";
                seriesMonthly.YBindingPath = "TimeUsed";

                //Analytics
                AnalyticsService.TrackEvent(PageCategory.AppsUsage, EventCategory.MonthlyReport);
            }
            catch (Exception ex)
            {
                SessionManager.CheckNetThenLog(ex, "AppsUsageDetail.TabMonthlyOnAppearing", true);
            }
        }

        private void ChartOnLegendItemCreated(object sender, ChartLegendItemCreatedEventArgs e)
        {
            try
            {
                var legendItem = e.LegendItem;
                var app = _dailyAppsChart.Find(f => f.Name == legendItem.Label);

                //Add time
                legendItem.Label = app.Name + ": " + app.TimeUsed.ConvertMilesecondsToHumanView();
            }
            catch (Exception ex)
            {
                SessionManager.CheckNetThenLog(ex, "AppsUsageDetail.ChartOnLegendItemCreated", true);
            }
        }

        private void ChartWeeklyOnLegendItemCreated(object sender, ChartLegendItemCreatedEventArgs e)
        {
            try
            {
                var legendItem = e.LegendItem;
                var app = _weeklyAppsChart.Find(f => f.Name == legendItem.Label);

                var hour = app.TimeUsed.ConvertMilesecondsToHour();

                if (hour >= 1)
                {
                    legendItem.Label = hour == 1
                        ? string.Format("{0}: {1} {2}", app.Name, hour, AppResources.AppUsageHour)
                        : string.Format("{0}: {1} {2}", app.Name, hour, AppResources.AppUsageHours);
                }
                else
                {
                    var minutes = app.TimeUsed.ConvertMilesecondsToMinutes();
                    legendItem.Label = minutes == 1
                        ? string.Format("{0}: {1} {2}", app.Name, minutes, AppResources.AppUsageMinute)
                        : string.Format("{0}: {1} {2}", app.Name, minutes, AppResources.AppUsageMinutes);
                }
            }
            catch (Exception ex)
            {
                SessionManager.CheckNetThenLog(ex, "AppsUsageDetail.ChartWeeklyOnLegendItemCreated", true);
            }
        }

        private void ChartMonthlyOnLegendItemCreated(object sender, ChartLegendItemCreatedEventArgs e)
        {
            try
            {
                var legendItem = e.LegendItem;
                var app = _monthlyAppsChart.Find(f => f.Name == legendItem.Label);

                var hour = app.TimeUsed.ConvertMilesecondsToHour();

                if (hour >= 1)
                {
                    legendItem.Label = hour == 1
                        ? string.Format("{0}: {1} {2}", app.Name, hour, AppResources.AppUsageHour)
                        : string.Format("{0}: {1} {2}", app.Name, hour, AppResources.AppUsageHours);
                }
                else
                {
                    var minutes = app.TimeUsed.ConvertMilesecondsToMinutes();
                    legendItem.Label = minutes == 1
                        ? string.Format("{0}: {1} {2}", app.Name, minutes, AppResources.AppUsageMinute)
                        : string.Format("{0}: {1} {2}", app.Name, minutes, AppResources.AppUsageMinutes);
                }
            }
            catch (Exception ex)
            {
                SessionManager.CheckNetThenLog(ex, "AppsUsageDetail.ChartMonthlyOnLegendItemCreated", true);
            }
        }

        private async void ToolbarItemHome_Clicked(object sender, EventArgs e)
        {           
            await Navigation.PopToRootAsync();
        }

        //Relatórios semanal e mensal que o dispositivo enviou
        private async Task<AppUsageDetailChartModel> LoadReport()
        {
            _childModel = _childModel ?? await SessionManager.GetChildFromSession(_childId);
            AppUsageDetailChartModel report = null;
            foreach (var device in _childModel?.Devices ?? new List<DeviceModel>())
                report = report ?? await DeviceAppReportBusiness.GetByDeviceId(device._id);
            if (report != null)
            {
                report.WeekCharts = report.WeekCharts ?? new List<WeekChart>();
                report.MonthCharts = report.MonthCharts ?? new List<MonthChart>();
            }
            SessionManager.Set(SessionKey.AppUsageWeekChart, report);
            return report;
        }

        private async void BtnWeeklyReport_Clicked(object sender, EventArgs e) =>
            await Navigation.PushAsync(new AppUsageWeeklyReport(await LoadReport(), _childModel));

        private async void BtnMonthlyReport_Clicked(object sender, EventArgs e) =>
            await Navigation.PushAsync(new AppUsageWeeklyOrMonthlyReport(await LoadReport(), _childModel));

        private async void ToolbarItemScreenTimeTutorial_Clicked(object sender, EventArgs e) =>
            await Navigation.PushAsync(new Tutorials.ScreenTimeTutorial());

        private async void frmNotPremium_OnTapped(object sender, EventArgs e)
        {
            if (Device.RuntimePlatform == Device.Android)
            {
                await Navigation.PushModalAsync(new ChoosePayment());
                return;
            }

            await Navigation.PushAsync(new AppPayment());
        }

        protected override bool OnBackButtonPressed()
        {
            try
            {
                return base.OnBackButtonPressed();
            }
            catch (Exception ex)
            {
                SessionManager.CheckNetThenLog(ex, "AppsUsageDetail.OnBackButtonPressed", true);

                return false;
            }
        }
    }
}
