/*
 * Represents a parent account with its profile, children and current plan. Most computed members
 * compare Plan's ExpirationDate with DateTime.Today, Status and PaymentType, so the same object
 * can give different answers after midnight. The flags build on each other: IsPremium, WasPremium,
 * IsFreemium and IsFree feed PlanName, ShowBePremium and the expiry texts. JsonIgnore keeps most
 * computed members out of Newtonsoft JSON, but DeviceCount, CanChangePlan, CanPreCancel, PlanName
 * and ProfilePictureUrl have no such attribute and are written out as read-only values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Guardian.PCL.Enums;
using Newtonsoft.Json;

namespace Guardian.PCL.Models
{
    public class ParentModel
    {
        #region Construtores
        public ParentModel()
        {
            // Starts with an empty list; the setter can still replace it with null, which
            // DeviceCount checks for.
            this.Childs = new List<ChildModel>();
        }
        #endregion

        #region Propriedades obrigatórias
        public string _id { get; set; }
        public string FacebookId { get; set; }
        public string Name { get; set; }
        public string Email { get; set; }
        public string Password { get; set; }
        public bool MustChangePwd { get; set; }
        
        public string Gender { get; set; }
        public string ProfilePictureName { get; set; }
        public string PhoneNumber { get; set; }
        public string NotificationToken { get; set; }
        public string NotificationTokeniOS { get; set; }
        public string Platform { get; set; }
        public string Language { get; set; }
        public string Origin { get; set; }
        public string AppVersion { get; set; }
        public string DeviceDetail { get; set; }
        public string AppsFlyerUID { get; set; }
        public string RemoteIpAddress { get; set; }

        public DateTime? BirthDay { get; set; }
        public List<ChildModel> Childs { get; set; }

        public ParentPlanModel Plan { get; set; }

        public DateTime InsertDate { get; set; }
        #endregion

        #region Propriedades de controle
        // Total de aparelhos
        public int DeviceCount
        {
            get
            {
                // Each child's Devices is read without a null check; the total is all child
                // devices plus one, e.g. children with 2 and 1 devices give 4, and no children
                // give 1.
                if (this.Childs != null && this.Childs.Any())
                    return this.Childs.Sum(x => x.Devices.Count) + 1;
                return 1;
            }
        }

        // Total de aparelhos já excedeu o limite de acordo com o plano contratado
        [JsonIgnore]
        public bool DeviceCountRestriction
        {
            get
            {
                // Null when there is no Plan, and then the result is false; otherwise it is true
                // once DeviceCount reaches the limit, e.g. limit 3 and count 3 gives true.
                int? nullable = Plan?.DeviceLimit;
                if (!(DeviceCount >= nullable.GetValueOrDefault() & nullable.HasValue))
                    return false;
                return true;
            }
        }

        //Usuario é Premium ou Freemium
        [JsonIgnore]
        public bool IsPremiumOrFreemium
        {
            get
            {
                return IsPremium || IsFreemium;
            }
        }

        //Responsável do Aparelho para PLan Premium Basic
        [JsonIgnore]
        public bool IsPremiumBasic
        {
            get
            {
                // IsPremium is false whenever Plan is null, so Plan.Type is only read once Plan
                // exists; the two properties below use the same guard.
                if (IsPremium)
                    return Plan.Type == PlanType.Premium;

                return false;
            }
        }

        //Responsável do Aparelho para PLan Premium Medium
        [JsonIgnore]
        public bool IsPremiumMedium
        {
            get
            {
                if (IsPremium)
                    return Plan.Type == PlanType.PremiumUnlimited;

                return false;
            }
        }

        //Responsável do Aparelho para PLan Premium Medium Browser
        [JsonIgnore]
        public bool IsPremiumWithBrowser
        {
            get
            {
                if (IsPremium)
                    return Plan.Type == PlanType.PremiumUnlimitedBrowser;

                return false;
            }
        }

        // Mostra plano premium em compre já ou ser premium novamente
        [JsonIgnore]
        public bool ShowBePremium
        {
            get
            {
                // True for anyone not currently premium or already marked WasPremium; a current
                // premium user also gets true while ExpireText is non-empty, that is, from 7 days
                // down to the expiry day.
                if (IsPremium == false || WasPremium == true)
                    return true;

                if (string.IsNullOrWhiteSpace(ExpireText) == false)
                    return true;

                return false;
            }
        }

        //Mostra botao de Cancelar plano no app
        [JsonIgnore]
        public bool ShowAutoCancelPlan
        {
            get
            {
                // CanCancel is read only when a Plan exists; with no plan the button is hidden.
                return Plan != null && Plan.CanCancel;
            }
        }

        [JsonIgnore, Obsolete("Use TranslateModelsTexts.BePremiumText instead")]
        public string BePremiumText
        {
            get
            {
                if (IsPremium || WasPremium)
                    return "Seja Premium novamente!";
                return "Quero ser Premium!";
            }
        }

        [JsonIgnore, Obsolete("Use TranslateModelsTexts.PaymentIntervalText instead")]
        public string PaymentIntervalText
        {
            get
            {
                // Returns empty for non-premium users and for any interval other than Annual or
                // Monthly.
                if (!IsPremium)
                    return string.Empty;
                if (Plan.PaymentInterval == PaymentInterval.Annual)
                    return "Anual";
                if (Plan.PaymentInterval == PaymentInterval.Monthly)
                    return "Mensal";
                return string.Empty;
            }
        }

        [JsonIgnore]
        public bool IsPremiumWaitingPayment
        {
            get
            {
                return Plan != null && Plan.Status == PlanStatus.Waiting;
            }
        }

        [Obsolete("Use TranslateModelsTexts.PlanName instead")]
        public string PlanName
        {
            get
            {
                // With no plan this yields "Freemium", because IsFree is false; an expired plan
                // yields "Grátis"; premium or waiting plans return the plan's own Name.
                if (!IsPremium && !IsPremiumWaitingPayment)
                {
                    if (!IsFree)
                        return "Freemium";
                    return "Grátis";
                }
                return Plan?.Name;
            }
        }

        //Usuario é Premium
        [JsonIgnore]
        public bool IsPremium
        {
            get
            {
                // A plan without an expiration date counts as premium whatever its Status; with a
                // date it must be today or later and Active or Canceled, so a cancelled plan stays
                // premium until that date, inclusive.
                var isPremium = false;
                if (Plan != null)
                {
                    if (Plan.ExpirationDate.HasValue)
                        isPremium = Plan.ExpirationDate.Value >= DateTime.Today && (Plan.Status == PlanStatus.Active || Plan.Status == PlanStatus.Canceled);
                    else
                        isPremium = true;
                }
                return isPremium;
            }
        }

        [JsonIgnore]
        public bool WasPremium
        {
            get
            {
                // A Canceled plan is marked regardless of date, so before its expiry it is both
                // IsPremium and WasPremium; an Active plan counts only once its date is before
                // today.
                var wasPremium = false;
                if (Plan != null)
                {
                    //Ja foi Premium e ja foi Cancelado
                    if (Plan.Status == PlanStatus.Canceled)
                        wasPremium = true;

                    //Ja foi Premium mas expirou o plano
                    if (!wasPremium)
                    {
                        if (Plan.ExpirationDate.HasValue && Plan.ExpirationDate.Value < DateTime.Today && Plan?.Status == PlanStatus.Active)
                            wasPremium = true;
                    }
                }
                return wasPremium;
            }
        }

        [JsonIgnore]
        public bool IsPartnerPayment
        {
            get
            {
                return Plan != null && Plan.PaymentType == PaymentType.Partner;
            }
        }

        [JsonIgnore]
        public bool IsWilaenPayment
        {
            get
            {
                // The partner name comparison is exact and case-sensitive; the Fenneria check
                // below works the same way.
                return Plan != null && Plan.PaymentType == PaymentType.Partner && Plan.PartnerName == "Wilaen";
            }
        }

        [JsonIgnore]
        public bool IsFenneriaPayment
        {
            get
            {
                return Plan != null && Plan.PaymentType == PaymentType.Partner && Plan.PartnerName == "Fenneria";
            }
        }

        //Usuario é Freemium
        [JsonIgnore]
        public bool IsFreemium
        {
            get
            {
                // No plan at all counts as freemium; with a plan, it needs a date of today or
                // later and Freemium status, and a plan without a date returns false.
                if (Plan != null)
                {
                    if (Plan?.ExpirationDate != null && Plan.ExpirationDate.Value >= DateTime.Today)
                        return Plan?.Status == PlanStatus.Freemium;
                    return false;
                }
                return true;
            }
        }

        //Usuario é Free
        [JsonIgnore]
        public bool IsFree
        {
            get
            {
                // Only an expiration date before today makes this true; Status is ignored, and
                // having no plan returns false.
                if (Plan?.ExpirationDate != null && Plan.ExpirationDate.Value < DateTime.Today)
                    return true;
                return false;
            }
        }

        public bool CanChangePlan
        {
            get
            {
                var canChangePlan = false;
                // Change is allowed only for open-ended Active plans that are not bought in a
                // store, through a partner or by carnet.
                if (Plan != null && !Plan.ExpirationDate.HasValue && Plan?.Status == PlanStatus.Active && IsInAppPurchase == false && Plan?.PaymentType != PaymentType.Partner && Plan?.PaymentType != PaymentType.Carnet)
                    canChangePlan = true;
                return canChangePlan;
            }
        }

        public bool CanPreCancel
        {
            get
            {
                var canPreCancel = false;
                // Applies only to Active or Waiting plans paid by automatic card recurrence or
                // carnet.
                if (Plan != null && (Plan.Status == PlanStatus.Active || Plan.Status == PlanStatus.Waiting) && (Plan.PaymentType == PaymentType.CieloAutoRecurrent || Plan.PaymentType == PaymentType.Carnet))
                    canPreCancel = true;
                return canPreCancel;
            }
        }

        [JsonIgnore]
        public bool IsInAppPurchase
        {
            get
            {
                bool isInAppPurchase = false;
                // Any one of a purchase token, a product ID or a store payment type is enough;
                // with no plan every operand is null and the result is false.
                if (Plan?.PurchaseToken != null || Plan?.ProductId != null || (Plan?.PaymentType == PaymentType.Apple || Plan?.PaymentType == PaymentType.Google))
                    isInAppPurchase = true;
                return isInAppPurchase;
            }
        }

        //Handling Errors variables
        [JsonIgnore]
        public bool IsError { get; set; }

        /// <summary>
        /// Plain settable flags, separate from the plan; the three here are not serialized.
        /// </summary>
        [JsonIgnore]
        public bool RedirectToAccount { get; set; }

        [JsonIgnore]
        public bool RedirectToLogin { get; set; }
        #endregion

        #region Propriedades somente leitura
        public string ProfilePictureUrl
        {
            get
            {
                #region Verifica se tem foto de avatar
                // Only null falls back to the local avatar; an empty name still builds the remote
                // path with nothing appended.
                if (this.ProfilePictureName == null)
                    return @"ic_avatar.png";
                #endregion

                return @"https://storage.example/" +
                       @"images/" +
                       this.ProfilePictureName;
            }
        }

        [JsonIgnore]
        public int? DaysToExpire
        {
            get
            {
                // No plan returns 7, which makes ExpireText show the seven-day message; a plan
                // without a date returns null; otherwise it counts whole days from today to the
                // expiry date with its time dropped, negative once expired.
                if (Plan != null)
                {
                    if (Plan.ExpirationDate == null)
                        return null;

                    DateTime dateTime = Plan.ExpirationDate.GetValueOrDefault();
                    dateTime = dateTime.Date;
                    return new int?(dateTime.Subtract(DateTime.Today).Days);
                }
                return 7;
            }
        }

        [JsonIgnore]
        public string NextRecurrencyDate
        {
            get
            {
                try
                {
                    // Only open-ended plans get a date; with no plan the purchase date defaults to
                    // year 1 and the year check returns empty before Plan is dereferenced.
                    if (Plan?.ExpirationDate != null)
                        return "";

                    DateTime purDate = Plan?.PurchaseDate ?? new DateTime();
                    DateTime nowDate = DateTime.Now;
                    string result = "";
                    if (purDate.Year < 1901) return "";
                    // Annual: this year's anniversary, moved to next year if it has already
                    // passed, so a purchase in March seen in May gives next year's March date.
                    if (Plan.PaymentInterval == PaymentInterval.Annual)
                    {
                        if (nowDate > purDate)
                        {
                            var anniversary = purDate.AddYears(nowDate.Year - purDate.Year);
                            result = (anniversary.Date < nowDate.Date ? anniversary.AddYears(1) : anniversary).ToLongDateString();
                        }
                        else
                        {
                            // Purchase date later than now: the same month and day in the current
                            // year.
                            result = new DateTime(nowDate.Year, purDate.Month, purDate.Day).ToLongDateString();
                        }
                    }
                    else
                    {
                        // Monthly, with purchase day 10: on day 15 the result is day 10 of next
                        // month, and December rolls over to January of the following year; on day
                        // 5 or day 10 it is day 10 of the current month.
                        if (nowDate.Day > purDate.Day)
                        {
                            var nextMonth = nowDate.Month + 1;
                            result = new DateTime(nextMonth > 12 ? nowDate.Year + 1 : nowDate.Year, nextMonth > 12 ? 1 : nextMonth, purDate.Day).ToLongDateString();
                        }
                        else if (nowDate.Day < purDate.Day || (purDate.Day == nowDate.Day))
                        {
                            result = new DateTime(nowDate.Year, nowDate.Month, purDate.Day).ToLongDateString();
                        }
                    }

                    return result;
                }
                catch (Exception)
                {
                    // Catches the exception the DateTime constructor throws when the purchase day
                    // does not exist in the target month, such as day 31 in a 30-day month, and
                    // returns empty.
                    return "";
                }
            }
        }

        [JsonIgnore, Obsolete("Use TranslateModelsTexts.ExpireText instead")]
        public string ExpireText
        {
            get
            {
                // For a non-free user: a null day count gives empty, 1 to 7 days give the
                // countdown, 0 gives the expires-today text, and more than 7 gives empty. With no
                // plan this produces the Freemium trial message counting 7 days.
                if (IsFree == false)
                {
                    if (DaysToExpire == null)
                        return string.Empty;

                    if (DaysToExpire > 0 && DaysToExpire <= 7)
                        return string.Format("Olá! Você está usando o Plano {0} 😎. Seu {1} irá expirar em {2} dia(s).", PlanName, (IsFreemium ? "período de teste" : "plano"), DaysToExpire);

                    if (DaysToExpire == 0)
                        return "Olá! Você está usando o Plano " + PlanName + " 😎. Seu " + (IsFreemium ? "período de teste" : "plano") + " expira hoje.";

                    return "";
                }
                return "Você está usando a versão Grátis.";
            }
        }

        [JsonIgnore, Obsolete("Use TranslateModelsTexts.TranslateModelsTexts instead")]
        public string ExpireTextShort
        {
            get
            {
                // Uses the same day thresholds as ExpireText, but without the plan name.
                if (IsFree == false)
                {
                    if (DaysToExpire == null)
                        return string.Empty;

                    if (DaysToExpire > 0 && DaysToExpire <= 7)
                        return string.Format("Seu {0} irá expirar em {1} dia(s).", (IsFreemium ? "período de teste" : "plano"), DaysToExpire);

                    if (DaysToExpire == 0)
                        return "Seu " + (IsFreemium ? "período de teste" : "plano") + " expira hoje.";

                    return "";
                }
                return "Você está usando a versão Grátis.";
            }
        }
        #endregion
    }
}
