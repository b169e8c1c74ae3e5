// Stand-in for the billing service Plugin.InAppBilling (not served here). It answers unpaid: a
// purchase never completes and there are no purchases, unless a test's own call sets them.
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Plugin.InAppBilling.Abstractions;

namespace Plugin.InAppBilling.Abstractions
{
    public enum ItemType
    {
        InAppPurchase,
        Subscription
    }

    public enum PurchaseState
    {
        Purchased,
        Canceled
    }

    public class InAppBillingProduct
    {
        public string Name { get; set; }
        public string Description { get; set; }
        public string ProductId { get; set; }
        public string LocalizedPrice { get; set; }
        public string CurrencyCode { get; set; }
    }

    public class InAppBillingPurchase
    {
        public string ProductId { get; set; }
        public PurchaseState State { get; set; }
    }
}

namespace Plugin.InAppBilling
{
    public static class CrossInAppBilling
    {
        public static InAppBillingImplementation Current { get; } = new InAppBillingImplementation();
    }

    public class InAppBillingImplementation
    {
        /// <summary>Whether a purchase completes; false unless a test sets it.</summary>
        public bool CompletesPurchases { get; set; }

        /// <summary>The store's purchases; empty unless a test adds to it.</summary>
        public List<string> PurchasedProductIds { get; } = new List<string>();

        public Task<bool> ConnectAsync() => Task.FromResult(true);

        public Task DisconnectAsync() => Task.CompletedTask;

        public Task<IEnumerable<InAppBillingProduct>> GetProductInfoAsync(ItemType itemType, params string[] productIds)
        {
            // Each requested id comes back as a product named and described by the id itself at a
            // fixed price, where the plugin asks the store.
            return Task.FromResult(productIds.Select(id => new InAppBillingProduct
            {
                ProductId = id,
                Name = id,
                Description = id,
                LocalizedPrice = "$0.99",
                CurrencyCode = "USD"
            }));
        }

        public Task<IEnumerable<InAppBillingPurchase>> GetPurchasesAsync(ItemType itemType)
        {
            return Task.FromResult(PurchasedProductIds.Select(id => new InAppBillingPurchase { ProductId = id, State = PurchaseState.Purchased }));
        }

        public Task<InAppBillingPurchase> PurchaseAsync(string productId, ItemType itemType, string payload)
        {
            // No store dialog opens: CompletesPurchases alone decides the outcome, where the
            // plugin runs the store's purchase flow.
            if (CompletesPurchases)
                PurchasedProductIds.Add(productId);
            return Task.FromResult(new InAppBillingPurchase
            {
                ProductId = productId,
                State = CompletesPurchases ? PurchaseState.Purchased : PurchaseState.Canceled
            });
        }
    }
}
