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

// The account pages: sign-up (NovaConta), forgot and change password, My account with its plan and the plan's cancellation
[Collection("api")]
public class AccountPagesTests(ApiFixture api)
{
    static async Task<ParentModel> Parent(ParentPlanModel plan = null)
    {
        var parent = new ParentModel { Name = "Rita Dias".EncryptString(), Email = $"p{Guid.NewGuid():N}@example.com", Password = CryptData.Crypt("segredo1"),
            Platform = "Android", Gender = "Feminino".EncryptString(), PhoneNumber = "5511987654321".EncryptString(), BirthDay = new DateTime(1980, 5, 21) };
        parent._id = await ParentBusiness.Save(parent);
        parent.Plan = plan;
        if (plan != null)
            await ParentBusiness.UpdatePlan(parent);
        return await ParentBusiness.GetByIdNoCache(parent._id);
    }

    static ParentPlanModel Plan(string paymentType, bool canCancel = false) => new() { Type = PlanType.Premium, Name = "Premium", Status = PlanStatus.Active,
        PaymentType = paymentType, CanCancel = canCancel, PaymentInterval = PaymentInterval.Monthly, PurchaseDate = DateTime.Today.AddDays(-3) };

    static string MyAccount(ParentModel parent)
    {
        Phone.Start(loggedIn: parent);
        return Phone.Do("tap btnMinhaConta");
    }

    [Fact]
    public async Task SignUpRefusesMistakesThenLandsInTheApp()
    {
        var taken = await Parent();
        var email = $"n{Guid.NewGuid():N}@example.com";
        Phone.Start();
        var empty = Phone.Do("tap btnLoginAcess", "tap btnCadastro", "tap btnCadastro");
        Assert.Contains(AppResources.NewAccountValidateFormName, empty);
        Assert.Contains(AppResources.NewAccounTerms, empty);
        Assert.DoesNotContain("| 30 31}", Phone.Do("answer OK", "pick birthMonth 8")); // September has 30 days
        Assert.Contains("| 30 31}", Phone.Do("pick birthMonth 9")); // October 31

        var form = Phone.Do("type nomeUsuario ana paula souza", $"type emailUsuario {taken.Email}", "type emailConfirmUsuario outro@example.com",
            "type senhaUsuario abcdef", "pick generoUsuario 0", "pick birthDay 14", "pick birthMonth 2", "pick birthYear \"1986\"", "type txtTelephoneFull 11912345678",
            "tap ckb_Terms", "tap btnCadastro");
        Assert.Contains(AppResources.NewAccountValidateFormUserConfirm, form);
        Assert.Contains(AppResources.NewAccountValidateFormPasswordConfirm, form);
        Assert.Contains(AppResources.NewAccountEmailRegister, Phone.Do("answer OK", $"type emailConfirmUsuario {taken.Email}", "type senhaUsuario abc123", "tap btnCadastro"));

        var home = Phone.Do("answer OK", $"type emailUsuario {email}", $"type emailConfirmUsuario {email}", "tap btnCadastro");
        Assert.Contains("[lblParent] Label: Ana Paula Souza", home);
        var saved = await ParentBusiness.GetByIdNoCache(SessionManager.GetParentFromSession()._id);
        Assert.Equal((email, "5511912345678", "Feminino", new DateTime(1986, 3, 16)), (saved.Email, saved.PhoneNumber.DecryptString(), saved.Gender.DecryptString(), saved.BirthDay));
        Assert.Equal(saved._id, (await LoginBusiness.ValidateAndLogAccess(new ParentModel { Email = email, Password = "abc123", Platform = "Android" }))?._id);
    }

