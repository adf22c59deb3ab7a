using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Guardian.PCL.Business;
using Guardian.PCL.Enums;
using Guardian.PCL.Models;
using Guardian.Shared;
using GuardianApi;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using MonkeyCache.FileStore;
using Xunit;

namespace Guardian.Tests;

// The business classes against the Guardian API stand-in, one job each
[Collection("api")]
public class BusinessApiTests(ApiFixture api)
{
    static string NewId() => Guid.NewGuid().ToString("N");
    static string NewEmail() => $"p{NewId()}@example.com";

    static async Task<ParentModel> SignUp(string name, string password = "segredo1")
    {
        var parent = new ParentModel { Name = name, Email = NewEmail(), Password = CryptData.Crypt(password), Platform = "Android" };
        Assert.NotEmpty(await ParentBusiness.Save(parent));
        return parent;
    }

    static Task<ParentModel> Login(string email, string password) =>
        LoginBusiness.ValidateAndLogAccess(new ParentModel { Email = email, Password = password, Platform = "Android" });

    [Fact]
    public async Task LoginChecksThePassword()
    {
        var parent = await SignUp("Ana");
        var ok = await Login(parent.Email, "segredo1");
        Assert.Equal(parent._id, ok._id);
        Assert.False(ok.IsError);
        Assert.Null(await Login(parent.Email, "errada1")); // Login.xaml.cs reads an answer without Email as "wrong password"
    }

    [Fact]
    public async Task SignUpThenLookUpAndTheEmailIsTaken()
    {
        var email = NewEmail();
        Assert.Null(await ParentBusiness.GetByEmail(email)); // NovaConta: the e-mail is free
        var id = await ParentBusiness.Save(new ParentModel { Name = "Bruno Lima", Email = email, Password = CryptData.Crypt("abc123") });

        Assert.Equal(id, (await ParentBusiness.GetByEmail(email))._id);
        Assert.Contains(await ParentBusiness.GetByName("Bruno Lima"), p => p._id == id);
        Assert.Equal("", await ParentBusiness.Save(new ParentModel { Name = "Outro", Email = email.ToUpperInvariant() }));
    }

    [Fact]
    public async Task ForgottenPasswordIsMailedAndLogsIn()
    {
        var parent = await SignUp("Carla", "velha1");
        Assert.Equal(Errors.EmailNotFound.ToString(), await ParentBusiness.SendNewPassword("x" + parent.Email));
        Assert.Equal(parent.Email, await ParentBusiness.SendNewPassword(parent.Email));

        var mail = (await api.Send("api/test/mail")).Last(m => (string)m["To"] == parent.Email);
        Assert.True((await Login(parent.Email, (string)mail["Code"])).MustChangePwd);
        Assert.Null(await Login(parent.Email, "velha1"));
    }

    [Fact]
    public async Task ChildPhoneIsPairedByCodeThenDeleted()
    {
        var parent = await SignUp("Davi");
        var imei = "35" + Random.Shared.NextInt64(1_000_000_000_000, 9_999_999_999_999);
        var code = imei[^6..];
        var apps = new object[] { new { PackageName = "com.youtube", Usage = new[] { new { Interval = "Daily", TimeUsed = 1_200_000 } } }, new { PackageName = "com.android.vending" } };
        await api.Send("api/device", new { IMEI = imei, IMEICode = code, Apps = apps }); // as the child's app registers its phone

        var device = await DeviceBusiness.GetDeviceByIMEICode(code);
        device.Model = "Celular do Leo";
        var child = new ChildModel { Name = "Leo", ParentId = parent._id, ParentEmail = parent.Email, Devices = { device } };
        Assert.NotEmpty(await ChildBusiness.Save(child));
        Assert.True(await DeviceBusiness.UpdateModelById(device));

        Assert.Equal(child._id, (await ChildBusiness.GetByImei(imei))._id);
        Assert.Equal("Celular do Leo", (await DeviceBusiness.GetByImei(imei)).Model);
        Assert.Equal(child._id, (await ParentBusiness.GetByIdNoCache(parent._id)).Childs.Single()._id);
        var listed = await DeviceBusiness.GetAppsFromAllDevices(child, true);
        Assert.Equal(new[] { "com.android.vending", "com.youtube" }, listed.Select(a => a.PackageName));
        Assert.Equal(20, listed[1].DailyUsedInMinutes);

        Assert.True(await DeviceBusiness.Delete(device));
        Assert.True(await new ChildBusiness().Delete(child));
        Assert.NotNull((await ChildBusiness.GetById(child._id)).DeleteDate);
        Assert.Empty((await ParentBusiness.GetByIdNoCache(parent._id)).Childs);
        Assert.Null(await DeviceBusiness.GetDeviceByIMEICode(code));
    }

