using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Guardian.PCL.Business;
using Guardian.PCL.Helpers;
using Guardian.PCL.Models;
using Guardian.Resources;
using Guardian.Shared;
using Xunit;

namespace Guardian.Tests;

// Pairing a child's phone (QRCode, QrCodeInvalid, NovoPerfil) and setting it up (ConfigFilho, ConfigUso, BrowserHistory)
[Collection("api")]
public class PairingTests(ApiFixture api)
{
    // the child's phone registers itself as the child app does: its IMEI, the 6-character code it shows, its apps
    async Task<(string Id, string Code)> ChildPhone(params (string Name, string Package, string Category)[] apps)
    {
        var code = Guid.NewGuid().ToString("N").Substring(0, 6).ToUpperInvariant();
        var id = (string)await api.Send("api/device", new { IMEI = "35" + code, IMEICode = code, Platform = "Android",
            Apps = apps.Select(a => new { a.Name, PackageName = a.Package, a.Category }) });
        return (id, code);
    }

    static async Task<ChildModel> Child(ParentModel parent, params string[] deviceIds)
    {
        var child = new ChildModel { ParentId = parent._id, Name = "Bia".EncryptString(), Gender = "Feminino".EncryptString(), BirthDay = new DateTime(2012, 5, 10) };
        foreach (var id in deviceIds) child.Devices.Add(await DeviceBusiness.GetById(id));
        await ChildBusiness.Save(child);
        return child;
    }

    const string Add = "tap \"Adicionar filho ou dispositivo\"", Profile = "tap \"Perfil e dispositivos\"";

    static string[] TypeCode(string code) => code.Select((c, i) => $"type edCode{i + 1} {c}").ToArray();

    static string Photo(params byte[] bytes)
    {
        var path = Path.GetTempFileName();
        File.WriteAllBytes(path, bytes);
        return path;
    }

    const string NoCamera = "android.permission.ACCESS_FINE_LOCATION,android.permission.READ_EXTERNAL_STORAGE,android.permission.WRITE_EXTERNAL_STORAGE";

    [Fact]
    public async Task ScanPairsANewChildWithAPhotoThenTheFirstSetupLocksTheUninstall()
    {
        var parent = await Phone.SignUp("Ana Lima");
        var (id, code) = await ChildPhone(("Guardian", "com.example.child", "UninstallLock"));
        var photo = Photo(0x89, 0x50, 0x4E, 0x47, 1, 2);
        Phone.Start(loggedIn: parent);

        Assert.Contains("== ZXingScannerPage", Phone.Do(Add, "tap btnNext"));
        Assert.Contains(AppResources.NewProfileWhoUseThisDevice, Phone.Do($"scan {{\"_id\":\"{id}\",\"IMEI\":\"35{code}\"}}"));
        Assert.Contains(AppResources.NewProfileAlertFillChildName, Phone.Do("type deviceName Celular do Pedro", "tap btnSave"));
        Assert.Contains("WAITING: galeria", Phone.Do("answer OK", "type childName Pedro", "pick childGen 1", "pick birthDay 13", "pick birthMonth 2", "pick birthYear 3", "tap childPicture"));
        Assert.Contains("birthDay has no item 31", Phone.Do($"pickimage {photo}", "pick birthMonth 8", "pick birthDay \"31\"")); // September has 30 days
        Phone.Do("pick birthMonth 9", "pick birthDay \"31\"", "tap btnSave");
        Assert.Contains("0: Guardian | [swApp] Switch: off", Phone.Do("answer OK", "answer Entendi"));
        Assert.Contains(AppResources.AlertTextDataSaved, Phone.Do("toggle swApp", "tap \"Salvar\"", "answer Legal!"));

        var child = (await ParentBusiness.GetByEmail(parent.Email)).Childs.Single();
        Assert.Equal(("Pedro", "Masculino"), (child.Name.DecryptString(), child.Gender.DecryptString()));
        Assert.Equal((10, 31), (child.BirthDay.Value.Month, child.BirthDay.Value.Day));
        Assert.Equal(("Celular do Pedro", id), (child.Devices.Single().Model, child.Devices.Single()._id));
        Assert.Equal("Celular do Pedro", (await DeviceBusiness.GetById(id)).Model);
        Assert.Equal(File.ReadAllBytes(photo), await api.Http.GetByteArrayAsync("images/" + child.ProfilePictureName));
        Assert.True(child.AppLock.IsSaved);
        Assert.Equal(new[] { "com.example.child" }, child.AppLock.LockedPackages);
    }