    [Fact]
    public async Task ForgotPasswordChecksTheEmailThenMailsANewOne()
    {
        var parent = await Parent();
        Phone.Start();
        Assert.Contains(AppResources.ForgotPwdAlertUseValidEmail, Phone.Do("tap btnLoginAcess", "tap btnForgotPwd", "type emailUsuario rita@", "tap btnSendPassword"));
        Assert.Contains(AppResources.ForgotPwdAlertEmailNotFound, Phone.Do("answer OK", "type emailUsuario ninguem@example.com", "tap btnSendPassword"));
        Assert.Contains(AppResources.ForgotPwdAlertNewPwdSended, Phone.Do("answer OK", $"type emailUsuario {parent.Email}", "tap btnSendPassword"));
        Assert.Contains("== Login", Phone.Do("answer OK"));

        var mail = (await api.Send("api/test/mail")).Last(m => (string)m["To"] == parent.Email);
        Phone.Start();
        var change = Phone.Do("tap btnLoginAcess", $"type emailUsuario {parent.Email}", $"type senhaUsuario {mail["Code"]}", "tap btnLogin");
        Assert.Contains("== NovaSenha", change);
        Assert.DoesNotContain("[senhaAtual]", change);
    }

    [Fact]
    public async Task ChangePasswordKeepsTheRulesThenLogsInWithTheNewOne()
    {
        var parent = await Parent();
        MyAccount(parent);
        Phone.Do("tap \"Alterar senha\"");
        Assert.Contains(AppResources.NewPwdActualPwdWrong, Phone.Do("type senhaAtual errada1", "type novaSenha nova123", "type confirmarSenha nova123", "tap btnConfirmar"));
        var rules = Phone.Do("answer OK", "type senhaAtual segredo1", "type novaSenha abc", "type confirmarSenha abd", "tap btnConfirmar");
        Assert.Contains(AppResources.NewPwdMustHave6chars, rules);
        Assert.Contains(AppResources.NewPwdMustHaveLettersAndNumbers, rules);
        Assert.Contains(AppResources.NewPwdNewPwdMustEquals, rules);
        Assert.Contains(AppResources.NewPwdNewPwdMustBeDifferent, Phone.Do("answer OK", "type novaSenha segredo1", "type confirmarSenha segredo1", "tap btnConfirmar"));
        Assert.Contains(AppResources.NewPwdAltered, Phone.Do("answer OK", "type novaSenha nova123", "type confirmarSenha nova123", "tap btnConfirmar"));
        Assert.Contains("== NewHome", Phone.Do("answer OK"));

        Phone.Start();
        Assert.Contains(AppResources.LoginPasswordInvalid, Phone.Do("tap btnLoginAcess", $"type emailUsuario {parent.Email}", "type senhaUsuario segredo1", "tap btnLogin"));
        Assert.Contains("[lblParent] Label: Rita Dias", Phone.Do("answer OK", "type senhaUsuario nova123", "tap btnLogin"));
    }

    [Fact]
    public async Task MyAccountShowsTheParentAndSavesAnEditedField()
    {
        var parent = await Parent();
        var shown = MyAccount(parent);
        Assert.Contains("[lblBirthDate] Label: 20/05/1980", shown);
        Assert.Contains("[lblPlanName] Label: Freemium", shown);
        Assert.Contains("[btnBePremium] Button: Quero ser Premium!", shown);
        Assert.DoesNotContain("btnCancelarPlano", shown);

        Assert.Contains(AppResources.NewAccountValidateTelephoneFullNumber, Phone.Do("tap btnEdit", "type txtTelephoneFulledit 12", "tap btnEditGravar"));
        Assert.Contains(AppResources.AlertTextDataAltered, Phone.Do("answer OK", "type txtTelephoneFulledit 21999990000", "type editName Rita Dias Lima", "tap btnEditGravar"));
        Assert.Contains("[lblNome] Label: Rita Dias Lima", Phone.Do("answer OK"));
        var saved = await ParentBusiness.GetByIdNoCache(parent._id);
        Assert.Equal(("Rita Dias Lima", "21999990000", new DateTime(1980, 5, 21)), (saved.Name.DecryptString(), saved.PhoneNumber.DecryptString(), saved.BirthDay));
    }

