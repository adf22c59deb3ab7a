using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Guardian.Helpers;
using Guardian.PCL.Business;
using Guardian.PCL.Enums;
using Guardian.PCL.Helpers;
using Guardian.PCL.Models;
using Guardian.Resources;
using Guardian.Shared;
using Xamarin.Forms;
using Xunit;

namespace Guardian.Tests;

// Alerts (AlertHub), notifications (NotificationHub), the chat, feature feedback, and the Firebase token
[Collection("api")]
public class AlertsChatTests(ApiFixture api)
{
    // a parent with a child Davi whose alerts are these
    static async Task<(ParentModel, ChildModel)> Family(params string[] alerts)
    {
        var parent = await Phone.SignUp("Ana Souza");
        var child = new ChildModel { ParentId = parent._id, Name = "Davi".EncryptString(), AppLock = new AppLockModel { ActiveAlerts = alerts.ToList() } };
        await ChildBusiness.Save(child);
        return (parent, child);
    }

    // what the child's phone sends when something happens there
    Task Notify(ParentModel parent, ChildModel child, string message) =>
        api.Send("api/notification", new { Title = "Davi", Message = message, ParentId = parent._id, ChildId = child._id, Platform = "Android", SaveInDb = true });

    // the screen once it shows the text (the chat polls every 6 s), 15 s at most
    static string Until(string text, params string[] commands)
    {
        var screen = Phone.Do(commands);
        for (var i = 0; i < 30 && !screen.Contains(text); i++, Thread.Sleep(500))
            screen = Phone.Do("show");
        return screen;
    }

    [Fact]
    public async Task AlertHubSwitchesAlertsAndListsTheChildsNotifications()
    {
        var (parent, child) = await Family(Alert.AdultContent);
        await Notify(parent, child, "Instalou Jogo X");
        Phone.Start(loggedIn: parent);

        Assert.Contains("[SwImproperContent] Switch: on", Phone.Do("item lstChildren 0", "tap \"Alertas\""));
        Assert.Contains($"[toast] {AppResources.ToastActived} 👍", Phone.Do("toggle SwInstalledApps"));
        Phone.Do("toggle SwLowBattery");
        Assert.Contains($"[toast] {AppResources.ToastInactive} 👍", Phone.Do("toggle SwImproperContent"));
        Assert.Contains("0: Davi | Instalou Jogo X", Phone.Do("tab TabView 1"));
        Assert.Equal(new[] { Alert.InstalledApps, Alert.Battery }, (await ChildBusiness.GetById(child._id)).AppLock.ActiveAlerts);
        Assert.Contains("[toast] " + AppResources.AlertTextAnErrorOcurredWhenSave, api.Offline(() => Phone.Do("tab TabView 0", "toggle SwScreeTime"))); // not saved: not said to be
        Assert.Contains("== AlertHubTutorial", Phone.Do("tap \"Tutorial\""));
    }

    [Fact]
    public async Task NotificationHubListsThenDeletesOneAndAllAfterConfirming()
    {
        var (parent, child) = await Family();
        foreach (var message in new[] { "Instalou Jogo X", "Bateria em 10%", "Desinstalou Y" })
            await Notify(parent, child, message);
        Assert.True(await NotificationBusiness.CheckNotReadedByParentId(parent._id));
        Phone.Start(loggedIn: parent);

        var hub = Phone.Do("tap \"Notificações\"");
        Assert.Contains("[listGerenciar] ListView: 3 items", hub);
        Assert.Contains("1: Davi | Bateria em 10%", hub);
        Assert.False(await NotificationBusiness.CheckNotReadedByParentId(parent._id)); // seen: checked at the API

        Assert.Contains(AppResources.NotificationHubWantToDelete, Phone.Do("tap \"Excluir\"#1"));
        Assert.Contains("ListView: 3 items", Phone.Do("answer Não"));
        var done = $"[toast] {AppResources.AlertTitleDone}, {AppResources.NotificationHubNotificationDeleted}";
        var one = Phone.Do("tap \"Excluir\"#1", "answer Sim");
        Assert.Contains(done, one);
        Assert.DoesNotContain("Bateria", one);
        Assert.Equal(new[] { "Desinstalou Y", "Instalou Jogo X" }, (await NotificationBusiness.GetByParentId(parent._id)).Select(n => n.Message));

        Assert.Contains(AppResources.NotificationHubWantToDeleteAll, Phone.Do("tap \"Excluir todas\""));
        var all = Phone.Do("answer Sim");
        Assert.Contains(done, all);
        Assert.Contains("[lbl_ThereIsNothing] Label", all);
        Assert.Empty(await NotificationBusiness.GetByParentId(parent._id));
    }

