using System;
using System.Linq;
using System.Threading.Tasks;
using Guardian.PCL.Business;
using Guardian.PCL.Enums;
using Guardian.PCL.Helpers;
using Guardian.PCL.Models;
using Guardian.Resources;
using Guardian.Shared;
using Xunit;

namespace Guardian.Tests;

// The chosen child's reports and location: app usage (day, week, month), the weekly and monthly reports, the
// installed-apps history and the map, from what the child's phone sent to the API
[Collection("api")]
public class ReportsTests(ApiFixture api)
{
    static long Min(int minutes) => minutes * 60_000L;

    // an app as the child's phone reports it, with its minutes of use today, this week and this month
    static object App(string name, int day, int week, int month, string package = null) => new
    {
        Name = name, PackageName = package ?? "com." + name.ToLower(),
        Usage = new[] { new { Interval = "Daily", TimeUsed = Min(day) }, new { Interval = "Weekly", TimeUsed = Min(week) }, new { Interval = "Monthly", TimeUsed = Min(month) } }
    };

    // two days of use: yesterday 3h (Segunda), today 2h (Terça)
    static readonly object[] TwoDays = { App("YouTube", 60, 150, 150), App("WhatsApp", 30, 60, 60), App("Roblox", 20, 60, 60), App("Chrome", 10, 30, 30) };

    // the child's phone registers itself with its apps and, if given, its position; the parent names it
    async Task<DeviceModel> ChildPhone(string model, object[] apps = null, double? latitude = null, double longitude = 0)
    {
        var imei = Guid.NewGuid().ToString("N")[..15];
        await api.Send("api/device", new { IMEI = imei, Apps = apps ?? new object[0] });
        if (latitude != null)
            await api.Send("api/devicelocation", new { IMEI = imei, Latitude = latitude, Longitude = longitude, InsertDate = DateTime.UtcNow });
        var device = await DeviceBusiness.GetByImei(imei);
        device.Model = model;
        await DeviceBusiness.UpdateModelById(device);
        return device;
    }

    static async Task<ChildModel> Child(ParentModel parent, string name, params DeviceModel[] devices)
    {
        var child = new ChildModel { Name = name.EncryptString(), ParentId = parent._id, ParentEmail = parent.Email, BirthDay = DateTime.Today.AddYears(-8).AddMonths(-6), AppLock = new AppLockModel { LocInterval = Min(5) } };
        child.Devices.AddRange(devices);
        await ChildBusiness.Save(child);
        return child;
    }

    async Task<ParentModel> ParentOfDaviWithTwoDays()
    {
        var parent = await Phone.SignUp("Ana");
        var phone = await ChildPhone("Celular do Davi", TwoDays);
        await api.Send("api/device/report", new
        {
            DeviceId = phone._id,
            WeekCharts = new[] { new { WeekDay = "Segunda", TimeUsed = Min(180) }, new { WeekDay = "Terça", TimeUsed = Min(120) } },
            MonthCharts = new[] { new { Month = "3", TimeUsed = Min(300) } }
        });
        await Child(parent, "Davi", phone);
        return parent;
    }

    [Fact]
    public async Task UsageOfTheDayWeekAndMonthWithEachAppsTime()
    {
        Phone.Start(loggedIn: await ParentOfDaviWithTwoDays());

        var daily = Phone.Do("item lstChildren 0", "tap btnAppsUsage");
        Assert.Contains("[ChartDaily] SfChart: YouTube=3600000, WhatsApp=1800000, Roblox=1200000, Outros=600000; legend: YouTube: 1h 0min | WhatsApp: 30min | Roblox: 20min | Outros: 10min", daily);
        Assert.Contains("[lblDailyTotalTime] Label: Total: 2h 0min", daily);

        var weekly = Phone.Do("tab 1");
        Assert.Contains("legend: YouTube: 2 horas | Roblox: 1 hora | WhatsApp: 1 hora | Outros: 30 minutos", weekly);
        Assert.Contains("[lblWeeklyTotalTime] Label: Total: 5 horas", weekly);
        Assert.Contains("3: Chrome: 30min", Phone.Do("tap BtnShowAllWeekly"));

        Assert.Contains("[lblMonthlyTotalTime] Label: Total: 5 horas", Phone.Do("back", "tab 2"));
        Assert.Contains("0: YouTube: 2h 30min", Phone.Do("tap BtnShowAllMonthly"));
        Assert.Contains("O aparelho do seu filho envia o tempo de uso", Phone.Do("back", "tap \"Tutorial\"", "tap \"Como funciona\""));
    }