    [Fact]
    public async Task MyAccountAsksForTheBirthDateThatIsMissing()
    {
        var parent = await Phone.SignUp("Lia Souza"); // no birth date, no gender
        MyAccount(parent);
        var refused = Phone.Do("tap btnEdit", "type txtTelephoneFulledit 21999990000", "tap btnEditGravar");
        Assert.Contains(AppResources.NewAccountDateBirth, refused);
        Assert.DoesNotContain("[Loading]", Phone.Do("answer OK"));
        Assert.Contains(AppResources.AlertTextDataAltered, Phone.Do("pick birthDay 14", "pick birthMonth 5", "pick birthYear \"1984\"", "tap btnEditGravar"));
        Assert.Contains("[lblBirthDate] Label: 15/06/1984", Phone.Do("answer OK"));
        var saved = await ParentBusiness.GetByIdNoCache(parent._id);
        Assert.Equal(("21999990000", new DateTime(1984, 6, 16)), (saved.PhoneNumber.DecryptString(), saved.BirthDay));
    }

    [Fact]
    public async Task StorePlanIsCanceledInTheStore()
    {
        MyAccount(await Parent(Plan(PaymentType.Google)));
        Assert.Contains("[browser] https://support.google.com/googleplay/", Phone.Do("tap btnCancelarPlano", "answer Sim"));
    }

    [Fact]
    public async Task CarnetPlanShowsItsBoletosAndIsCanceledInTheApp()
    {
        var carnetId = (string)await api.Send("api/test/carnet", new { Status = "active", Pdf = "https://boletos.example/c1.pdf", Charges = new[] {
            new { Parcel = "1", ExpireAt = "2025-01-10", Value = 1990, BarCode = "23790.11", Status = "paid" },
            new { Parcel = "2", ExpireAt = "2025-02-10", Value = 1990, BarCode = "23790.22", Status = "waiting" } } });
        var plan = Plan(PaymentType.Carnet, canCancel: true);
        plan.CarnetId = carnetId;
        var parent = await Parent(plan);
        var shown = MyAccount(parent);
        Assert.Contains("Label: AGUARDANDO", shown);
        Assert.Contains("Label: R$19.90", shown);
        Assert.Contains("[clipboard] 23790.22", Phone.Do("tap \"23790.22\""));

        Assert.Contains(AppResources.CancelAlertChooseReason, Phone.Do("tap btnCancelarPlano", "answer Sim", "tap btnConfirm"));
        Assert.Contains(AppResources.MyCancelSolnoto, Phone.Do("answer OK", "pick pickReason 0", "tap btnConfirm"));
        var after = Phone.Do("answer OK");
        Assert.Contains("[lblStatusText] Label: Canceled", after);
        Assert.Contains("Label: CANCELADO", after);
        Assert.DoesNotContain("btnCancelarPlano", after);
        Assert.Equal(PlanStatus.Canceled, (await ParentBusiness.GetByIdNoCache(parent._id)).Plan.Status);
    }

    [Fact]
    public async Task CardPlanTheAppCantCancelSendsARequest()
    {
        var parent = await Parent(Plan(PaymentType.CieloAutoRecurrent));
        MyAccount(parent);
        Assert.Contains("== CancelPlan", Phone.Do("tap btnCancelarPlano", "answer Sim"));
        Assert.Contains(AppResources.CancelPlanAlertRequestSent, Phone.Do("pick pickReason 1", "type txtOther caro demais", "tap btnConfirm"));
        Assert.Contains("== MinhaConta", Phone.Do("answer OK"));

        var log = (await api.Send("api/test/cancellog")).Single(l => (string)l["ParentId"] == parent._id);
        Assert.Equal(("Não uso mais", "caro demais"), ((string)log["Reason"], (string)log["OtherText"]));
        Assert.Equal(PlanStatus.Active, (await ParentBusiness.GetByIdNoCache(parent._id)).Plan.Status);
    }
}
