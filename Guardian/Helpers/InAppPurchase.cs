/*
 * Wraps the cross-platform in-app billing plugin for subscriptions: it lists store prices, checks
 * an existing subscription and buys a new one. Each public method first checks platform support,
 * then connects for subscriptions, makes its store call and disconnects in a finally block, so
 * every return after the connect attempt releases the billing connection. A successful purchase or
 * check is turned into a ParentPlanModel using the private table in GetProduct. That model is
 * saved through ParentBusiness.UpdatePlan and then written back to the session. Errors are logged
 * through SessionManager.CheckNetThenLog and reported as null, false or "Cancelled".
 */
using Guardian.PCL.Business;
using Guardian.PCL.Enums;
using Guardian.PCL.Models;
using Guardian.Shared;
using Plugin.InAppBilling;
using Plugin.InAppBilling.Abstractions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Guardian.Helpers
{
    public class InAppPurchase
    {
        /// <summary>
        /// Returns null when billing is unsupported, the connection fails or a billing purchase
        /// exception occurs; otherwise it returns one InAppProducts per product the store returns.
        /// Other exception types reach the caller after the disconnect runs.
        /// </summary>
        public static async Task<List<InAppProducts>> GetProductsInfo()
        {
            if (!CrossInAppBilling.IsSupported)
                return null;

            var products = new List<InAppProducts>();
            // Three plans, each with a monthly id and an annual id ending in "anual". These must
            // match the cases in GetProduct and the EndsWith("anual") interval checks.
            var productsIds = new string[] { "alvaro.prd.premiumunlimited.browser", "alvaro.prd.premiumunlimited.browser.anual", "alvaro.prd.premiumunlimited","alvaro.prd.premiumunlimited.anual", "alvaro.prd.premium2devices","alvaro.prd.premium2devices.anual" };

            var billing = CrossInAppBilling.Current;
            try
            {
                var connected = await billing.ConnectAsync(ItemType.Subscription);
                if (!connected)
                    return null;

                var prods = await billing.GetProductInfoAsync(ItemType.Subscription, productsIds);
                products.AddRange(prods.Select(item => new InAppProducts { ProductID = item.ProductId, Name = item.Name, Description = item.Description, LocalizedPrice = item.LocalizedPrice }).ToList());
            }
            catch (InAppBillingPurchaseException purchaseEx)
            {
                SessionManager.CheckNetThenLog(purchaseEx, $"InAppPurchase.GetProductsInfo");
                // Discards any partly filled list so callers get the same null as in the
                // unsupported and not-connected cases.
                products = null;
            }
            finally
            {
                // Also runs after the early return on a failed connect, because finally covers
                // returns inside the try.
                await billing.DisconnectAsync();
            }

            return products;
        }

        /// <summary>
        /// Returns true only when the newest purchase of productId is Purchased or FreeTrial. A
        /// Canceled purchase also rewrites the stored plan, and every exception maps to false.
        /// </summary>
        public static async Task<bool> CheckPurchase(string productId)
        {
            if (!CrossInAppBilling.IsSupported)
                return false;

            var billing = CrossInAppBilling.Current;
            try
            {
                var connected = await billing.ConnectAsync(ItemType.Subscription);
                if (!connected)
                    return false;

                var purchases = await billing.GetPurchasesAsync(ItemType.Subscription);

                // When a product has several transactions, the most recent TransactionDateUtc
                // wins. A null purchases list gives a null existing, so the method returns false.
                var existing = purchases?.Where(x => x.ProductId == productId).OrderByDescending(x => x.TransactionDateUtc).FirstOrDefault();
                if (existing == null)
                    return false;

                ParentModel savedParent = SessionManager.GetParentFromSession();
                switch (existing.State)
                {
                    case PurchaseState.Purchased:
                    case PurchaseState.FreeTrial:
                        // An already-premium session parent returns early, so no plan is rebuilt
                        // or saved.
                        if (savedParent.IsPremium)
                            return true;

                        var product = GetProduct(existing.ProductId);

                        // For example, an id ending in ".anual" gives PaymentInterval.Annual and
                        // an expiration one year from now from GetProduct, while a monthly id
                        // gives a null expiration. Both dates come from the store's UTC
                        // transaction time.
                        savedParent.Plan = new ParentPlanModel
                        {
                            Type = product.PlanType,
                            Name = product.PlanName,
                            ProductId = existing.ProductId,
                            PurchaseToken = existing.PurchaseToken,
                            Status = PlanStatus.Active,
                            PaymentType = (Device.RuntimePlatform == "iOS") ? PaymentType.Apple : PaymentType.Google,
                            PaymentInterval = (existing.ProductId.EndsWith("anual")) ? PaymentInterval.Annual : PaymentInterval.Monthly,
                            DeviceLimit = product.Devicelimit,
                            InsertDate = existing.TransactionDateUtc,
                            PurchaseDate = existing.TransactionDateUtc,
                            ExpirationDate = product.ExpirationDate
                        };
                        // The server is updated before the session so that the session reflects
                        // the saved plan.
                        await ParentBusiness.UpdatePlan(savedParent);

                        SessionManager.UpdateParentInSession(savedParent, true);
                        return true;
                    // Replaces the whole plan with only a status and the current time, which drops
                    // type, product id and token, then reports not purchased.
                    case PurchaseState.Canceled:
                        savedParent.Plan = new ParentPlanModel
                        {
                            Status = PlanStatus.Canceled,
                            ExpirationDate = DateTime.Now
                        };
                        await ParentBusiness.UpdatePlan(savedParent);

                        SessionManager.UpdateParentInSession(savedParent, true);
                        return false;
                    // Any other purchase state leaves the session and server untouched.
                    default:
                        return false;
                }
            }
            catch (Exception ex)
            {
                // This also catches failures from UpdatePlan, so a store success followed by a
                // failed save still returns false.
                SessionManager.CheckNetThenLog(ex, "InAppPurchase.CheckPurchase");
                return false;
            }
            finally
            {
                await billing.DisconnectAsync();
            }
        }

        /// <summary>
        /// Returns one of the literals "NotSupported", "NotConnected", "Null", "Cancelled" or
        /// "Bought", which callers must compare exactly.
        /// </summary>
        public static async Task<string> MakePurchase(string product)
        {
            if (!CrossInAppBilling.IsSupported)
                return "NotSupported";

            var billing = CrossInAppBilling.Current;
            try
            {
                var connected = await billing.ConnectAsync(ItemType.Subscription);
                if (!connected)
                    return "NotConnected";

                //try to purchase item
                var purchase = await billing.PurchaseAsync(product, ItemType.Subscription, new Guid().ToString());
                //possibility that a null came through.
                if (purchase == null)
                    return "Null";
                else if (purchase.State == PurchaseState.Canceled || purchase.State == PurchaseState.Failed)
                    return "Cancelled";

                ParentModel savedParent = SessionManager.GetParentFromSession();

                var productDefinition = GetProduct(purchase.ProductId);
                // Payment type comes from the session here rather than from the runtime-platform
                // test used in CheckPurchase, and it fills both PaymentType and PaymentOrigin.
                var paymenttype = SessionManager.GetPlatformPaymentType();
                // A single local timestamp keeps InsertDate and PurchaseDate equal.
                var nowDate = DateTime.Now;
                savedParent.Plan = new ParentPlanModel
                {
                    Type = productDefinition.PlanType,
                    Name = productDefinition.PlanName,
                    ProductId = purchase.ProductId,
                    PurchaseToken = purchase.PurchaseToken,
                    Status = PlanStatus.Active,
                    PaymentType = paymenttype,
                    PaymentOrigin = paymenttype,
                    PaymentInterval = (purchase.ProductId.EndsWith("anual")) ? PaymentInterval.Annual : PaymentInterval.Monthly,
                    DeviceLimit = productDefinition.Devicelimit,
                    CanCancel = false,
                    InsertDate = nowDate,
                    PurchaseDate = nowDate,
                    ExpirationDate = productDefinition.ExpirationDate
                };
                // The plan is saved to the server before the session, as in CheckPurchase.
                await ParentBusiness.UpdatePlan(savedParent);

                SessionManager.UpdateParentInSession(savedParent, true);

                return "Bought";
            }
            catch (InAppBillingPurchaseException purchaseEx)
            {
                // The plugin's error code and message go into the log text. Both catch blocks
                // return the same value as a user cancellation.
                SessionManager.CheckNetThenLog(purchaseEx, $"InAppPurchase.MakePurchase; PurchaseError: {purchaseEx.PurchaseError}; Message: {purchaseEx.Message}");
                return "Cancelled";
            }
            catch (Exception ex)
            {
                SessionManager.CheckNetThenLog(ex, $"InAppPurchase.MakePurchase");
                return "Cancelled";
            }
            finally
            {
                //disconnect from billing service
                await billing.DisconnectAsync();
            }
        }

        /// <summary>
        /// Maps a product id to plan type, display name, device limit and expiration. Monthly ids
        /// get a null expiration, annual ids get now plus one year, and unknown ids get null.
        /// </summary>
        private static Products GetProduct(string productId)
        {
            // All three objects are built fresh on every call, so setting ExpirationDate on the
            // one returned cannot affect a later call. Every plan uses a device limit of 999.
            var fullskill = new Products { PlanType = PlanType.PremiumUnlimitedBrowser, PlanName = "Premium Completo", Devicelimit = 999 };
            var premiumunlimited = new Products { PlanType = PlanType.PremiumUnlimited, PlanName = "Premium Intermediário", Devicelimit = 999 };
            var premium = new Products { PlanType = PlanType.Premium, PlanName = "Premium Básico", Devicelimit = 999 };

            switch (productId)
            {
                case "alvaro.prd.premiumunlimited.browser":
                    fullskill.ExpirationDate = null;
                    return fullskill;
                case "alvaro.prd.premiumunlimited":
                    premiumunlimited.ExpirationDate = null;
                    return premiumunlimited;
                case "alvaro.prd.premium2devices":
                    premium.ExpirationDate = null;
                    return premium;
                case "alvaro.prd.premiumunlimited.browser.anual":
                    fullskill.ExpirationDate = DateTime.Now.AddYears(1);
                    return fullskill;
                case "alvaro.prd.premiumunlimited.anual":
                    premiumunlimited.ExpirationDate = DateTime.Now.AddYears(1);
                    return premiumunlimited;
                case "alvaro.prd.premium2devices.anual":
                    premium.ExpirationDate = DateTime.Now.AddYears(1);
                    return premium;
                default:
                    return null;
            }
        }

        /// <summary>
        /// A private holder for one plan definition, used only by GetProduct and its callers.
        /// </summary>
        private class Products
        {
            public string PlanType { get; set; }
            public string PlanName { get; set; }
            public int Devicelimit { get; set; }
            public DateTime? ExpirationDate { get; set; }
        }
    }
}
