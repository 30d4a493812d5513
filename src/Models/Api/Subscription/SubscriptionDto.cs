/*
 * A user's subscription period, with its start and end, returned inside SubscriptionResponse.
 */
using System;

namespace MivoVan.Models.Api.Subscription
{
    public class SubscriptionDto
    {
        public string UserId { get; set; }
        public DateTime SubscriptionStart { get; set; }
        public DateTime SubscriptionEnd { get; set; }
    }

    public class SubscriptionResponse: BaseResponse
    {
        public SubscriptionDto Subscription { get; set; }
    }
}
