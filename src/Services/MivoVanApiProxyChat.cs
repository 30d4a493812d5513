/*
 * Sends chat uploads to the API: a photo attached to one chat, and a shout that may carry a photo
 * next to a JSON model. Each public method hands SafeRunner.SafeApiRun a lambda that calls its
 * private Internal counterpart, along with its own name, so the HTTP work lives only in the
 * Internal method. Each Internal method builds its own HttpClient with a bearer Authorization
 * header and ApiBaseUrl as base address, posts multipart content, and maps the HTTP result into a
 * response object. IsSuccess is set here from the status code rather than read from the body.
 */
namespace MivoVan.Services
{
  using System.Threading.Tasks;
  using MivoVan.Helpers;
  using MivoVan.Models;
  using MivoVan.Models.Api;
  using MivoVan.Models.Api.Chat;
  using MivoVan.Models.Api.Profile;
  using Newtonsoft.Json;
  using Plugin.Media.Abstractions;
  using System;
  using System.IO;
  using System.Net.Http;
  using System.Net.Http.Headers;
  using System.Runtime.CompilerServices;
  using System.Text;

  public class MivoVanApiProxyChat : MivoVanApiProxyBase
  {
    #region Public methods

    /// <summary>
    /// Entry point for a chat photo upload; the lambda defers the request until SafeApiRun runs it
    /// under this method's name.
    /// </summary>
    public async Task<ChatImageResponse> ChatUploadPhotoAsync(string token, MediaFile photo, string chatId)
    {
      return await SafeRunner.SafeApiRun(() =>
      {
        return ChatUploadPhotoInternalAsync(token, photo, chatId);
      }, nameof(this.ChatUploadPhotoAsync));
    }

    /// <summary>
    /// Posts one photo to the chat named by chatId and returns the server's ChatImageResponse, or
    /// an error response built from the reply.
    /// </summary>
    private async Task<ChatImageResponse> ChatUploadPhotoInternalAsync(string token, MediaFile photo, string chatId)
    {
      using (var hc = new HttpClient())
      {
        // The header value is the token prefixed by "Bearer ", so a token "abc" is sent as "Bearer
        // abc".
        hc.DefaultRequestHeaders.Add("Authorization", "Bearer " + token);

        // Relative request paths such as api/Chat/Image/... are resolved against this base
        // address.
        hc.BaseAddress = new Uri(ApiBaseUrl);

        var requestContent = new MultipartFormDataContent();

        // The photo's stream is wrapped as it is, without reading it into memory first.
        var fileContent = new StreamContent(photo.GetStream());

        // The file goes into a multipart part named "data", and photo.Path is sent as that part's
        // file name.
        requestContent.Add(fileContent, "data", photo.Path);

        // The chat id is placed into the path as given, so chatId "42" posts to api/Chat/Image/42.
        var response = await hc.PostAsync($"api/Chat/Image/{chatId}", requestContent);

        if (response.IsSuccessStatusCode)
        {
          string content = await ReadContent(response);

          // A success status with an empty body is not reported as success; it falls through to
          // the unknown-error response.
          if (!string.IsNullOrEmpty(content))
          {
            var chatImageResponse = JsonConvert.DeserializeObject<ChatImageResponse>(content);

            // The flag is set after deserializing because it comes from the status code, not from
            // the JSON.
            chatImageResponse.IsSuccess = true;

            return chatImageResponse;
          }
          else
          {
            return BaseResponse.UnknownErrorResponse<ChatImageResponse>();
          }
        }
        else
        {
          // The error body, if any, is parsed as a plain BaseResponse, and its ModelState and
          // Message are copied into a ChatImageResponse so the caller still gets the declared
          // type.
          string content = await ReadContent(response);

          var baseResponse = !string.IsNullOrEmpty(content) ?
              JsonConvert.DeserializeObject<BaseResponse>(content) : BaseResponse.UnknownErrorResponse<BaseResponse>();

          return new ChatImageResponse
          {
            IsSuccess = false,
            ModelState = baseResponse.ModelState,
            Message = baseResponse.Message
          };
        }
      }
    }

    /// <summary>
    /// Same wrapping as ChatUploadPhotoAsync; photo may be null here.
    /// </summary>
    public async Task<BaseResponse> ShoutOutAsync(string token, MediaFile photo, ShoutModel model)
    {
      return await SafeRunner.SafeApiRun(() =>
      {
        return ShoutOutInternalAsync(token, photo, model);
      }, nameof(this.ShoutOutAsync));
    }

    /// <summary>
    /// Builds a multipart request whose JSON part holds the serialized model, plus the photo when
    /// one is given.
    /// </summary>
    private async Task<BaseResponse> ShoutOutInternalAsync(string token, MediaFile photo, ShoutModel model)
    {
      using (var hc = new HttpClient())
      {
        hc.DefaultRequestHeaders.Add("Authorization", "Bearer " + token);

        hc.BaseAddress = new Uri(ApiBaseUrl);

        var requestContent = new MultipartFormDataContent();

        // With no photo, the multipart body carries only the JSON part.
        if (null != photo)
        {
          var fileContent = new StreamContent(photo.GetStream());

          requestContent.Add(fileContent, "data", photo.Path);
        }

        var payload = JsonConvert.SerializeObject(model);

        // The model is added as an unnamed UTF-8 application/json part after any photo part.
        requestContent.Add(new StringContent(payload, Encoding.UTF8, "application/json"));

        var response = await hc.PostAsync(EndpointChatShout, requestContent);

        // The success body is never read; the status code alone decides the result.
        if (response.IsSuccessStatusCode)
        {
          return new BaseResponse
          {
            IsSuccess = true
          };
        }
        else
        {
          // Error branch: parsed body or unknown-error response, reduced to ModelState and
          // Message.
          string content = await ReadContent(response);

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
