/*
 * Wraps in-app purchasing at two levels. Store calls buy gold membership by months or shout-outs
 * by radius, consume purchases and check active subscriptions. API calls read, create or disable
 * subscriptions. GetSku methods turn a month count or range into a product id string.
 */
using MivoVan.Models.Api;
using MivoVan.Models.Api.InAppPurchase;
using MivoVan.Models.InAppPurchase;
using Plugin.InAppBilling;
using System.Threading.Tasks;
using MivoVan.Models.Api.Subscription;

namespace MivoVan.Services
{
    public interface IInAppPurchaseService
    {
        string GetSkuGoldMembership(int months);

        string GetSkuShoutOut(int range);

        Task<MivoVanInAppPurchaseResult> MakePurchaseAsync(int radius);

        Task<MivoVanInAppPurchaseSubscriptionResult> MakePurchaseGoldMembershipAsync(int months);

        Task<MivoVanInAppPurchaseResult> MakePurchaseShoutAsync(int radius);

        Task<MivoVanInAppPurchaseResult> ConsumePurchaseAsync(MivoVanInAppPurchaseResult purchaseResult);

        Task<MivoVanInAppPurchaseSubscriptionResult> ActiveSubscriptionExistsAsync(string productId);
        
        Task<MivoVanInAppPurchaseSubscriptionResult> GetActiveSubscription();

        Task<SubscriptionResponse> ApiGetActiveSubscription();

        Task<BaseResponse> ApiCreateSubscription(NewSubscriptionModel newSubscriptionModel);

        Task<BaseResponse> ApiDisableAllSubscriptions();

    }
}
