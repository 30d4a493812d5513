/*
 * Maps shout-out radii and gold-membership month counts to store SKUs supplied by subclasses, and
 * runs purchases, consumption and subscription lookups through the CrossInAppBilling plugin. Each
 * billing operation connects, does its work and disconnects in a finally block. Most failures
 * become result objects with Success false and a user-facing Error string. The exceptions are
 * unsupported radius or month values in the SKU lookups and failures during consumption, which
 * throw. Shout-outs are bought as one-time products and later released by ConsumePurchaseAsync
 * using the token from the purchase result. Server-side subscription records are read and written
 * through the API proxy with the current access token.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using MivoVan.Models.Api;
using MivoVan.Models.Api.InAppPurchase;
using MivoVan.Models.Api.Subscription;
using MivoVan.Models.InAppPurchase;
using Plugin.InAppBilling;
using Plugin.InAppBilling.Abstractions;
using Xamarin.Forms;

namespace MivoVan.Services
{
    public abstract class InAppPurchaseServiceBase : IInAppPurchaseService
    {
        /// <summary>
        /// The numeric values are the radius codes callers pass to MakePurchaseAsync and
        /// GetSkuShoutOut, so 2 selects the ten-mile shout-out SKU.
        /// </summary>
        public enum ShoutOutRange
        {
            Shout5Miles = 1,
            Shout10Miles = 2,
            Shout20Miles = 3
        }

        /// <summary>
        /// Each derived class returns its own store product identifiers. The four gold SKUs must be
        /// distinct, because GetMonthsGoldMembership returns on the first match in the order 1, 3,
        /// 6, 12.
        /// </summary>
        protected abstract String GoldMembershipSku { get; }
        protected abstract String GoldMembershipSku3 { get; }
        protected abstract String GoldMembershipSku6 { get; }
        protected abstract String GoldMembershipSku12 { get; }
        protected abstract String ShoutOutSku1 { get; }
        protected abstract String ShoutOutSku2 { get; }
        protected abstract String ShoutOutSku3 { get; }

        /// <summary>
        /// Both services are resolved from DependencyService on every access rather than cached, so
        /// they must be registered before any API method runs.
        /// </summary>
        private ICredentialsService CredentialsService => DependencyService.Get<ICredentialsService>();
        private MivoVanApiProxyInAppPurchase _proxy => DependencyService.Get<MivoVanApiProxyInAppPurchase>();

        /// <summary>
        /// Throws NotSupportedException for any value outside 1 to 3. MakePurchaseAsync checks the
        /// range first so that its callers get an error result instead.
        /// </summary>
        public string GetSkuShoutOut(int range)
        {
            switch (range)
            {
                case (int)ShoutOutRange.Shout5Miles:
                    return ShoutOutSku1;
                case (int)ShoutOutRange.Shout10Miles:
                    return ShoutOutSku2;
                case (int)ShoutOutRange.Shout20Miles:
                    return ShoutOutSku3;
                default:
                    throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Only 1, 3, 6 and 12 are valid; any other count throws NotSupportedException, which
        /// MakePurchaseGoldMembershipAsync lets escape before a purchase is attempted.
        /// </summary>
        public string GetSkuGoldMembership(int months)
        {
            switch (months)
            {
                case 1:
                    return GoldMembershipSku;
                case 3:
                    return GoldMembershipSku3;
                case 6:
                    return GoldMembershipSku6;
                case 12:
                    return GoldMembershipSku12;
                default:
                    throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Inverse of GetSkuGoldMembership; any product ID that is not one of the four gold SKUs,
        /// including a shout-out SKU, throws NotSupportedException.
        /// </summary>
        public int GetMonthsGoldMembership(string productID)
        {
            if (productID == GoldMembershipSku)
                return 1;
            if (productID == GoldMembershipSku3)
                return 3;
            if (productID == GoldMembershipSku6)
                return 6;
            if (productID == GoldMembershipSku12)
                return 12;

            throw new NotSupportedException();
        }

        public async Task<MivoVanInAppPurchaseResult> MakePurchaseAsync(int radius)
        {
            // Enum.IsDefined checks the boxed int against the enum's values, so radius 4 yields a
            // failed result here rather than an exception from GetSkuShoutOut.
            if (!Enum.IsDefined(typeof(ShoutOutRange), radius))
            {
                return new MivoVanInAppPurchaseResult()
                {
                    Success = false,
                    Error = "Purchase failed, incorrect radius"
                };
            }

            return await MakePurchaseShoutAsync(radius).ConfigureAwait(true);
        }

        public async Task<MivoVanInAppPurchaseResult> MakePurchaseShoutAsync(int radius)
        {
            // Shout-outs are bought as one-time in-app products rather than subscriptions. This
            // public entry skips the radius check, so an out-of-range value throws from
            // GetSkuShoutOut.
            return await MakePurchaseAsync(GetSkuShoutOut(radius), ItemType.InAppPurchase);
        }

        public async Task<MivoVanInAppPurchaseResult> ConsumePurchaseAsync(MivoVanInAppPurchaseResult purchaseResult)
        {
            // Returned unchanged, with no Error text, when the billing service cannot be reached.
            var mivoVanPurchase = new MivoVanInAppPurchaseResult() { Success = false };

            var connected = await CrossInAppBilling.Current.ConnectAsync(ItemType.InAppPurchase);
            if (connected)
            {
                try
                {
                    // The product ID and token must come from an earlier successful purchase
                    // result. Any exception here propagates to the caller after the finally block
                    // disconnects.
                    var purchase = await CrossInAppBilling.Current.ConsumePurchaseAsync(purchaseResult.ProductId, purchaseResult.PurchaseToken);

                    mivoVanPurchase = new MivoVanInAppPurchaseResult()
                    {
                        Success = true,
                        Id = purchase.Id,
                        ProductId = purchase.ProductId,
                        PurchaseToken = purchase.PurchaseToken,
                        TransactionDateUtc = purchase.TransactionDateUtc
                    };
                }
                finally
                {
                    await CrossInAppBilling.Current.DisconnectAsync();
                }
            }
            return mivoVanPurchase;

        }

        /// <summary>
        /// Shared by shout-out and gold-membership purchases; the item type decides whether the
        /// store treats the product as a one-time purchase or a subscription.
        /// </summary>
        private async Task<MivoVanInAppPurchaseResult> MakePurchaseAsync(String productId,ItemType itemType)
        {
            try
            {
                var connected = await CrossInAppBilling.Current.ConnectAsync(itemType);
                // Returning here still runs the finally block, so the plugin is disconnected on
                // every path.
                if (!connected)
                {
                    return new MivoVanInAppPurchaseResult()
                    {
                        Success = false,
                        Error = "Could not connect to billing service"
                    };
                }

                // The third argument is the developer payload string sent with the purchase.
                var purchase = await CrossInAppBilling.Current.PurchaseAsync(productId, itemType, "apppayload");
                if (purchase == null)
                {
                    return new MivoVanInAppPurchaseResult()
                    {
                        Success = false,
                        Error = "Purchase failed"
                    };
                }

                // ProductId is copied from the requested SKU rather than from the store's purchase
                // record.
                var mivoVanPurchase = new MivoVanInAppPurchaseResult()
                {
                    Success = true,
                    Id = purchase.Id,
                    ProductId = productId,
                    PurchaseToken = purchase.PurchaseToken,
                    TransactionDateUtc = purchase.TransactionDateUtc
                };

                await CrossInAppBilling.Current.DisconnectAsync();

                return mivoVanPurchase;
            }
            catch (InAppBillingPurchaseException purchaseEx)
            {
                // Four known store error codes map to specific messages; any other code falls back
                // to the generic text.
                string error;
                switch (purchaseEx.PurchaseError)
                {
                    case PurchaseError.AppStoreUnavailable:
                        error = "Currently the app store seems to be unavailble. Try again later.";
                        break;
                    case PurchaseError.BillingUnavailable:
                        error = "Billing seems to be unavailable, please try again later.";
                        break;
                    case PurchaseError.PaymentInvalid:
                        error = "Payment seems to be invalid, please try again.";
                        break;
                    case PurchaseError.PaymentNotAllowed:
                        error = "Payment does not seem to be enabled/allowed, please try again.";
                        break;
                    default:
                        error = "Purchase failed";
                        break;
                }

                return new MivoVanInAppPurchaseResult()
                {
                    Success = false,
                    Error = error
                };
            }
            catch
            {
                // Any other exception, including one thrown while connecting, gives the generic
                // failure message.
                return new MivoVanInAppPurchaseResult()
                {
                    Success = false,
                    Error = "Purchase failed"
                };
            }
            finally
            {
                await CrossInAppBilling.Current.DisconnectAsync();
            }
        }

        public async Task<MivoVanInAppPurchaseSubscriptionResult> MakePurchaseGoldMembershipAsync(int months)
        {
            // The SKU lookup throws for unsupported month counts before the store is contacted.
            var result = await MakePurchaseAsync(GetSkuGoldMembership(months), ItemType.Subscription);
            // The dates are set even when the purchase failed, so callers must check Success.
            // Start is the current UTC time, not the store transaction date, and AddMonths clamps
            // to month end, so three months from 31 January ends on 30 April.
            return new MivoVanInAppPurchaseSubscriptionResult(result)
            {
                SubscriptionStartUtc = DateTime.UtcNow,
                SubscriptionEndUtc = DateTime.UtcNow.AddMonths(months)
            };
        }

        public async Task<MivoVanInAppPurchaseSubscriptionResult> ActiveSubscriptionExistsAsync(String productId)
        {
            // Stays null when not connected, when no matching purchase exists, or when an
            // exception is swallowed below, so callers must treat null as no active subscription.
            MivoVanInAppPurchaseSubscriptionResult itemPurchased = null;
            try
            {

                var connected = await CrossInAppBilling.Current.ConnectAsync(ItemType.InAppPurchase);

                if (connected)
                {
                    var purchases = await CrossInAppBilling.Current.GetPurchasesAsync(ItemType.Subscription);

                    // Only purchases in Purchased or Restored state count, and the first match for
                    // the given product ID is used.
                    var purchase = purchases?.FirstOrDefault(p => p.ProductId == productId &&
                     (p.State == PurchaseState.Purchased || p.State == PurchaseState.Restored));

                    if (purchase != null)
                    {
                        itemPurchased = new MivoVanInAppPurchaseSubscriptionResult()
                        {
                            Success = true,
                            Id = purchase.Id,
                            ProductId = purchase.ProductId,
                            PurchaseToken = purchase.PurchaseToken,
                            TransactionDateUtc = purchase.TransactionDateUtc
                        };
                    }
                }
            }
            catch (InAppBillingPurchaseException)
            {
            }
            catch (Exception)
            {
            }
            finally
            {
                //disconnect
                await CrossInAppBilling.Current.DisconnectAsync();
            }

            return itemPurchased;
        }

        public async Task<MivoVanInAppPurchaseSubscriptionResult> GetActiveSubscription()
        {
            // Null signals that no active subscription was found or that the lookup failed.
            MivoVanInAppPurchaseSubscriptionResult itemPurchased = null;
            try
            {

                var connected = await CrossInAppBilling.Current.ConnectAsync(ItemType.InAppPurchase);

                if (connected)
                {
                    var purchases = await CrossInAppBilling.Current.GetPurchasesAsync(ItemType.Subscription);

                    // Takes the first purchased or restored subscription of any product, not only
                    // gold memberships.
                    var purchase = purchases?.FirstOrDefault(p => p.State == PurchaseState.Purchased ||
                                                                  p.State == PurchaseState.Restored) ;

                    if (purchase != null)
                    {
                        // The term is assumed to run from the store transaction date. If the
                        // product is not a gold SKU, GetMonthsGoldMembership throws, the exception
                        // is swallowed below and the method returns null.
                        itemPurchased = new MivoVanInAppPurchaseSubscriptionResult()
                        {
                            Success = true,
                            Id = purchase.Id,
                            ProductId = purchase.ProductId,
                            PurchaseToken = purchase.PurchaseToken,
                            TransactionDateUtc = purchase.TransactionDateUtc,
                            SubscriptionStartUtc = purchase.TransactionDateUtc,
                            SubscriptionEndUtc = purchase.TransactionDateUtc.AddMonths(GetMonthsGoldMembership(purchase.ProductId))
                        };
                    }
                }
            }
            catch (InAppBillingPurchaseException)
            {
            }
            catch (Exception)
            {
            }
            finally
            {
                //disconnect
                await CrossInAppBilling.Current.DisconnectAsync();
            }

            return itemPurchased;
        }

        /// <summary>
        /// Queries the backend, not the store, using the current access token from the credentials
        /// service.
        /// </summary>
        public async Task<SubscriptionResponse> ApiGetActiveSubscription()
        {
            var result = await _proxy.GetActiveSubscriptionAsync(CredentialsService.AccessToken);
            return result;
        }

        public async Task<BaseResponse> ApiCreateSubscription(NewSubscriptionModel newSubscriptionModel)
        {
              // Records the subscription on the backend; the response is returned as is, so
              // callers must inspect it for success.
              var response = await _proxy.SaveSubscriptionAsync(CredentialsService.AccessToken, newSubscriptionModel);
              return response;
        }

        public async Task<BaseResponse> ApiDisableAllSubscriptions()
        {
           // Sent with the current access token; the backend response is returned without any
           // check.
           var response = await _proxy.DisableAllSubscriptionsAsync(CredentialsService.AccessToken);
           return response;
       }
    }
}