    [Fact]
    public async Task TimeLimitsPerChild()
    {
        var childId = await ChildBusiness.Save(new ChildModel { Name = "Lia" });
        var routine = new TimeLimitModel { ChildId = childId, Title = "Escola", StartTime = "07:00", EndTime = "12:00", IsActive = true, DaysOfWeek = { TimeLimitDay.Monday } };
        var usage = new TimeLimitModel { ChildId = childId, Title = "Uso diário", UsageLimit = 7_200_000, IsActive = true };
        Assert.NotEmpty(await TimeLimitBusiness.Save(routine));
        Assert.NotEmpty(await TimeLimitBusiness.Save(usage));

        routine.IsActive = false;
        Assert.True(await TimeLimitBusiness.UpdateTimeLimits(new() { routine }));
        Assert.Equal("Uso diário", (await TimeLimitBusiness.GetOnLyActiveByChildId(childId)).Single().Title);
        Assert.Equal(usage._id, (await ChildBusiness.GetAppLockByChildId(childId)).TimeLimits.Single()._id);

        Assert.True(await TimeLimitBusiness.DeleteUsageLimitGteZeroByChildId(childId));
        Assert.Equal("Escola", (await TimeLimitBusiness.GetByChildId(childId)).Single().Title);
        Assert.True(await TimeLimitBusiness.DeleteById(routine._id));
        Assert.Empty(await TimeLimitBusiness.GetByChildId(childId));
    }

    [Fact]
    public async Task NotificationsSavedListedAndDeleted()
    {
        var (parentId, childId) = (NewId(), NewId());
        Assert.True(await NotificationBusiness.SendPushNotification(new NotificationModel { ParentId = parentId, ChildId = childId, Message = "TikTok instalado", SaveInDb = true }));
        Assert.True(await NotificationBusiness.SendPushNotifications(new() { new() { ParentId = parentId, Message = "Bateria 10%", SaveInDb = true } }));

        Assert.True(await NotificationBusiness.CheckNotReadedByParentId(parentId));
        var list = await NotificationBusiness.GetByParentId(parentId);
        Assert.Equal(2, list.Count);
        Assert.False(await NotificationBusiness.CheckNotReadedByParentId(parentId));
        Assert.Equal("TikTok instalado", (await NotificationBusiness.GetByChildId(childId)).Single().Message);

        Assert.True(await NotificationBusiness.DeleteById(list[0]._id));
        Assert.Single(await NotificationBusiness.GetByParentId(parentId));
        Assert.True(await NotificationBusiness.DeleteByParentId(parentId));
        Assert.Empty(await NotificationBusiness.GetByParentId(parentId));
    }

    [Fact]
    public async Task DeviceReportsAreReadBack()
    {
        var (imei, childId) = (NewId(), NewId());
        var deviceId = await DeviceBusiness.Save(new DeviceModel { IMEI = imei });

        Assert.NotEmpty(await DeviceLocationBusiness.Save(new DeviceLocationModel { IMEI = imei, Latitude = -23.55, Longitude = -46.63, InsertDate = DateTime.UtcNow }));
        Assert.Equal(-23.55, (await DeviceBusiness.GetById(deviceId)).LastLocation.Latitude);

        await InstalledAppsBusiness.Save(new() { new() { ChildId = childId, AppName = "TikTok", Action = "Installed" } });
        Assert.Equal("TikTok", (await InstalledAppsBusiness.GetAllAppsByChildId(childId)).Single().AppName);

        await DeviceAppReportBusiness.Save(new AppUsageDetailChartModel { DeviceId = deviceId, WeekCharts = new() { new() { WeekDay = "Monday", TimeUsed = 3_600_000 } } });
        Assert.Equal(3_600_000, (await DeviceAppReportBusiness.GetByDeviceId(deviceId)).WeekCharts.Single().TimeUsed);
        Assert.Contains($"{deviceId};Monday;3600000", await new ReportBusiness().GetReportCSV(ReportEnum.WeekReport));

        await DeviceLogBusiness.Save(new DeviceLogModel { Key = imei, Error = "falhou" });
        Assert.Equal("falhou", (await DeviceLogBusiness.GetByKey(imei)).Single().Error);
    }

