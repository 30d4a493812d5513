/*
 * Carries the outcome of an in-app purchase, with a subscription variant that adds start and end
 * times. The subscription type can be built from a plain result by copying each base field, which
 * leaves both subscription dates at their default until they are set.
 */
using System;

namespace MivoVan.Models.InAppPurchase
{
    public class MivoVanInAppPurchaseResult
    {
        public string Id { get; set; }

        public DateTime TransactionDateUtc { get; set; }

        public string ProductId { get; set; }

        public string PurchaseToken { get; set; }

        public bool Success { get; set; }

        public string Error { get; set; }
    }

    public class MivoVanInAppPurchaseSubscriptionResult : MivoVanInAppPurchaseResult
    {
        public MivoVanInAppPurchaseSubscriptionResult()
        {
        }

        /// <summary>
        /// Copies all six base properties; a null argument throws here.
        /// </summary>
        public MivoVanInAppPurchaseSubscriptionResult(MivoVanInAppPurchaseResult mivoVanInAppPurchaseResult)
        {
            Success = mivoVanInAppPurchaseResult.Success;
            Error = mivoVanInAppPurchaseResult.Error;
            Id = mivoVanInAppPurchaseResult.Id;
            ProductId = mivoVanInAppPurchaseResult.ProductId;
            PurchaseToken = mivoVanInAppPurchaseResult.PurchaseToken;
            TransactionDateUtc = mivoVanInAppPurchaseResult.TransactionDateUtc;
        }

        public DateTime SubscriptionStartUtc { get; set; }

        public DateTime SubscriptionEndUtc { get; set; }
    }
}