    [Fact]
    public async Task OthersCountsEveryAppAfterTheTopThreeThoughTwoShareAName()
    {
        var parent = await Phone.SignUp("Ana");
        await Child(parent, "Davi", await ChildPhone("Celular do Davi", TwoDays.Append(App("Mensagens", 10, 30, 30)).Append(App("Mensagens", 5, 20, 20, "com.samsung.android.messaging")).ToArray()));
        Phone.Start(loggedIn: parent);

        // Chrome and the two Mensagens: 25 min today, 1h 20min this week and this month
        Assert.Contains("Roblox=1200000, Outros=1500000;", Phone.Do("item lstChildren 0", "tap btnAppsUsage"));
        Assert.Contains("WhatsApp=3600000, Outros=4800000;", Phone.Do("tab 1"));
        Assert.Contains("WhatsApp=3600000, Outros=4800000;", Phone.Do("tab 2"));
    }

    [Fact]
    public async Task WeeklyReportTotalsAverageAndTheIndexForTheAge()
    {
        Phone.Start(loggedIn: await ParentOfDaviWithTwoDays());

        var report = Phone.Do("item lstChildren 0", "tap btnAppsUsage", "tab 1", "tap BtnWeeklyReport");
        Assert.Contains("[lblPeriod] Label: Período de Segunda a Terça", report);
        Assert.Contains("[lblTotalTime] Label: 5h 0min", report);
        Assert.Contains("[lblAverage] Label: 2h 30min", report);
        Assert.Contains("[lblMaxDay] Label: Segunda", report);
        Assert.Contains("[SfWeekChart] SfChart: (HORAS) Segunda=3, Terça=2", report);
        // 8 years old: up to 2h a day is ideal, up to 3h a bit above
        Assert.Contains("SfLinearGauge: 0..4, pointer at 2.5 (#F0F000)", report);
        Assert.Contains("[lblIndexComment] Label: Davi " + AppResources.AppUsageWeekReportTimeExceeded, report);

        Assert.Contains("[lblTimeUsed] Label: 2h 0m", Phone.Do("item SfWeekChart 1"));
        Assert.DoesNotContain("lblTimeUsed", Phone.Do("item SfWeekChart 1"));
    }

    [Fact]
    public async Task MonthlyReportTotalsAndDailyAveragePerMonth()
    {
        Phone.Start(loggedIn: await ParentOfDaviWithTwoDays());

        var report = Phone.Do("item lstChildren 0", "tap btnAppsUsage", "tab 2", "tap BtnMonthlyReport");
        Assert.Contains("[lblPeriod] Label: Período:Março a Março", report);
        Assert.Contains("[lblTotalTime] Label: 5h 0min", report);
        Assert.Contains("[lblMaxMonthTimeTitle] Label: Tempo total em Março:", report);
        Assert.Contains("[SfMonthChart] SfChart: (DIAS) Tempo total no mês: Março=0.21", report);
        Assert.Contains("[SfMonthAverageChart] SfChart: (HORAS) Média diária no mês: Março=0.16", report);

        Assert.Contains("[lblTimeUsed] Label: 5h 0m", Phone.Do("item SfMonthChart 0"));
        Assert.Contains("[lblAverageTimeUsed] Label: 9m", Phone.Do("item SfMonthAverageChart 0"));
    }