    [Fact]
    public async Task PlansAndCouponsThroughTheCache()
    {
        var plans = await PlanBusiness.GetAll();
        Assert.Equal(3, Barrel.Current.Get<List<PlanModel>>("GetAllPlan").Count);
        Assert.Equal(plans[1].Name, (await PlanBusiness.GetById(plans[1]._id)).Name);

        Assert.NotEmpty(await CupomBusiness.GetAll());
        var code = "TESTE" + Random.Shared.Next(1000, 9999);
        await CupomBusiness.SaveCupom(new CupomModel { Code = code, Value = 5, PlanType = PlanType.Premium, PlanInterval = PaymentInterval.Monthly });
        Assert.DoesNotContain(await CupomBusiness.GetAll(), c => c.Code == code); // the list cached for an hour
        var fresh = await CupomBusiness.GetAll(useCache: false);
        Assert.True(await CupomBusiness.DeleteById(fresh.Single(c => c.Code == code)._id));
        Assert.DoesNotContain(await CupomBusiness.GetAll(useCache: false), c => c.Code == code);
    }

    [Fact]
    public async Task FeatureFeedbackSavedThenUpdated()
    {
        var email = NewEmail();
        Assert.Null(await FeatureFeedbackBusiness.IsEligible(email));
        var id = await FeatureFeedbackBusiness.Save(new FeatureFeedbackModel { Email = email, Rating = 3, Feedback = "Bom" });
        var feed = await FeatureFeedbackBusiness.IsEligible(email);
        Assert.Equal(id, feed._id);
        feed.Rating = 5;
        Assert.Equal(id, await FeatureFeedbackBusiness.UpdateFeedBack(feed));
        Assert.Equal(5, (await FeatureFeedbackBusiness.IsEligible(email)).Rating);
    }

    [Fact]
    public async Task CardPaymentIsDeclinedAndGrantsNoPlan()
    {
        var parent = await SignUp("Caio");
        var plan = (await PlanBusiness.GetAll()).First(p => p.Type == PlanType.PremiumUnlimited);
        Assert.NotNull(await PaymentBusiness.Create(new CheckoutModel
        {
            ParentId = parent._id, PlanId = plan._id, Interval = PaymentInterval.Monthly, PaymentType = PaymentType.CieloAutoRecurrent,
            CieloCheckoutModel = new() { Payment = new() { Type = "CreditCard", Amount = plan.MonthlyAmount, Recurrent = true, CreditCard = new() { CardNumber = "4111111111111111", Holder = "CAIO", ExpirationDate = "12/2030", SecurityCode = "123" } } },
        }));
        Assert.Null((await ParentBusiness.GetByIdNoCache(parent._id)).Plan);
    }

    [Fact]
    public async Task PlanUpdatedThenCanceledKeepsThePaidMonth()
    {
        var parent = await SignUp("Duda");
        var bought = DateTime.Today.AddDays(-3);
        parent.Plan = new ParentPlanModel { Type = PlanType.Premium, Status = PlanStatus.Active, PaymentType = PaymentType.Google, PaymentInterval = PaymentInterval.Monthly, DeviceLimit = 2, PurchaseDate = bought };
        Assert.Equal(parent._id, await ParentBusiness.UpdatePlan(parent));
        Assert.True((await ReportBusiness.GetLastSalesReport(bought, DateTime.Today)).First().Google >= 1);

        Assert.True(await PaymentBusiness.Cancel(new PaymentCancelLogModel { ParentId = parent._id, Reason = "Preço" }));
        var after = await ParentBusiness.GetByIdNoCache(parent._id);
        Assert.Equal(PlanStatus.Canceled, after.Plan.Status);
        Assert.True(after.IsPremium && after.WasPremium);
        Assert.False(await PaymentBusiness.Cancel(new PaymentCancelLogModel { ParentId = parent._id }));
    }