    [Fact]
    public async Task TypedCodeAddsADeviceToTheChildAfterEmptyAndUnknownCodes()
    {
        var parent = await Phone.SignUp("Ana Lima");
        var child = await Child(parent, (await ChildPhone()).Id);
        var (id, code) = await ChildPhone(("TikTok", "com.zhiliaoapp.musically", "Installed"));
        Phone.Start(loggedIn: parent);

        Phone.Do("item lstChildren 0", Profile, "tap btnAddDevice", "tap btnCantRead");
        Assert.Contains(AppResources.QrCodeInvalidToastFillAll, Phone.Do("tap btnValidar"));
        Phone.Do(TypeCode("ZZZZZZ"));
        Assert.Contains(AppResources.QrCodeInvalidDeviceNotFound, Phone.Do("tap btnValidar"));
        Phone.Do("answer OK");
        Phone.Do(TypeCode(code));
        Assert.Contains(AppResources.NewProfileInformDeviceName, Phone.Do("tap btnValidar"));
        Assert.Contains(AppResources.NewProfileAlertDeviceSaved, Phone.Do("type deviceName Tablet", "tap btnSave"));
        Assert.Contains("== ConfigUso", Phone.Do("answer OK", "answer Entendi"));

        var saved = await ChildBusiness.GetById(child._id);
        Assert.Equal("Tablet", saved.Devices.Single(d => d._id == id).Model);
        Assert.Equal(2, saved.Devices.Count);
    }

    [Fact]
    public async Task QRCodeAsksForTheCameraSharesTheLinkAndFallsBackToTheTypedCode()
    {
        Phone.Start(permissions: NoCamera, loggedIn: await Phone.SignUp("Ana Lima"));
        for (var i = 0; i < 3; i++)
            Phone.Do("tap btnShowPermissions", "answer Negar", "answer OK"); // the camera refused at the first run

        Assert.Contains("[share] " + AppResources.QRCodeShareLinkText, Phone.Do(Add, "tap BtnShareAndroid"));
        Assert.Contains(AppResources.QRCodeCameraPermission, Phone.Do("tap btnNext"));
        Assert.Contains("== ZXingScannerPage", Phone.Do("answer \"Ativar agora\"", "answer Permitir"));
        Assert.Contains(AppResources.QRCodeInvalid, Phone.Do("scan abc", "scan {\"_id\":", "scan 42"));
        Assert.Contains("== QrCodeInvalid", Phone.Do("answer OK"));
        Assert.Contains("== NewHome", Phone.Do("back", "tap \"Fazer isso depois\""));
    }

    [Fact]
    public async Task ConfigFilhoRenamesThenDeletesADevice()
    {
        var parent = await Phone.SignUp("Ana Lima");
        var (phone, tablet) = ((await ChildPhone()).Id, (await ChildPhone()).Id);
        await DeviceBusiness.UpdateModelById(new DeviceModel { _id = phone, Model = "Celular" });
        await DeviceBusiness.UpdateModelById(new DeviceModel { _id = tablet, Model = "Tablet" });
        var child = await Child(parent, phone, tablet);
        Phone.Start(loggedIn: parent);

        Assert.DoesNotContain("Label: Celular", Phone.Do("item lstChildren 0", Profile, "tap \"Lapis.png\"")); // the tapped device's row is edited
        Assert.Contains(AppResources.ConfigFilhoToastFillName, Phone.Do("type \"Celular\" \"\"", "tap \"OK\""));
        Phone.Do("tap \"Lapis.png\"");
        Assert.Contains(AppResources.ConfigFilhoToastDeviceNameALtered, Phone.Do("type \"Celular\" Celular da Bia", "tap \"OK\""));
        Assert.Equal("Celular da Bia", (await DeviceBusiness.GetById(phone)).Model.DecryptString());
        Assert.DoesNotContain("Label: Tablet", Phone.Do("tap \"Lapis.png\"#1")); // each device has its own row

        Assert.Contains(AppResources.ConfigFilhoAlertExcludeDevice, Phone.Do("tap \"lixo27x27.png\"#1", "answer Sim"));
        Assert.Null(await DeviceBusiness.GetById(tablet));
        Assert.Equal(new[] { phone }, (await ChildBusiness.GetById(child._id)).Devices.Select(d => d._id));
    }

