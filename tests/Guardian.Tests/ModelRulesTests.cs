using System;
using System.Collections.Generic;
using Guardian.PCL.Enums;
using Guardian.PCL.Helpers;
using Guardian.PCL.Models;
using Xunit;

namespace Guardian.Tests
{
    // The local rules that the plan, payment, report and history pages rest on
    public class ModelRulesTests
    {
        static ParentModel Parent(ParentPlanModel plan, params int[] devicesPerChild)
        {
            var parent = new ParentModel { Plan = plan };
            foreach (var count in devicesPerChild)
            {
                var child = new ChildModel();
                for (var i = 0; i < count; i++)
                    child.Devices.Add(new DeviceModel());
                parent.Childs.Add(child);
            }
            return parent;
        }

        static string Money(string text) => text.Replace("\u00a0", "").Replace(" ", "");

        [Fact]
        public void ParentWithoutPlanIsFreemiumForAWeek()
        {
            var parent = Parent(null);
            Assert.True(parent.IsFreemium);
            Assert.False(parent.IsPremium);
            Assert.False(parent.DeviceCountRestriction);
            Assert.Equal(7, parent.DaysToExpire);
        }

        [Fact]
        public void RecurringCardPlanIsPremiumAndCanChange()
        {
            var parent = Parent(new ParentPlanModel { Status = PlanStatus.Active, Type = PlanType.PremiumUnlimitedBrowser, PaymentType = PaymentType.CieloAutoRecurrent, DeviceLimit = 999 }, 1);
            Assert.True(parent.IsPremium);
            Assert.True(parent.IsPremiumWithBrowser);
            Assert.False(parent.IsPremiumBasic);
            Assert.True(parent.CanChangePlan);
            Assert.True(parent.CanPreCancel);
            Assert.False(parent.ShowBePremium);
        }

        [Fact]
        public void ExpiredPlanIsFreeAndWasPremium()
        {
            var parent = Parent(new ParentPlanModel { Status = PlanStatus.Active, Name = "Premium Básico", ExpirationDate = DateTime.Today.AddDays(-1) });
            Assert.False(parent.IsPremium);
            Assert.True(parent.WasPremium);
            Assert.True(parent.IsFree);
            Assert.True(parent.ShowBePremium);
            Assert.Equal("Grátis", parent.PlanName);
        }

        [Fact]
        public void CanceledPlanStaysPremiumUntilItExpires()
        {
            var parent = Parent(new ParentPlanModel { Status = PlanStatus.Canceled, Name = "Premium Básico", ExpirationDate = DateTime.Today.AddDays(3) });
            Assert.True(parent.IsPremium);
            Assert.True(parent.WasPremium);
            Assert.Equal(3, parent.DaysToExpire);
            Assert.Equal("Premium Básico", parent.PlanName);
        }

        [Fact]
        public void StoreAndPartnerPlansCannotBeChangedHere()
        {
            var store = Parent(new ParentPlanModel { Status = PlanStatus.Active, ProductId = "alvaro.prd.premium2devices" });
            var partner = Parent(new ParentPlanModel { Status = PlanStatus.Active, PaymentType = PaymentType.Partner, PartnerName = "Fenneria" });
            Assert.True(store.IsInAppPurchase);
            Assert.False(store.CanChangePlan);
            Assert.True(partner.IsFenneriaPayment);
            Assert.False(partner.IsWilaenPayment);
            Assert.False(partner.CanChangePlan);
        }

        [Fact]
        public void DeviceLimitCountsTheParentsPhone()
        {
            var parent = Parent(new ParentPlanModel { Status = PlanStatus.Active, DeviceLimit = 3 }, 1, 1);
            Assert.Equal(3, parent.DeviceCount);
            Assert.True(parent.DeviceCountRestriction);
            parent.Plan.DeviceLimit = 4;
            Assert.False(parent.DeviceCountRestriction);
        }

        [Fact]
        public void AnnualPlanRecursOnItsNextAnniversary()
        {
            var purchase = DateTime.Today.AddDays(5).AddYears(-2);
            var parent = Parent(new ParentPlanModel { Status = PlanStatus.Active, PaymentInterval = PaymentInterval.Annual, PurchaseDate = purchase });
            Assert.Equal(purchase.AddYears(2).ToLongDateString(), parent.NextRecurrencyDate);
        }

        [Fact]
        public void PlanPricesAndDiscount()
        {
            var plan = new PlanModel { Price = 29.90, FromPrice = 19.90, Type = PlanType.PremiumUnlimitedBrowser };
            Assert.Equal(33, plan.DiscountPercent);
            Assert.True(plan.MostChoosed);
            Assert.Equal("R$29,90", Money(plan.MonthlyPriceInCurrency));
            Assert.Equal("R$238,80", Money(plan.TotalAnnualPriceInCurrency));
            Assert.Equal(2990, plan.MonthlyAmount);
            Assert.Equal(23880, plan.TotalAnnualAmount);
            Assert.Equal("12xR$19,90", Money(plan.GetAnnualFormattedPriceFromParcel(12)));
        }

        [Fact]
        public void AnnualCupomShowsItsMonthlyValue()
        {
            var cupom = new CupomModel { Value = 120, PlanInterval = PaymentInterval.Annual };
            Assert.Equal("R$10,00", Money(cupom.MonthlyValueInCurrency));
            Assert.Equal(12000, cupom.AmountValue);
            cupom.PlanInterval = PaymentInterval.Monthly;
            Assert.Equal("R$120,00", Money(cupom.MonthlyValueInCurrency));
        }

        [Fact]
        public void BrowserHistoryShowsTheUrlWithoutItsScheme()
        {
            Assert.Equal("site.com/a", new BrowserHistoryModel { Url = "https://site.com/a" }.FormattedUrl);
            Assert.Equal("site.com", new BrowserHistoryModel { Url = "http://site.com" }.FormattedUrl);
            Assert.Equal("site.com/?u=https://x.com", new BrowserHistoryModel { Url = "site.com/?u=https://x.com" }.FormattedUrl);
            Assert.Equal("ic_guardian_lock.png", new BrowserHistoryModel { IsLocked = BrowserBlock.ByBrowser }.ImageSource);
        }

        [Fact]
        public void DatesShowInBrasiliaTime()
        {
            var utcNoon = new DateTime(2024, 1, 1, 12, 0, 0, DateTimeKind.Utc);
            Assert.Equal("01/01/2024 09:00", new NotificationModel { InsertDate = utcNoon }.FormatedDate);
            Assert.Equal("09:00 01/01/2024", new ChatMessageModel { InsertDate = utcNoon }.FormatedDate);
        }

        [Fact]
        public void DailyUsageSumsOnlyTheDayInMinutes()
        {
            var app = new AppModel
            {
                Usage = new List<AppUsageModel>
                {
                    new AppUsageModel { Interval = AppUsageInterval.Daily, TimeUsed = 90000 },
                    new AppUsageModel { Interval = AppUsageInterval.Daily, TimeUsed = 60000 },
                    new AppUsageModel { Interval = AppUsageInterval.Weekly, TimeUsed = 600000 },
                }
            };
            Assert.Equal(2, app.DailyUsedInMinutes);
        }
    }
}
