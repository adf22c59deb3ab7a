using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Guardian.PCL.Business;
using Guardian.PCL.Enums;
using Guardian.PCL.Helpers;
using Guardian.PCL.Models;
using Guardian.Resources;
using Guardian.Shared;
using Xunit;

namespace Guardian.Tests;

// Time limits and emergency unlock: LimiteOnboarding into LimiteTempo (routines), and EmergencyUnlock
[Collection("api")]
public class TimeLimitsTests
{
    static readonly string[] OnboardingButtons = { "One", "Two", "Three", "Four", "Five", "Six", "Seven", "Eight", "Nine", "Ten", "Next" };

    // a parent whose child has a device with a few apps, as the child's phone reports them
    static async Task<(ParentModel Parent, string ChildId)> ParentWithChild(ParentPlanModel plan = null)
    {
        var parent = await Phone.SignUp("Ana", plan);
        var device = new DeviceModel { IMEI = Guid.NewGuid().ToString("N"), Apps = new List<AppModel> {
            new AppModel { Name = "WhatsApp", PackageName = "com.whatsapp", Category = AppCategory.Favorite },
            new AppModel { Name = "YouTube", PackageName = "com.google.android.youtube", Category = AppCategory.Favorite },
            new AppModel { Name = "Jogo", PackageName = "com.jogo", Category = AppCategory.Installed },
            new AppModel { Name = "Navegador", PackageName = "br.com.alvaro.browser", Category = AppCategory.Browser } } };
        await DeviceBusiness.Save(device);
        var child = new ChildModel { ParentId = parent._id, Name = "Davi".EncryptString(), Devices = { new DeviceModel { _id = device._id } } };
        return (parent, await ChildBusiness.Save(child));
    }

    // home → the child → Rotinas → every onboarding step → LimiteTempo
    static string OpenRoutines(ParentModel parent)
    {
        Phone.Start(loggedIn: parent);
        Phone.Do("item lstChildren 0", "tap btnLimiteOnboarding");
        return Phone.Do(OnboardingButtons.Select(b => "tap btnOnboard" + b).ToArray());
    }

    static async Task<TimeLimitModel> Routine(string childId, string title) => (await TimeLimitBusiness.GetByChildId(childId)).SingleOrDefault(t => t.Title == title);

    [Fact]
    public async Task OnboardingStepsLeadToTheRoutinesWithTheDefaultsCreated()
    {
        var (parent, childId) = await ParentWithChild();
        Phone.Start(loggedIn: parent);

        Assert.Contains("Bem-vindo às Rotinas!", Phone.Do("item lstChildren 0", "tap btnLimiteOnboarding"));
        Assert.Contains("[imgsleep] Image: routine_sleep", Phone.Do("tap btnOnboardOne"));
        Assert.Contains("[imgcreateroutine] Image: create_routine", Phone.Do(OnboardingButtons.Skip(1).SkipLast(1).Select(b => "tap btnOnboard" + b).ToArray()));
        var screen = Phone.Do("tap btnOnboardNext");

        Assert.Contains("== LimiteTempo \"Rotinas\" ==", screen);
        Assert.Contains($"1: {AppResources.SchoolTime} | 07:30 | 12:30 | [swActive] Switch: off", screen);
        var saved = await TimeLimitBusiness.GetByChildId(childId);
        Assert.Equal(new[] { AppResources.TimeSleep, AppResources.SchoolTime, AppResources.HomeWork, AppResources.FunScreens }, saved.Select(t => t.Title));
        Assert.All(saved, t => Assert.False(t.IsActive));
        Assert.Equal(new[] { "com.google.android.youtube", "com.jogo", "com.whatsapp" }, saved[1].LockedPackages.OrderBy(p => p));
        Assert.True(SessionManager.Get<bool>(SessionKey.IsAlreadyCreatedDefaultTimeLimits));
        Assert.Contains("== NewHome", Phone.Do("back"));
    }

