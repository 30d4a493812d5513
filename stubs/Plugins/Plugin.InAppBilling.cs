// Stand-in of Plugin.InAppBilling (Plugin.InAppBilling, Plugin.InAppBilling.Abstractions), v1/v2 API: package not served here.
// The store answers UNPAID: this phone owns no purchase and no subscription, and PurchaseAsync completes no
// payment (InAppBillingPurchaseException with PurchaseError.PaymentNotAllowed). Only a test's own call to
// InAppBillingImplementation.GrantPurchaseForTest adds a purchase; it lives in memory for the current phone only.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Plugin.InAppBilling.Abstractions;
using Plugins;

namespace Plugin.InAppBilling.Abstractions
{
    public enum ItemType
    {
        InAppPurchase,
        Subscription,
    }

    public enum PurchaseState
    {
        Purchased,
        Restored,
    }

    public enum PurchaseError
    {
        AppStoreUnavailable,
        BillingUnavailable,
        PaymentInvalid,
        PaymentNotAllowed,
    }

    public class InAppBillingPurchase
    {
        public string Id { get; set; }
        public string ProductId { get; set; }
        public string PurchaseToken { get; set; }
        public DateTime TransactionDateUtc { get; set; }
        public PurchaseState State { get; set; }
    }

    public class InAppBillingPurchaseException : Exception
    {
        public InAppBillingPurchaseException(PurchaseError error, string message) : base(message) => PurchaseError = error;

        public PurchaseError PurchaseError { get; }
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
        readonly PerPhone<List<(ItemType Type, InAppBillingPurchase Purchase)>> _owned =
            new PerPhone<List<(ItemType, InAppBillingPurchase)>>(() => new List<(ItemType, InAppBillingPurchase)>());

        internal InAppBillingImplementation()
        {
        }

        public Task<bool> ConnectAsync(ItemType itemType = ItemType.InAppPurchase) => Task.FromResult(true);

        public Task DisconnectAsync() => Task.CompletedTask;

        /// <summary>Returns a purchase of the product granted by a test; otherwise no payment is made.</summary>
        public Task<InAppBillingPurchase> PurchaseAsync(string productId, ItemType itemType, string payload)
        {
            lock (_owned)
            {
                var owned = _owned.Value.FirstOrDefault(o => o.Type == itemType && o.Purchase.ProductId == productId).Purchase;
                return owned != null
                    ? Task.FromResult(owned)
                    : Task.FromException<InAppBillingPurchase>(new InAppBillingPurchaseException(PurchaseError.PaymentNotAllowed,
                        "No payment can be made on this phone: " + productId + " was not bought."));
            }
        }

        /// <summary>Uses up an owned in-app product, so it is no longer owned.</summary>
        public Task<InAppBillingPurchase> ConsumePurchaseAsync(string productId, string purchaseToken)
        {
            lock (_owned)
            {
                var owned = _owned.Value.FirstOrDefault(o => o.Type == ItemType.InAppPurchase &&
                                                             o.Purchase.ProductId == productId && o.Purchase.PurchaseToken == purchaseToken);
                if (owned.Purchase == null)
                    return Task.FromException<InAppBillingPurchase>(new InAppBillingPurchaseException(PurchaseError.PaymentInvalid,
                        "No purchase of " + productId + " with this token to consume."));
                _owned.Value.Remove(owned);
                return Task.FromResult(owned.Purchase);
            }
        }

        public Task<IEnumerable<InAppBillingPurchase>> GetPurchasesAsync(ItemType itemType)
        {
            lock (_owned)
                return Task.FromResult<IEnumerable<InAppBillingPurchase>>(
                    _owned.Value.Where(o => o.Type == itemType).Select(o => o.Purchase).ToList());
        }

        /// <summary>
        /// TEST ONLY: the current phone (FilesDir) now owns a purchase of the product, as if its payment had gone
        /// through; later PurchaseAsync and GetPurchasesAsync return it. Nothing else turns purchases on.
        /// </summary>
        public static InAppBillingPurchase GrantPurchaseForTest(string productId, ItemType itemType,
            PurchaseState state = PurchaseState.Purchased, DateTime? transactionDateUtc = null)
        {
            var purchase = new InAppBillingPurchase
            {
                Id = "GPA." + Guid.NewGuid().ToString("N").Substring(0, 20),
                ProductId = productId,
                PurchaseToken = Guid.NewGuid().ToString("N"),
                TransactionDateUtc = transactionDateUtc ?? DateTime.UtcNow,
                State = state,
            };
            var owned = CrossInAppBilling.Current._owned;
            lock (owned)
                owned.Value.Add((itemType, purchase));
            return purchase;
        }
    }
}
