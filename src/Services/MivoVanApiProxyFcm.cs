/*
 * Registers and removes this device's push token with the API under the caller's bearer token.
 * Each public method passes its private Internal method to SafeRunner.SafeApiRun, and the awaits
 * here use ConfigureAwait(false), so continuations don't return to the captured synchronization
 * context. Registration posts the token model as JSON, while removal sends a DELETE with the token
 * in the query string. On success no body is read; on failure the body, when present, is parsed as
 * BaseResponse so its ModelState and Message reach the caller.
 */
namespace MivoVan.Services
{
  using System;
  using System.Net.Http;
  using System.Net.Http.Headers;
  using System.Text;
  using System.Threading.Tasks;
  using MivoVan.Helpers;
  using MivoVan.Models.Api;
  using MivoVan.Models.Api.Fcm;
  using MivoVan.Models.Api.Profile;
  using Newtonsoft.Json;

  public class MivoVanApiProxyFcm : MivoVanApiProxyBase
  {
    #region Public methods

    /// <summary>
    /// Wraps the registration so SafeApiRun runs it under this method's name.
    /// </summary>
    public async Task<BaseResponse> AddDeviceFcmTokenAsync(string authToken, FCMTokenModel fcmTokenModel)
    {
      return await SafeRunner.SafeApiRun(() =>
      {
        return AddDeviceFcmTokenInternalAsync(authToken, fcmTokenModel);
      }, nameof(AddDeviceFcmTokenAsync)).ConfigureAwait(false);
    }

    /// <summary>
    /// Posts the serialized FCMTokenModel to EndpointDeviceFcmToken with a fresh client carrying
    /// the bearer header.
    /// </summary>
    private async Task<BaseResponse> AddDeviceFcmTokenInternalAsync(string authToken, FCMTokenModel fcmTokenModel)
    {
      using (var hc = new HttpClient())
      {
        hc.DefaultRequestHeaders.Add("Authorization", "Bearer " + authToken);

        hc.BaseAddress = new Uri(ApiBaseUrl);

        // The whole model is serialized as is, so whatever fields it holds are sent.
        var payload = JsonConvert.SerializeObject(fcmTokenModel);

        var response = await hc.PostAsync(EndpointDeviceFcmToken, 
          new StringContent(payload, Encoding.UTF8, "application/json")).ConfigureAwait(false);

        // Only the status code is checked; a success reply's body is ignored.
        if (response.IsSuccessStatusCode)
        {
          return new BaseResponse
          {
            IsSuccess = true
          };
        }
        else
        {
          // An empty error body yields the unknown-error response instead of a parse attempt.
          string content = await ReadContent(response).ConfigureAwait(false);

          var baseResponse = !string.IsNullOrEmpty(content) ?
              JsonConvert.DeserializeObject<BaseResponse>(content) : BaseResponse.UnknownErrorResponse<BaseResponse>();

          return new ProfileGetResponse
          {
            IsSuccess = false,
            ModelState = baseResponse.ModelState,
            Message = baseResponse.Message
          };
        }
      }
    }

    /// <summary>
    /// Wraps the removal the same way as AddDeviceFcmTokenAsync.
    /// </summary>
    public async Task<BaseResponse> RemoveDeviceFcmTokenAsync(string authToken, string fcmToken)
    {
      return await SafeRunner.SafeApiRun(() =>
      {
        return RemoveDeviceFcmTokenInternalAsync(authToken, fcmToken);
      }, nameof(RemoveDeviceFcmTokenAsync)).ConfigureAwait(false);
    }

    /// <summary>
    /// Sends a DELETE that names the token to remove, with no request body.
    /// </summary>
    private async Task<BaseResponse> RemoveDeviceFcmTokenInternalAsync(string authToken, string fcmToken)
    {
      using (var hc = new HttpClient())
      {
        hc.DefaultRequestHeaders.Add("Authorization", "Bearer " + authToken);

        hc.BaseAddress = new Uri(ApiBaseUrl);

        // The token is interpolated straight into the query, so fcmToken "xyz" requests
        // api/profile/devicetoken?fcmToken=xyz.
        var response = await hc.DeleteAsync($"api/profile/devicetoken?fcmToken={fcmToken}").ConfigureAwait(false);

        if (response.IsSuccessStatusCode)
        {
          return new BaseResponse
          {
            IsSuccess = true
          };
        }
        else
        {
          string content = await ReadContent(response).ConfigureAwait(false);

          // ModelState and Message come from the parsed error body, or from the unknown-error
          // response when the body is empty.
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