    [Fact]
    public async Task ConfigFilhoEditsTheChildAndItsPhotoThenDeletesIt()
    {
        var parent = await Phone.SignUp("Ana Lima");
        var child = await Child(parent, (await ChildPhone()).Id);
        var photo = Photo(7, 7, 7);
        Phone.Start(loggedIn: parent);

        Phone.Do("item lstChildren 0", Profile, "tap \"Editar dados\"", "type editName Beatriz", "pick birthMonth 5", "pick birthDay 9", "pick editGen 1");
        Assert.Contains(AppResources.ConfigFilhoAlertChildDataAltered, Phone.Do("tap btnEditGravar"));
        Assert.Contains(AppResources.AlertTextImageAltered, Phone.Do("answer OK", "tap childPicture", $"pickimage {photo}"));
        var saved = await ChildBusiness.GetById(child._id);
        Assert.Equal(("Beatriz", "Masculino", new DateTime(2012, 6, 11)), (saved.Name.DecryptString(), saved.Gender.DecryptString(), saved.BirthDay.Value));
        Assert.Equal(File.ReadAllBytes(photo), await api.Http.GetByteArrayAsync("images/" + saved.ProfilePictureName));

        Assert.Contains("[lblNoChild]", Phone.Do("answer OK", "tap \"Excluir perfil\"", "answer Sim", "answer OK"));
        Assert.NotNull((await ChildBusiness.GetById(child._id)).DeleteDate);
    }

    [Fact]
    public async Task ConfigUsoLocksTwoAppsAndTheUninstallLock()
    {
        var parent = await Phone.SignUp("Ana Lima");
        var (id, _) = await ChildPhone(("TikTok", "com.zhiliaoapp.musically", "Installed"), ("Jogo", "com.example.game", "Installed"),
            ("Chrome", "com.android.chrome", "Browser"), ("Guardian", "com.example.child", "UninstallLock"));
        var child = await Child(parent, id);
        Phone.Start(loggedIn: parent);

        Phone.Do("item lstChildren 0", "tap \"Bloqueio de aplicativos\"", "tap btn_AppsInstalados", "toggle swApp#0", "tap btn_Browsers");
        Assert.Contains("0: Chrome | [swApp] Switch: on", Phone.Do("toggle switchMainBrowsers"));
        Assert.Contains(AppResources.ConfiUsoAlertMessageInstallationFinished, Phone.Do("tap btn_Block", "toggle swApp", "tap \"Salvar\""));
        Phone.Do("answer Legal!");

        var locked = (await ChildBusiness.GetAppLockByChildId(child._id)).LockedPackages;
        Assert.Equal(new[] { "com.android.chrome", "com.example.child", "com.example.game" }, locked.OrderBy(p => p));
        Assert.Contains("== ConfigUsoTutorial", Phone.Do("tap \"Tutorial\""));
    }

    [Fact]
    public async Task ConfigUsoShowsTheAppNamesAndKeepsEachAppsOwnLock()
    {
        var parent = await Phone.SignUp("Ana Lima");
        await Child(parent, (await ChildPhone()).Id);
        var (_, code) = await ChildPhone(("Instagram".EncryptString(), "com.instagram.android", "Favorite"), ("WhatsApp", "com.whatsapp", "Favorite"),
            ("Zap", "com.zap", "Favorite"), ("Jogo", "com.example.game", "Installed"), ("TikTok", "com.zhiliaoapp.musically", "Installed"),
            ("Xadrez", "com.xadrez", "Installed"), ("Guardian".EncryptString(), "com.example.child", "UninstallLock"));
        Phone.Start(loggedIn: parent);

        // a device added: the last step's uninstall list, then the favorites of a lock not saved yet, by their names
        Phone.Do("item lstChildren 0", Profile, "tap btnAddDevice", "tap btnCantRead");
        Phone.Do(TypeCode(code));
        Assert.Contains(": Guardian | [swApp] Switch: off", Phone.Do("tap btnValidar", "type deviceName Tablet", "tap btnSave", "answer OK", "answer Entendi"));
        Assert.Contains(": Instagram | [swApp] Switch: off", Phone.Do("tap btn_Favorite"));
        Phone.Do("toggle swApp#0", "toggle swApp#1", "tap btn_AppsInstalados", "toggle swApp#0", "toggle swApp#1", "tap \"Salvar\"", "answer Legal!");

        // opened again, most favorites and most installed apps locked: the third of each stays unlocked
        Assert.Contains("[swApp] Switch: off", Phone.Do("item lstChildren 0", "tap \"Bloqueio de aplicativos\""));
        Assert.Contains("2: Xadrez | [swApp] Switch: off", Phone.Do("tap btn_AppsInstalados"));
    }