    [Fact]
    public async Task SchoolRoutineIsCreatedEditedSwitchedOffAndDeleted()
    {
        var (parent, childId) = await ParentWithChild();
        OpenRoutines(parent);

        Phone.Do("tap arrow", "type txtTitulo Escola", "time startTime 07:00", "time endTime 12:00", "tap Monday", "tap Wednesday", "tap btnConfigBlocks");
        var picker = Phone.Do("answer Escolher apps");
        Assert.Contains("[stackBloqueios] SfPopupLayout: popup", picker);
        Assert.Contains("0: WhatsApp | [swLock] Switch: off", picker);
        Phone.Do("toggle swLock#0", "tap btn_AppsInstalados", "toggle swLock");
        var list = Phone.Do("tap \"Salvar\"");
        Assert.Contains("4: Escola | 07:00 | 12:00 | [swActive] Switch: on", list);
        Assert.Contains("[toast] " + AppResources.TimeLimitAlertTimeLimitCreated, list);
        var school = await Routine(childId, "Escola");
        Assert.Equal(new[] { "Monday", "Wednesday" }, school.DaysOfWeek);
        Assert.Equal(new[] { "com.jogo", "com.whatsapp" }, school.LockedPackages.OrderBy(p => p));
        Assert.False(school.IsAllLocked);

        Assert.Contains("[txtTitulo] Entry: \"Escola\"", Phone.Do("tap btnEdit#4"));
        Assert.Contains("4: Escola e tarefas | 07:00 | 13:30", Phone.Do("type txtTitulo Escola e tarefas", "time endTime 13:30", "tap Friday", "tap \"Salvar\""));
        var edited = await Routine(childId, "Escola e tarefas");
        Assert.Equal((school._id, "13:30"), (edited._id, edited.EndTime));
        Assert.Equal(new[] { "Monday", "Wednesday", "Friday" }, edited.DaysOfWeek);

        Assert.Contains("[toast] " + AppResources.ToastInactive, Phone.Do("toggle swActive#4"));
        Assert.False((await Routine(childId, "Escola e tarefas")).IsActive);

        Assert.Contains(AppResources.TimeLimitAlertDeleteQuestion, Phone.Do("tap btnDelete#4"));
        Assert.Contains(AppResources.TimeLimitAlertDelete, Phone.Do("answer Sim"));
        Assert.Contains("ListView: 4 items", Phone.Do("answer OK"));
        Assert.Null(await Routine(childId, "Escola e tarefas"));

        Assert.Contains("[toast] " + AppResources.ToastActived, Phone.Do("toggle swActive#0"));
        Assert.True((await Routine(childId, AppResources.TimeSleep)).IsActive);
    }

    [Fact]
    public async Task RoutinesKeepTheirLockModeAndAChildWithoutDeviceHasNoBrowsers()
    {
        var (parent, childId) = await ParentWithChild();
        await ChildBusiness.Save(new ChildModel { ParentId = parent._id, Name = "Bia".EncryptString() });
        OpenRoutines(parent);

        // the all-locked sleep default edited without choosing apps again stays all locked; a new routine then asks for its apps
        Assert.Contains("0: Hora de Dormir | 21:00 | 07:00", Phone.Do("tap btnEdit#0", "time endTime 07:00", "tap \"Salvar\""));
        Assert.True((await Routine(childId, AppResources.TimeSleep)).IsAllLocked);
        var alert = Phone.Do("tap arrow", "type txtTitulo Leitura", "time startTime 19:00", "time endTime 20:00", "tap Tuesday", "tap \"Salvar\"");
        Assert.Contains($"ALERT: {AppResources.AlertTitleErrorOops} / {AppResources.TimeLimitAlertSelectaAppsToLock}", alert);
        Assert.Null(await Routine(childId, "Leitura"));

        // Bia has no device: the browsers tab says so
        Phone.Do("answer OK", "back", "item lstChildren 1", "tap btnLimiteOnboarding");
        Phone.Do(OnboardingButtons.Select(b => "tap btnOnboard" + b).ToArray());
        var browsers = Phone.Do("tap arrow", "tap btnConfigBlocks", "answer Escolher apps", "tap btn_Browsers");
        Assert.Contains($"[lblThereIsNoBrowser] Label: {AppResources.TimeLimitNoDevice} Bia.", browsers);
    }

    [Fact]
    public async Task RoutineWithoutTitleOrWithEqualTimesIsNotSaved()
    {
        var (parent, childId) = await ParentWithChild();
        OpenRoutines(parent);

        var alert = Phone.Do("tap arrow", "time startTime 08:00", "time endTime 09:00", "tap Monday", "tap btnConfigBlocks", "answer Bloquear todos", "tap \"Salvar\"");
        Assert.Contains($"ALERT: {AppResources.AlertTitleErrorOops} / {AppResources.TimeLimitAlertFillTitle} / [OK]", alert);

        alert = Phone.Do("answer OK", "type txtTitulo Estudo", "time endTime 08:00", "tap \"Salvar\"");
        Assert.Contains($"ALERT: {AppResources.AlertTitleErrorOops} / {AppResources.TimeLimitAlertFillInitialAndEndTimeNotBeEqual} / [OK]", alert);

        Assert.Contains("[txtTitulo] Entry: \"Estudo\"", Phone.Do("answer OK"));
        Assert.Equal(4, (await TimeLimitBusiness.GetByChildId(childId)).Count);
    }