    [Fact]
    public async Task ReportsOfAChildWhosePhoneSentNothingSayWhy()
    {
        var parent = await Phone.SignUp("Ana");
        await Child(parent, "Eva", await ChildPhone("Tablet da Eva"));
        await Child(parent, "Gil");
        await Child(parent, "Ivo", await ChildPhone("Celular do Ivo", new[] { App("YouTube", 0, 40, 40) }));
        Phone.Start(loggedIn: parent);

        Assert.Contains("[lblDaily] Label: " + AppResources.CouldntObtainInformationOfDevice, Phone.Do("item lstChildren 0", "tap btnAppsUsage"));
        Assert.Contains("[lblPeriod] Label: " + AppResources.CouldntObtainInformationOfDevice, Phone.Do("tab 1", "tap BtnWeeklyReport"));
        Assert.Contains("[lblPeriod] Label: " + AppResources.CouldntObtainInformationOfDevice, Phone.Do("back", "tab 2", "tap BtnMonthlyReport"));

        Assert.Contains($"[lblDaily] Label: {AppResources.NoDeviceFoundFor} Gil.", Phone.Do("back", "back", "item lstChildren 1", "tap btnAppsUsage"));
        Assert.Contains("[lblDaily] Label: " + AppResources.AppUsageDeviceDidntSendAppUsageDailyYet, Phone.Do("back", "item lstChildren 2", "tap btnAppsUsage"));
    }

    [Fact]
    public async Task FreePlanGetsTheBePremiumOverlays()
    {
        var parent = await ParentOfDaviWithTwoDays();
        parent.Plan = new ParentPlanModel { Status = PlanStatus.Freemium, ExpirationDate = DateTime.Today.AddDays(-1) };
        await ParentBusiness.Save(parent);
        Phone.Start(loggedIn: parent);

        var daily = Phone.Do("item lstChildren 0", "tap btnAppsUsage");
        Assert.Contains("[frmPremiumDay] Frame: (tap)", daily);
        Assert.DoesNotContain("legend:", daily);
        Assert.Contains(AppResources.PlanRestrictionTextWouldBePremium2, Phone.Do("tap BtnShowAllDaily"));
        Assert.Contains("== ChoosePayment", Phone.Do("answer " + AppResources.AlertBtnYes));

        var map = Phone.Do("back", "back", "tap btnLocation");
        Assert.Contains("[lblExpireText] Label: Você está usando a versão Grátis.", map);
        Assert.Contains("(disabled)", map.Split('\n').Single(l => l.Contains("[slChoosenTime]")));
        Assert.Contains(AppResources.LocationAlertTextFreeVersion, Phone.Do("tap frmPremiumLocation"));
        Assert.Contains("== ChoosePayment", Phone.Do("answer " + AppResources.AlertBtnYes));
    }

    [Fact]
    public async Task InstalledAppsHistoryListsInstallsAndRemovalsThenOpensGooglePlay()
    {
        var parent = await Phone.SignUp("Ana");
        var davi = await Child(parent, "Davi", await ChildPhone("Celular do Davi"));
        await Child(parent, "Eva");
        // a week ago at 23:30 and yesterday at 22:30 in Brasília, the next day in UTC, then today at 00:00 and now; all sent in UTC (…Z), as the API dates its own records
        var brasilia = TimeSpan.FromHours(-3);
        var today = DateTimeOffset.UtcNow.ToOffset(brasilia).Date;
        var lastWeek = new DateTimeOffset(today.AddDays(-7).AddHours(23.5), brasilia);
        var yesterday = new DateTimeOffset(today.AddDays(-1).AddHours(22.5), brasilia);
        await api.Send("api/installedapps", new[]
        {
            new { ChildId = davi._id, DeviceName = "Celular do Davi", AppName = "Snapchat", PackageName = "com.snapchat.android", Action = "Installed", InsertDate = lastWeek.UtcDateTime },
            new { ChildId = davi._id, DeviceName = "Celular do Davi", AppName = "TikTok", PackageName = "com.zhiliaoapp.musically", Action = "Installed", InsertDate = yesterday.UtcDateTime },
            new { ChildId = davi._id, DeviceName = "Celular do Davi", AppName = "Discord", PackageName = "com.discord", Action = "Installed", InsertDate = new DateTimeOffset(today, brasilia).UtcDateTime },
            new { ChildId = davi._id, DeviceName = "Celular do Davi", AppName = "Roblox", PackageName = "com.roblox.client", Action = "Uninstalled", InsertDate = DateTime.UtcNow }
        });
        Phone.Start(loggedIn: parent);

        var history = Phone.Do("item lstChildren 0", "tap btnInstalledApps");
        Assert.Contains("[childName] Label: Davi", history);
        Assert.Contains("0: Hoje | Roblox | Desinstalado", history);
        Assert.Contains("1: Discord | Instalado", history);
        Assert.Contains($"2: Ontem | TikTok | Instalado | {yesterday:dd/MM/yyyy} 22:30", history);
        Assert.Contains($"3: {lastWeek:dd/MM/yyyy} | Snapchat | Instalado | {lastWeek:dd/MM/yyyy} 23:30", history);
        Assert.Contains(AppResources.AppsHistorySeeItOnGoogle, Phone.Do("item lstHistory 2"));
        Assert.Contains("[launcher] https://play.google.com/store/apps/details?id=com.zhiliaoapp.musically", Phone.Do("answer " + AppResources.AlertBtnYes));
        Assert.Contains("== InstalledAppsHistoryTutorial", Phone.Do("tap \"Tutorial\""));

        Assert.Contains("[lblNoHistory] Label: " + AppResources.AppsHistoryNoHistory, Phone.Do("back", "back", "item lstChildren 1", "tap btnInstalledApps"));
    }