    [Fact]
    public async Task WithoutAPlanTheTabsAndTheDeviceCountAreGated()
    {
        var parent = await Phone.SignUp("Ana Lima", new ParentPlanModel { Type = "Premium", Status = "Active", DeviceLimit = 2, ExpirationDate = DateTime.Today.AddDays(-3) });
        await Child(parent, (await ChildPhone(("YouTube", "com.google.android.youtube", "Favorite"))).Id);
        var (_, code) = await ChildPhone();
        Phone.Start(loggedIn: parent);

        Assert.Contains("[switchMainSecurityInformation]", Phone.Do("item lstChildren 0", "tap \"Bloqueio de aplicativos\""));
        Assert.Contains("[switchMainFavorite] Switch: off (disabled)", Phone.Do("tap btn_Favorite"));
        Assert.Contains("== ChoosePayment", Phone.Do("tap frmPremiumFavorite"));

        Phone.Do("back", "back", Add, "tap btnCantRead");
        Phone.Do(TypeCode(code));
        Phone.Do("tap btnValidar", "type childName Caio", "pick childGen 1", "pick birthDay 1", "pick birthMonth 1", "pick birthYear 1", "type deviceName Tablet");
        Assert.Contains($"{AppResources.NewProfileAlertPlanRestriction} 2 {AppResources.NewProfileAlertPlanRestriction2}", Phone.Do("tap btnSave"));
        Assert.Contains(AppResources.NewProfileAlertPlanRestriction, Phone.Do("answer Não", "tap btnSave")); // asked again after a refusal
        Assert.Contains("== ChoosePayment", Phone.Do("answer Sim"));
        Assert.Single((await ParentBusiness.GetByEmail(parent.Email)).Childs);
    }

    [Fact]
    public async Task BrowserHistoryListsTheChildsSitesByDay()
    {
        var parent = await Phone.SignUp("Ana Lima");
        var (id, code) = await ChildPhone(("Chrome", "com.android.chrome", "Browser"));
        await Child(parent, id);
        var now = DateTime.UtcNow;
        object Visit(string url, double days, string imei = null) => new { IMEI = imei ?? "35" + code, Url = url, InsertDate = now.AddDays(days) };
        await api.Send("api/browserhistory", new[] { Visit("https://www.wikipedia.org", -0.001), Visit("http://escola.example/aula", -1),
            Visit("https://jogos.example", -4), Visit("https://video.example", -4.001), Visit("https://outro.example", 0, "outro") });
        Phone.Start(loggedIn: parent);

        Phone.Do("item lstChildren 0", "tap \"Histórico de navegação\"", "toggle swApp", "tap \"Salvar\"");
        var screen = Phone.Do("answer Legal!");
        var day = Extensions.ConvertDateToBrazilianDate(now.AddDays(-4)).ToString("dd/MM/yyyy");
        Assert.Contains("[lstHistory] ListView: 4 items", screen);
        Assert.Contains($"0: {AppResources.BrowserHistoryToday} | www.wikipedia.org", screen);
        Assert.Contains($"1: {AppResources.BrowserHistoryYesterday} | escola.example/aula", screen);
        Assert.Contains($"2: {day} | jogos.example", screen);
        Assert.Contains("3: video.example", screen);
        Assert.Equal(new[] { "com.android.chrome" }, (await ParentBusiness.GetByEmail(parent.Email)).Childs[0].AppLock.LockedPackages);
    }
}
