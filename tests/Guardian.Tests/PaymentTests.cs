using System;
using System.Threading.Tasks;
using Guardian.PCL.Business;
using Guardian.PCL.Helpers;
using Guardian.PCL.Models;
using Guardian.Resources;
using Guardian.Shared;
using Plugin.InAppBilling;
using Xunit;

namespace Guardian.Tests;

// Plans and payment: ChoosePayment from home, the subscriptions portal (Payment), the store (AppPayment, AppPayment2), partners
[Collection("api")]
public class PaymentTests(ApiFixture api)
{
    const string Open = "tap \"Seja Premium\"", Store = "tap \"Assinar pela loja de aplicativos\"";

    static async Task<ParentModel> LoggedIn(string name)
    {
        var parent = await Phone.SignUp(name);
        Phone.Start(loggedIn: parent);
        return parent;
    }

    static async Task<ParentPlanModel> StoredPlan(ParentModel parent) => (await ParentBusiness.GetByIdNoCache(parent._id)).Plan;

    static async Task<bool> StoredPremium(ParentModel parent) => (await ParentBusiness.GetByIdNoCache(parent._id)).IsPremium;

    [Fact]
    public async Task HomeOpensChoosePaymentWithThePlansAndItsPrices()
    {
        await LoggedIn("Ana Reis");
        var screen = Phone.Do(Open);
        Assert.Contains("== ChoosePayment", screen);
        Assert.Contains("0: Premium Básico | R$ 14,90", screen);
        Assert.Contains("2: Premium Completo | R$ 29,90", screen);
        Assert.Contains("[lblPlan] Label: Premium Intermediário", Phone.Do("item lstPlans 1"));
        Assert.Contains("== NewHome", Phone.Do("tap \"Fechar\""));
    }

    [Fact]
    public async Task CardOpensThePortalWithPlanIntervalAndCouponWhilePlanStaysFree()
    {
        var parent = await LoggedIn("Bia Lopes");
        var web = Phone.Do(Open, "item lstPlans 1", "pick pickInterval 1", "type txtCupom PROMO10", "tap \"Cartão de crédito ou boleto\"");
        Assert.Contains($"[browser] WebView: https://www.subscriptions-portal.example/Subscription/Payment?id={parent._id}&cupom=PROMO10&planid=", web);
        Assert.Contains("&showonlyone=true&interval=Annual&porigin=android", web);
        Assert.DoesNotContain("[Loading]", web);

        Assert.Contains("== NewHome", Phone.Do("tap \"Início\""));
        Assert.Contains($"[browser] WebView: https://www.subscriptions-portal.example/Subscription?id={parent._id}&planid=",
            Phone.Do(Open, "item lstPlans 0", "tap \"Cartão de crédito ou boleto\""));
        Assert.False(await StoredPremium(parent));
    }

    [Fact]
    public async Task StoreListsItsPricesAndDeclinesTheUnpaidPurchase()
    {
        var parent = await LoggedIn("Caio Dias");
        var screen = Phone.Do(Open, "item lstPlans 0", Store);
        Assert.Contains("== AppPayment \"Seja Premium\" (modal)", screen);
        Assert.Contains("[BtnAnnualPriceMedium] Button: R$ 299,90/ano", screen);

        screen = Phone.Do("tap BtnMonthlyPriceBasic");
        Assert.Contains($"ALERT: {AppResources.AlertTitleErrorOops} / {AppResources.AppPaymentOperationCanceled}", screen);
        Assert.Contains("[google play] compra de alvaro.prd.premium2devices recusada", screen);
        Assert.Null(await StoredPlan(parent));
        Assert.Contains("== NewHome", Phone.Do("answer OK", "tap BtnClose"));
    }

    [Fact]
    public async Task AStorePurchaseTheTestAllowsMakesTheParentPremium()
    {
        var parent = await LoggedIn("Davi Melo");
        CrossInAppBilling.TestAllowPurchase("alvaro.prd.premiumunlimited.anual");
        try
        {
            Assert.Contains(AppResources.AppPaymentUserBought, Phone.Do(Open, "item lstPlans 0", Store, "tap BtnAnnualPriceMedium"));
            Assert.Contains("== NewHome", Phone.Do("answer OK"));
        }
        finally
        {
            CrossInAppBilling.TestReset();
        }
        var plan = await StoredPlan(parent);
        Assert.Equal(("PremiumUnlimited", "Active", "Google", "Annual"), (plan.Type, plan.Status, plan.PaymentType, plan.PaymentInterval));
        Assert.True(await StoredPremium(parent));
        Assert.True(SessionManager.GetParentFromSession().IsPremium);
    }

