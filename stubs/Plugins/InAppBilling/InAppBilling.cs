// Stands in for Plugin.InAppBilling (the real library can't be had here): the phone's store (Google Play).
// The store lists its catalogue (the table below) and answers unpaid: the account owns no subscription and a
// purchase is declined. Only a test's own call changes that: TestSetPurchase (the account owns a subscription)
// or TestAllowPurchase (the store's payment for one product goes through); TestReset undoes both.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Plugin.InAppBilling.Abstractions;
using Xamarin.Forms;

namespace Plugin.InAppBilling.Abstractions
{
    public enum ItemType { Subscription }

    public enum PurchaseState { Purchased, Canceled, Failed, FreeTrial }

    public enum PurchaseError { ServiceUnavailable, ItemUnavailable, PaymentDeclined }

    public class InAppBillingProduct
    {
        public string ProductId { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string LocalizedPrice { get; set; }
    }

    public class InAppBillingPurchase
    {
        public string ProductId { get; set; }
        public DateTime TransactionDateUtc { get; set; }
        public PurchaseState State { get; set; }
        public string PurchaseToken { get; set; }
    }

    public class InAppBillingPurchaseException : Exception
    {
        public InAppBillingPurchaseException(PurchaseError error, string message) : base(message)
        {
            PurchaseError = error;
        }

        public PurchaseError PurchaseError { get; }
    }

    public interface IInAppBilling
    {
        Task<bool> ConnectAsync(ItemType itemType);
        Task<IEnumerable<InAppBillingProduct>> GetProductInfoAsync(ItemType itemType, params string[] productIds);
        Task<IEnumerable<InAppBillingPurchase>> GetPurchasesAsync(ItemType itemType);
        Task<InAppBillingPurchase> PurchaseAsync(string productId, ItemType itemType, string payload);
        Task DisconnectAsync();
    }
}

namespace Plugin.InAppBilling
{
    public static class CrossInAppBilling
    {
        static readonly Store store = new Store();

        public static bool IsSupported => true;

        public static IInAppBilling Current => store;

        // Test hooks only: nothing in the app, the start or a setting calls them
        public static void TestSetPurchase(string productId, PurchaseState state = PurchaseState.Purchased) => store.Own(productId, state);

        public static void TestAllowPurchase(string productId) => store.Allow(productId);

        public static void TestReset() => store.Reset();
    }

    class Store : IInAppBilling
    {
        // the store's catalogue: product id, name, description, price
        static readonly string[][] Catalogue =
        {
            new[] { "alvaro.prd.premium2devices", "Premium Básico", "Até 2 aparelhos, mensal", "R$ 19,90" },
            new[] { "alvaro.prd.premium2devices.anual", "Premium Básico Anual", "Até 2 aparelhos, anual", "R$ 199,90" },
            new[] { "alvaro.prd.premiumunlimited", "Premium Intermediário", "Aparelhos ilimitados, mensal", "R$ 29,90" },
            new[] { "alvaro.prd.premiumunlimited.anual", "Premium Intermediário Anual", "Aparelhos ilimitados, anual", "R$ 299,90" },
            new[] { "alvaro.prd.premiumunlimited.browser", "Premium Completo", "Aparelhos ilimitados e navegador seguro, mensal", "R$ 39,90" },
            new[] { "alvaro.prd.premiumunlimited.browser.anual", "Premium Completo Anual", "Aparelhos ilimitados e navegador seguro, anual", "R$ 399,90" },
        };

        readonly object gate = new object();
        readonly List<InAppBillingPurchase> owned = new List<InAppBillingPurchase>();
        readonly HashSet<string> allowed = new HashSet<string>();
        bool connected;

        internal void Own(string productId, PurchaseState state)
        {
            lock (gate)
                owned.Add(NewPurchase(productId, state));
        }

        internal void Allow(string productId)
        {
            lock (gate)
                allowed.Add(productId);
        }

        internal void Reset()
        {
            lock (gate)
            {
                owned.Clear();
                allowed.Clear();
            }
        }

        public Task<bool> ConnectAsync(ItemType itemType)
        {
            connected = true;
            return Task.FromResult(true);
        }

        public Task DisconnectAsync()
        {
            connected = false;
            return Task.CompletedTask;
        }

        public Task<IEnumerable<InAppBillingProduct>> GetProductInfoAsync(ItemType itemType, params string[] productIds)
        {
            CheckConnected();
            var products = Catalogue.Where(p => productIds.Contains(p[0]))
                .Select(p => new InAppBillingProduct { ProductId = p[0], Name = p[1], Description = p[2], LocalizedPrice = p[3] });
            return Task.FromResult<IEnumerable<InAppBillingProduct>>(products.ToList());
        }

        public Task<IEnumerable<InAppBillingPurchase>> GetPurchasesAsync(ItemType itemType)
        {
            CheckConnected();
            lock (gate)
                return Task.FromResult<IEnumerable<InAppBillingPurchase>>(owned.ToList());
        }

        public Task<InAppBillingPurchase> PurchaseAsync(string productId, ItemType itemType, string payload)
        {
            CheckConnected();
            if (!Catalogue.Any(p => p[0] == productId))
                throw new InAppBillingPurchaseException(PurchaseError.ItemUnavailable, $"Produto {productId} indisponível na loja.");
            lock (gate)
            {
                if (!allowed.Remove(productId))
                {
                    ConsoleScreen.Print($"[google play] compra de {productId} recusada");
                    throw new InAppBillingPurchaseException(PurchaseError.PaymentDeclined, "Pagamento recusado pela loja.");
                }
                var purchase = NewPurchase(productId, PurchaseState.Purchased);
                owned.Add(purchase);
                ConsoleScreen.Print($"[google play] compra de {productId} concluída");
                return Task.FromResult(purchase);
            }
        }

        void CheckConnected()
        {
            if (!connected)
                throw new InAppBillingPurchaseException(PurchaseError.ServiceUnavailable, "Loja não conectada.");
        }

        static InAppBillingPurchase NewPurchase(string productId, PurchaseState state) => new InAppBillingPurchase
        {
            ProductId = productId,
            State = state,
            TransactionDateUtc = DateTime.UtcNow,
            PurchaseToken = "GPA." + Guid.NewGuid().ToString("N")
        };
    }
}