    [Fact]
    public async Task ChatSendsReceivesTheChildsMessageAndRefusesAnEmptyOne()
    {
        var (parent, child) = await Family();
        Phone.Start(loggedIn: parent);

        Phone.Do("item lstChildren 0", "tap \"Chat\"", "type \"Mensagem\" Oi, filho", "tap \"Enviar\"");
        var sent = Phone.Do("type \"Mensagem\" Tudo bem?", "tap \"Enviar\"");
        Assert.Contains("0: Você | Oi, filho", sent);
        Assert.Contains("1: Você | Tudo bem?", sent);
        Assert.Contains("Entry: \"\" (Mensagem)", sent);

        // the child's phone answers; the page asks the API every 6 s
        await api.Send("api/chatmessage", new { ChildId = child._id, ParentId = parent._id, Type = "Child", Message = "Tudo, pai!".EncryptString() });
        Assert.Contains("2: Filho | Tudo, pai!", Until("Filho", "show"));

        Assert.Contains("[toast] " + AppResources.ChatCantSendEmptyMessage, Phone.Do("tap \"Enviar\""));
        var stored = await ChatMessageBusiness.GetChatMessageByFilter(new ChatFilterModel { ChildId = child._id });
        Assert.Equal(new[] { "Parent: Oi, filho", "Parent: Tudo bem?", "Child: Tudo, pai!" }, stored.Select(m => m.Type + ": " + m.Message.DecryptString()));
        Assert.Contains("2: Filho | Tudo, pai!", Phone.Do("back", "tap \"Chat\"")); // opened again: the last 30 days
    }

    [Fact]
    public async Task AChatOpenedOfflineLoadsOnceTheApiIsBack()
    {
        var (parent, child) = await Family();
        Phone.Start(loggedIn: parent);
        Phone.Do("item lstChildren 0");
        Assert.Contains("[toast] " + AppResources.ToastNoNetConnection, api.Offline(() => Phone.Do("tap \"Chat\"")));
        await api.Send("api/chatmessage", new { ChildId = child._id, ParentId = parent._id, Type = "Child", Message = "Voltei".EncryptString() });
        Assert.Contains("0: Filho | Voltei", Until("Filho", "show"));
    }

    static string AskToRate(ParentModel parent)
    {
        ConsoleScreen.Current.Invoke(() => new FeatureRatingPopup().CreateAndShow("AppLock", parent, Application.Current.MainPage.Navigation));
        return Phone.Do("show");
    }

    [Fact]
    public async Task AParentTheApiChoseRatesAFeatureWithAComment()
    {
        var (parent, _) = await Family();
        Phone.Start(loggedIn: parent);
        Assert.DoesNotContain("ALERT", AskToRate(parent)); // not chosen

        await api.Send("api/featurefeedback", new { parent.Email });
        Assert.Contains(AppResources.FeatureRatingQuestion, AskToRate(parent));
        Assert.Contains("== FeatureFeedback", Phone.Do("answer Sim"));
        Assert.Contains(AppResources.FillData, Phone.Do("slide ratingFeedback 5", "tap btnFeedback"));
        var thanked = Phone.Do("answer OK", "type EntryFeedback Muito útil", "tap btnFeedback");
        Assert.Contains("[toast] " + AppResources.ThanksRating, thanked);
        Assert.Contains("== NewHome", thanked);

        var saved = await FeatureFeedbackBusiness.IsEligible(parent.Email);
        Assert.Equal((5, "Muito útil", "AppLock"), (saved.Rating, saved.Feedback, saved.Function));
        Assert.DoesNotContain("ALERT", AskToRate(parent)); // rated already
    }

    [Fact]
    public async Task TheFirebaseTokenReachesTheApiOnSignUpAndAtTheNextStart()
    {
        var email = $"n{Guid.NewGuid():N}@example.com";
        Phone.Start();
        Assert.Contains("== NewHome", Phone.Do("tap btnLoginAcess", "tap btnCadastro", "type nomeUsuario Rita Alves", $"type emailUsuario {email}",
            $"type emailConfirmUsuario {email}", "type senhaUsuario segredo1", "pick generoUsuario 0", "pick birthDay 9", "pick birthMonth 4",
            "pick birthYear 30", "type txtTelephoneFull 11987654321", "tap ckb_Terms", "tap btnCadastro"));
        var token = SessionManager.Get<string>(SessionKey.FirebaseDeviceId);
        Assert.False(string.IsNullOrEmpty(token));
        Assert.Equal(token, (string)(await api.Send("api/parent/email/" + email))["NotificationToken"]);

        // a parent logged in before Firebase gave this phone its token: the next start sends it
        var (parent, _) = await Family();
        Phone.Start(loggedIn: parent);
        token = SessionManager.Get<string>(SessionKey.FirebaseDeviceId);
        Phone.Restart();
        Assert.Equal(token, (string)(await api.Send("api/parent/email/" + parent.Email))["NotificationToken"]);
    }
}