    [Fact]
    public async Task ASubscriptionTheStoreAlreadyOwnsIsRestoredOntoThePlan()
    {
        var parent = await LoggedIn("Eva Nunes");
        CrossInAppBilling.TestSetPurchase("alvaro.prd.premiumunlimited.browser");
        try
        {
            var screen = Phone.Do(Open, "item lstPlans 0", "tap \"Cliente de operadora parceira\"", "tap btnBuyUnlimitedBrowserMonth");
            Assert.Contains(AppResources.AppPaymentUserAlreadyHavePlan, screen);
            Assert.DoesNotContain("[google play]", screen);
            Assert.Contains("== NewHome", Phone.Do("answer OK"));
        }
        finally
        {
            CrossInAppBilling.TestReset();
        }
        Assert.Equal("PremiumUnlimitedBrowser", (await StoredPlan(parent)).Type);
        Assert.True(await StoredPremium(parent));
    }

    [Fact]
    public async Task PartnerFormAsksForItsFieldsAndRefusesPhonesThePartnersDoNotKnow()
    {
        var parent = await LoggedIn("Rui Lima");
        var screen = Phone.Do(Open, "item lstPlans 0", "tap \"Cliente de operadora parceira\"");
        Assert.Contains("[btnBuy2DevicesYear] Button: R$ 199,90/ano", screen);
        Assert.Contains("== PartnerPayment", Phone.Do("tap \"Sou cliente de uma operadora parceira\""));

        screen = Phone.Do("tap btnValidate");
        Assert.Contains($"{AppResources.NewAccountValidateFormCPF} / {AppResources.NewAccountValidateFormPhone} / {AppResources.PartnerName}", screen);
        Assert.Contains("Mude aqui para CPF", Phone.Do("answer OK", "pick pickpartners 0", "toggle switcCnpj"));
        Assert.Contains(AppResources.NewAccountValidateFormCPFValid, Phone.Do("type txtCPF 1234", "type txtTelephone 11955554444", "tap btnValidate"));
        Assert.Contains(AppResources.PartnerRegister, Phone.Do("answer OK", "type txtCPF 12345678000199", "tap btnValidate"));

        screen = Phone.Do("answer OK", "pick pickpartners 1");
        Assert.DoesNotContain("[txtCPF]", screen);
        Assert.Contains(AppResources.PartnerRegister, Phone.Do("tap btnValidate"));
        Assert.Null(await StoredPlan(parent));
    }

    [Fact]
    public async Task APartnerCustomerTheTestStoresGetsThePartnersPremiumPlan()
    {
        await api.Send("api/test/partner", new { PartnerUserId = "5511988887777", Document = "12345678901", PartnerName = "Nextel", InternalUserId = "nx-42" });
        await api.Send("api/test/partner", new { PartnerName = "wilaen", Msisdn = "11977776666" });
        foreach (var (partner, fields, phone, type, id) in new[] { ("0", "type txtCPF 12345678901", "11988887777", "Premium", "nx-42"), ("1", "show", "11977776666", "PremiumUnlimited", "11977776666") })
        {
            var parent = await LoggedIn("Lia Souza");
            var screen = Phone.Do(Open, "item lstPlans 0", "tap \"Cliente de operadora parceira\"", "tap \"Sou cliente de uma operadora parceira\"",
                "pick pickpartners " + partner, fields, "type txtTelephone " + phone, "tap btnValidate");
            Assert.Contains($"ALERT: {AppResources.PartnerReady} / {AppResources.PartnerNow}", screen);
            Assert.Contains("== NewHome", Phone.Do("answer OK"));

            var plan = await StoredPlan(parent);
            Assert.Equal((type, "Active", "Partner", id), (plan.Type, plan.Status, plan.PaymentType, plan.PartnerInternalUserId));
            Assert.True(SessionManager.GetParentFromSession().IsPremium);
        }
    }
}