    [Fact]
    public async Task FreePlanAllowsOneDayPerRoutineAndTwoRoutines()
    {
        var (parent, childId) = await ParentWithChild(new ParentPlanModel { Status = PlanStatus.Freemium, ExpirationDate = DateTime.Today.AddDays(-1) });
        await TimeLimitBusiness.Save(new TimeLimitModel { ChildId = childId, Title = "Dormir", StartTime = "21:00", EndTime = "06:00", DaysOfWeek = { "Sunday" }, IsAllLocked = true });
        Assert.Contains("ListView: 1 items", OpenRoutines(parent));

        var alert = Phone.Do("tap arrow", "type txtTitulo Escola", "time startTime 07:00", "time endTime 12:00", "tap Monday", "tap Tuesday");
        Assert.Contains($"ALERT: {AppResources.AlertTitleFreeVersion} / {AppResources.TimeLimitAlertRestrictionIncludeOnlyOneDay}", alert);
        Phone.Do("answer Não", "tap btnConfigBlocks", "answer Bloquear todos");
        Assert.Contains("1: Escola | 07:00 | 12:00", Phone.Do("tap \"Salvar\""));
        Assert.Equal(new[] { "Monday" }, (await Routine(childId, "Escola")).DaysOfWeek);

        alert = Phone.Do("tap arrow");
        Assert.Contains($"{AppResources.TimeLimitAlertRestrictionIncludeOnly} 2 {AppResources.TimeLimitAlertRestrictionIncludeOnlyBePremium}", alert);
        Assert.Contains("== ChoosePayment", Phone.Do("answer Sim"));
        Assert.Equal(2, (await TimeLimitBusiness.GetByChildId(childId)).Count);
    }

    // the key as the child's phone checks it: HMAC-SHA256 of "<type>:<minute>" keyed by its ParentId, six digits
    static string ChildSideKey(string parentId, EmergencyUnlockType type, DateTime at)
    {
        using var hmac = new HMACSHA256(Encoding.UTF8.GetBytes(parentId));
        var hash = hmac.ComputeHash(Encoding.UTF8.GetBytes($"{type}:{(long)(at - DateTime.UnixEpoch).TotalMinutes}"));
        return (BitConverter.ToUInt32(hash, 0) % 1000000).ToString("000000");
    }

    [Fact]
    public async Task EmergencyKeyIsTheChildsFiveMinuteKeyAndCountsDown()
    {
        var (parent, _) = await ParentWithChild();
        Phone.Start(loggedIn: parent);

        var screen = Phone.Do("item lstChildren 0", "tap btnEmergencyUnlock");
        var now = DateTime.UtcNow;
        var key = screen.Split('\n').Single(l => l.StartsWith("[LblPwd] Label: "))["[LblPwd] Label: ".Length..].Trim();
        Assert.Contains(key, new[] { now, now.AddMinutes(-1) }.Select(at => ChildSideKey(parent._id, EmergencyUnlockType.FiveMinutesUnblock, at)));
        Assert.Contains("[lProgress] SfLinearProgressBar: [##########] 100%", screen);
        Assert.Contains($"{AppResources.EmergencyUnlockValidFor} 5 {AppResources.AppUsageMinutes}.", screen);

        Thread.Sleep(1200);
        Assert.Contains("[lProgress] SfLinearProgressBar: [#########-] 99%", Phone.Do("show"));
        Assert.Contains("== EmergencyUnlokTutorial", Phone.Do("tap \"Tutorial\""));
        // back from the tutorial the countdown goes on (a tick a second, 1/300 each)
        var screenAfter = Phone.Do("back");
        for (var i = 0; i < 3; i++) { Thread.Sleep(1100); screenAfter = Phone.Do("show"); }
        Assert.Matches(@"\[lProgress\] SfLinearProgressBar: \[#########-\] 9[0-8]%", screenAfter);
    }
}
