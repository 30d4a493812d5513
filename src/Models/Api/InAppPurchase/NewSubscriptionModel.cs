/*
 * Describes a purchased subscription: whether it is paid, its product id and purchase token, and
 * its start and end in UTC.
 */
using System;

namespace MivoVan.Models.Api.InAppPurchase
{
    public class NewSubscriptionModel
    {
        public bool IsPayed { get; set; }
        public string ProductId { get; set; }
        public string PurchaseToken { get; set; }
        public DateTime SubscriptionStartUtc { get; set; }
        public DateTime SubscriptionEndUtc { get; set; }
    }
}