    [Fact]
    public async Task CallingCodesAndYouTubeThroughTheUrlHelpers()
    {
        Assert.Contains(await PrefixesCodesBusiness.GetCountriesByCallingCodeAsync(), c => c.Alpha3Code == "BRA" && c.CallingCodes.Contains("55"));
        Assert.Equal("351", (await PrefixesCodesBusiness.GetAlphaCode("PRT")).CallingCodes.Single());

        var token = (string)(await api.Send("youtube/account", new
        {
            Subscriptions = new[] { new { ChannelId = "UC123", Title = "Ciência Todo Dia" } },
            LikedVideos = new[] { new { Id = "v1", Title = "Vulcões", Thumbnail = "https://img.example/v.jpg" } },
        }))["access_token"];
        Assert.Equal("UC123", (await YouTubeBusiness.GetSubscribers(token)).Items.Single().Snippet.ResourceId.ChannelId);
        Assert.Equal("https://img.example/v.jpg", (await YouTubeBusiness.GetLikedVideos(token)).Items.Single().Snippet.Thumbnails.Standard.Url);
        Assert.Null((await YouTubeBusiness.GetSubscribers("revoked")).Items);
    }

    [Fact]
    public async Task AGatewayErrorIsTriedAgainWithTheSameRequest()
    {
        // the API stand-in behind a gateway that answers 503 once when told, then passes the calls on again
        api.Stop();
        var backend = GuardianApiServer.Start("http://127.0.0.1:0");
        using var http = new HttpClient { BaseAddress = new Uri(GuardianApiServer.Address(backend)) };
        var failNext = false;
        var gateway = WebApplication.Create(new[] { "--urls", ApiFixture.Url.TrimEnd('/') });
        gateway.Run(async context =>
        {
            if (failNext) { failNext = false; context.Response.StatusCode = 503; return; }
            var request = new HttpRequestMessage(new HttpMethod(context.Request.Method), context.Request.Path.Value.TrimStart('/') + context.Request.QueryString);
            if (!HttpMethods.IsGet(context.Request.Method))
                request.Content = new StringContent(await new StreamReader(context.Request.Body).ReadToEndAsync(), Encoding.UTF8, "application/json");
            var response = await http.SendAsync(request);
            context.Response.StatusCode = (int)response.StatusCode;
            await context.Response.WriteAsync(await response.Content.ReadAsStringAsync());
        });
        await gateway.StartAsync();
        try
        {
            var parent = await SignUp("Eva");
            Assert.Empty((await ParentBusiness.GetById(parent._id)).Childs); // kept for ten minutes
            var imei = NewId();
            await api.Send("api/device", new { IMEI = imei, Apps = new[] { new { PackageName = "com.youtube", Usage = new[] { new { Interval = "Daily", TimeUsed = 1_200_000 } } } } });
            var child = new ChildModel { Name = "Leo", ParentId = parent._id, Devices = { await DeviceBusiness.GetByImei(imei) } };
            await ChildBusiness.Save(child);
            Assert.NotEmpty(await CupomBusiness.GetAll()); // kept for an hour
            var code = "TESTE" + Random.Shared.Next(1000, 9999);
            await CupomBusiness.SaveCupom(new CupomModel { Code = code, Value = 5 });

            failNext = true;
            Assert.Equal(child._id, (await ParentBusiness.GetByIdNoCache(parent._id)).Childs.Single()._id);
            failNext = true;
            Assert.Equal(20, (await DeviceBusiness.GetAppsFromAllDevices(child, true)).Single().DailyUsedInMinutes);
            failNext = true;
            Assert.Contains(await CupomBusiness.GetAll(useCache: false), c => c.Code == code);
        }
        finally
        {
            await gateway.DisposeAsync();
            GuardianApiServer.Stop(backend);
            api.Start();
        }
    }

    [Fact]
    public async Task ServerDownOrFailingEndsTheCalls()
    {
        api.Stop();
        var asked = 0; // a gateway error is tried once more with a new client, then given up
        var failing = WebApplication.Create(new[] { "--urls", ApiFixture.Url.TrimEnd('/') });
        failing.Run(context => { asked++; context.Response.StatusCode = 503; return Task.CompletedTask; });
        await failing.StartAsync();
        try
        {
            var call = ChildBusiness.GetById("x");
            Assert.Same(call, await Task.WhenAny(call, Task.Delay(TimeSpan.FromSeconds(20))));
            Assert.Null(await call);
            Assert.Equal(2, asked);
        }
        finally
        {
            await failing.DisposeAsync();
        }

        Assert.False(await DeviceLogBusiness.CheckNet());
        Assert.False(BaseBusiness.HasNetConnection);
        api.Start();
        Assert.True(await DeviceLogBusiness.CheckNet());
    }
}
