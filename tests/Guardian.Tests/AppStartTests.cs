using System;
using System.Threading.Tasks;
using Guardian.PCL.Business;
using Guardian.PCL.Helpers;
using Guardian.PCL.Models;
using Guardian.Resources;
using Guardian.Shared;
using Xunit;

namespace Guardian.Tests;

// The app started as Android starts it: first run, login, the social logins, permissions, no connection, home
[Collection("api")]
public class AppStartTests(ApiFixture api)
{
    [Fact]
    public void FirstRunShowsScreenParentWithTheChildAppLink()
    {
        Assert.Contains("== ScreenParent", Phone.Start());
        Assert.Contains("[browser] https://play.google.com/store/apps/details", Phone.Do("tap btnChildStore", "tap btnDownloadChild"));
        Assert.Contains("== Login", Phone.Do("back", "tap btnLoginAcess"));
    }

    [Fact]
    public async Task LoginRefusesBadInputThenLandsOnFirstInstall()
    {
        var parent = await Phone.SignUp("Lia Souza");
        Phone.Start(permissions: "", loggedIn: null);
        Phone.Do("tap btnLoginAcess");

        Assert.Contains(AppResources.EmailisValid, Phone.Do("type emailUsuario lia@", "tap btnLogin"));
        Assert.Contains(AppResources.PasswordisValid, Phone.Do("answer OK", $"type emailUsuario {parent.Email}", "type senhaUsuario abc", "tap btnLogin"));
        Assert.Contains(AppResources.LoginPasswordInvalid, Phone.Do("answer OK", "type senhaUsuario errada1", "tap btnLogin"));
        Assert.Contains("== FirstInstall", Phone.Do("answer OK", "type senhaUsuario segredo1", "tap btnLogin"));
        Assert.Equal(parent._id, SessionManager.GetParentFromSession()._id);
    }

    [Fact]
    public async Task FirstInstallAsksThePermissionsUntilGivenThenGoesHome()
    {
        Phone.Start(permissions: "", loggedIn: await Phone.SignUp("Rui Lima"));

        Phone.Do("tap btnShowPermissions", "answer Permitir", "answer Negar");
        Assert.Contains("Câmera", Phone.Do("answer Permitir"));
        Assert.Contains("== FirstInstall", Phone.Do("answer OK"));
        Assert.Contains("[lblParent] Label: Rui Lima", Phone.Do("tap btnShowPermissions", "answer Permitir"));
        Assert.Contains("[lblParent] Label: Rui Lima", Phone.Restart()); // Android keeps the grants
    }

    [Fact]
    public async Task FacebookLoginSignsTheAccountUpOrIsRefused()
    {
        var email = $"f{Guid.NewGuid():N}@example.com";
        Environment.SetEnvironmentVariable("GUARDIAN_FACEBOOK_ACCOUNT", null);
        Phone.Start();
        Assert.Contains(AppResources.AcessNegationFace, Phone.Do("tap btnLoginAcess", "tap btnFacebook"));

        Environment.SetEnvironmentVariable("GUARDIAN_FACEBOOK_ACCOUNT", $"Bia Reis <{email}>");
        Assert.Contains("[lblParent] Label: Bia Reis", Phone.Do("answer OK", "tap btnFacebook"));
        Assert.False(string.IsNullOrEmpty((await ParentBusiness.GetByEmail(email))?.FacebookId));
    }

    [Fact]
    public async Task GoogleLoginFindsTheParentOrIsRefused()
    {
        var parent = await Phone.SignUp("Caio Prado");
        Environment.SetEnvironmentVariable("GUARDIAN_GOOGLE_ACCOUNT", null);
        Phone.Start();
        Assert.Contains("[toast] Houve um problema na autenticação.", Phone.Do("tap btnLoginAcess", "tap btnGoogle"));

        Environment.SetEnvironmentVariable("GUARDIAN_GOOGLE_ACCOUNT", $"Caio <{parent.Email}>");
        Assert.Contains("[lblParent] Label: Caio Prado", Phone.Do("tap btnGoogle"));
        Assert.Equal(parent._id, SessionManager.GetParentFromSession()._id);
    }

    [Fact]
    public void NoNetConnectionRetriesIntoTheAppWhenTheApiIsBack()
    {
        var (started, retried) = api.Offline(() => (Phone.Start(), Phone.Do("tap btn_Retry_Connection")));
        Assert.Contains("== NoNetConnection", started);
        Assert.Contains("== NoNetConnection", retried);
        Assert.Contains("== ScreenParent", Phone.Do("tap btn_Retry_Connection"));
    }

    [Fact]
    public async Task NewHomeListsTheChildrenAndChoosesOne()
    {
        var parent = await Phone.SignUp("Ana Souza");
        foreach (var device in new[] { "Celular da Duda", "Tablet da Duda" })
            await ChildBusiness.Save(new ChildModel { ParentId = parent._id, Name = "Duda".EncryptString(), Devices = { new DeviceModel { Model = device } } });

        Assert.Contains("1: Duda", Phone.Start(loggedIn: parent));
        Assert.Contains("[lblChild] Label: Duda", Phone.Do("item lstChildren 1"));
        Assert.Contains("Tablet da Duda", Phone.Do("tap \"Perfil e dispositivos\""));
    }
}
