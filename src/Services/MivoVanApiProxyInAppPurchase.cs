/*
 * Manages subscriptions through the API: saving a new one, reading the active one and disabling
 * all of them. Public methods hand their private Internal methods to SafeRunner.SafeApiRun, keep
 * the awaited result in a local and return it. The awaits use ConfigureAwait(false) so
 * continuations don't resume on the captured context. Save and disable post to subscription
 * endpoints and decide success by status code alone, while the read deserializes a SubscriptionDto
 * from the body. Error statuses are turned into the method's response type, with ModelState and
 * Message from a BaseResponse parsed from the body, or from the unknown-error response when the
 * body is empty.
 */
namespace MivoVan.Services
{
  using System.Threading.Tasks;
  using MivoVan.Helpers;
  using MivoVan.Models.Api;
  using MivoVan.Models.Api.InAppPurchase;
  using MivoVan.Models.Api.Subscription;
  using Newtonsoft.Json;
  using System;
  using System.Net.Http;
  using System.Net.Http.Headers;
  using System.Text;

  public class MivoVanApiProxyInAppPurchase : MivoVanApiProxyBase
  {
    #region Public methods

    /// <summary>
    /// Runs the save through SafeApiRun under this method's name and returns whatever it yields.
    /// </summary>
    public async Task<BaseResponse> SaveSubscriptionAsync(string authToken, NewSubscriptionModel newSubscriptionModel)
    {
      var result = await SafeRunner.SafeApiRun(() =>
      {
        return SaveSubscriptionInternalAsync(authToken, newSubscriptionModel);
      }, nameof(SaveSubscriptionAsync)).ConfigureAwait(false);

      return result;
    }

    /// <summary>
    /// Posts the serialized NewSubscriptionModel to EndpointSubscription with a fresh client
    /// carrying the bearer header.
    /// </summary>
    private async Task<BaseResponse> SaveSubscriptionInternalAsync(string authToken, NewSubscriptionModel newSubscriptionModel)
    {
      using (var hc = new HttpClient())
      {
        hc.DefaultRequestHeaders.Add("Authorization", "Bearer " + authToken);

        hc.BaseAddress = new Uri(ApiBaseUrl);

        var payload = JsonConvert.SerializeObject(newSubscriptionModel);

        // The same EndpointSubscription path is used for this POST and for the GET in
        // GetActiveSubscriptionInternalAsync.
        var response = await hc.PostAsync(EndpointSubscription,
          new StringContent(payload, Encoding.UTF8, "application/json")).ConfigureAwait(false);

        // No success body is read; a success status alone produces IsSuccess true.
        if (response.IsSuccessStatusCode)
        {
          return new BaseResponse
          {
            IsSuccess = true
          };
        }
        else
        {
          // An empty error body gives the unknown-error response instead of a parse attempt.
          string content = await ReadContent(response).ConfigureAwait(false);

          var baseResponse = !string.IsNullOrEmpty(content) ?
              JsonConvert.DeserializeObject<BaseResponse>(content) : BaseResponse.UnknownErrorResponse<BaseResponse>();

          return new BaseResponse
          {
            IsSuccess = false,
            ModelState = baseResponse.ModelState,
            Message = baseResponse.Message
          };
        }
      }
    }

    /// <summary>
    /// Runs the lookup through SafeApiRun and returns its result unchanged.
    /// </summary>
    public async Task<SubscriptionResponse> GetActiveSubscriptionAsync(string authToken)
    {
      var result = await SafeRunner.SafeApiRun(() =>
      {
        return GetActiveSubscriptionInternalAsync(authToken);
      }, nameof(GetActiveSubscriptionAsync)).ConfigureAwait(false);

      return result;
    }

    /// <summary>
    /// Each branch assigns the single response variable, which is returned after the client is
    /// disposed, instead of returning from inside the using block.
    /// </summary>
    private async Task<SubscriptionResponse> GetActiveSubscriptionInternalAsync(string authToken)
    {
      SubscriptionResponse response;

      using (var hc = new HttpClient())
      {
        hc.DefaultRequestHeaders.Add("Authorization", "Bearer " + authToken);

        hc.BaseAddress = new Uri(ApiBaseUrl);

        // A GET on the subscription endpoint reads the active subscription rather than creating
        // one.
        var serverResponse = await hc.GetAsync(EndpointSubscription).ConfigureAwait(false);

        if (serverResponse.IsSuccessStatusCode)
        {
          // The response object is created before the body is read, so the empty-body case below
          // can replace it.
          response = new SubscriptionResponse();

          var content = await ReadContent(serverResponse);

          // A non-empty body is deserialized into Subscription and marked successful.
          if (!string.IsNullOrEmpty(content))
          {
            response.Subscription = JsonConvert.DeserializeObject<SubscriptionDto>(content);

            response.IsSuccess = true;
          }
          else
          {
            // An empty success body discards the partly built response and swaps in the
            // unknown-error response.
            response = BaseResponse.UnknownErrorResponse<SubscriptionResponse>();
          }
        }
        else
        {
          // On an error status, ModelState and Message are taken from the parsed body or from the
          // unknown-error response.
          string content = await ReadContent(serverResponse).ConfigureAwait(false);

          var baseResponse = !string.IsNullOrEmpty(content) ?
              JsonConvert.DeserializeObject<BaseResponse>(content) : BaseResponse.UnknownErrorResponse<BaseResponse>();

          response = new SubscriptionResponse
          {
            IsSuccess = false,
            ModelState = baseResponse.ModelState,
            Message = baseResponse.Message
          };
        }
      }

      return response;
    }

    /// <summary>
    /// Runs the disable call through SafeApiRun and returns its result.
    /// </summary>
    public async Task<BaseResponse> DisableAllSubscriptionsAsync(string authToken)
    {
      var result = await SafeRunner.SafeApiRun(() =>
      {
        return DisableAllSubscriptionsInternalAsync(authToken);
      }, nameof(DisableAllSubscriptionsAsync)).ConfigureAwait(false);

      return result;
    }

    /// <summary>
    /// Posts with no body to EndpointSubscriptionDisableAll; the request carries only the bearer
    /// token.
    /// </summary>
    private async Task<BaseResponse> DisableAllSubscriptionsInternalAsync(string authToken)
    {
      using (var hc = new HttpClient())
      {
        hc.DefaultRequestHeaders.Add("Authorization", "Bearer " + authToken);

        hc.BaseAddress = new Uri(ApiBaseUrl);

        // Null content sends an empty POST body.
        var response = await hc.PostAsync(EndpointSubscriptionDisableAll, null).ConfigureAwait(false);

        if (response.IsSuccessStatusCode)
        {
          return new BaseResponse
          {
            IsSuccess = true
          };
        }
        else
        {
          // Error branch: parse any body as BaseResponse and copy its ModelState and Message into
          // the result.
          string content = await ReadContent(response).ConfigureAwait(false);

          var baseResponse = !string.IsNullOrEmpty(content) ?
              JsonConvert.DeserializeObject<BaseResponse>(content) : BaseResponse.UnknownErrorResponse<BaseResponse>();

          return new BaseResponse
          {
            IsSuccess = false,
            ModelState = baseResponse.ModelState,
            Message = baseResponse.Message
          };
        }
      }
    }

    #endregion
  }
}