    [Fact]
    public async Task MapShowsTheChildrensPinsWithTheirInfoWindowsWarnsOnceADayOfAChildWithoutPhoneAndSavesTheInterval()
    {
        var parent = await Phone.SignUp("Ana");
        var davi = await Child(parent, "Davi", await ChildPhone("Celular", latitude: -23.5), await ChildPhone("Tablet", latitude: -22.5));
        await Child(parent, "Eva");
        await Child(parent, "Caio", await ChildPhone("Celular", latitude: -21.5));
        Phone.Start(loggedIn: parent);

        var alert = Phone.Do("item lstChildren 0", "tap btnLocation");
        Assert.Contains($"ALERT: {AppResources.LocationAlertTitle} / Eva {AppResources.LocationAlertTextNoDevice}", alert);
        // centred on Davi's last device, as wide as his two devices are apart (1 degree of latitude)
        var map = Phone.Do("answer " + AppResources.AlertBtnOk);
        Assert.Contains("[customMap] CustomMap: -22.5, 0 (111.195 km); pins: Davi - Celular (-23.5, 0 em ", map);
        Assert.Contains("Davi - Tablet (-22.5, 0 em ", map);
        Assert.Contains("CustomSlider: 5 (1..60) (thumb #EE0077, progress #EE0077, background #808080)", map);
        // the Android head's map renderer: a marker per pin, whose info window shows the pin's label and its address and time
        Assert.Matches(@"\[info window\] Davi - Celular \| -23\.5, 0 em \d\d/\d\d/\d{4} \d\d:\d\d", Phone.Do("item customMap 0"));
        Assert.Matches(@"\[info window\] Caio - Celular \| -21\.5, 0 em \d\d/\d\d/\d{4} \d\d:\d\d", Phone.Do("item customMap 2"));

        Assert.Contains("[lblSelectedTime] Label: 10 min", Phone.Do("slide slChoosenTime 10"));
        Phone.Do("back");
        Assert.Equal(Min(10), (await ChildBusiness.GetById(davi._id)).AppLock.LocInterval);

        var again = Phone.Do("tap btnLocation");
        Assert.DoesNotContain("ALERT", again);
        Assert.Contains("[lblSelectedTime] Label: 10 min", again);
    }

    [Fact]
    public async Task LeavingTheMapWhoseIntervalCouldNotBeShownKeepsTheChildrensIntervals()
    {
        // Lia, just added, has no app lock yet, so the map can't show an interval
        var parent = await Phone.SignUp("Ana");
        var lia = new ChildModel { Name = "Lia".EncryptString(), ParentId = parent._id, ParentEmail = parent.Email, Devices = { await ChildPhone("Celular", latitude: -23.5) } };
        await ChildBusiness.Save(lia);
        var caio = await Child(parent, "Caio");
        Phone.Start(loggedIn: parent);

        Assert.DoesNotContain("slChoosenTime", Phone.Do("item lstChildren 0", "tap btnLocation", "answer " + AppResources.AlertBtnOk));
        Phone.Do("back");
        Assert.Equal(Min(5), (await ChildBusiness.GetById(caio._id)).AppLock.LocInterval);
        Assert.Null((await ChildBusiness.GetById(lia._id)).AppLock);
    }
}
