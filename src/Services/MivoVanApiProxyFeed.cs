/*
 * Reads and writes the feed over the API: fetching a page, fetching newer items, posting an entry
 * with an optional photo, reporting an entry, and liking or unliking one. Public methods wrap
 * private Internal methods in SafeRunner.SafeApiRun and pass their own names. The two reads and
 * the update get their client from GetHttpClient(token), while report and like build an HttpClient
 * and add the bearer header themselves. Both reads share one shape: an optional item id appended
 * to the endpoint, a JSON list of FeedDto on success, and an unknown-error response when a
 * successful reply has no body. Writes succeed on status code alone, and every non-success status
 * copies ModelState and Message from the body parsed as BaseResponse.
 */
namespace MivoVan.Services
{
  using System.Collections.Generic;
  using System.Threading.Tasks;
  using MivoVan.Helpers;
  using MivoVan.Models;
  using MivoVan.Models.Api;
  using MivoVan.Models.Api.Feed;
  using MivoVan.Models.Api.Profile;
  using Newtonsoft.Json;
  using Plugin.Media.Abstractions;
  using System;
  using System.Net.Http;
  using System.Net.Http.Headers;
  using System.Text;

  public class MivoVanApiProxyFeed : MivoVanApiProxyBase
  {
    #region Public methods

    /// <summary>
    /// Gets feed data page
    /// </summary>
    public async Task<FeedGetResponse> FeedGetPageAsync(string token, long? itemId)
    {
      // The lambda delays the request so SafeApiRun runs it under this method's name.
      return await SafeRunner.SafeApiRun(() =>
      {
        return FeedGetInternalAsync(token, itemId);
      }, nameof(FeedGetPageAsync));
    }

    /// <summary>
    /// Gets feed data page
    /// </summary>
    private async Task<FeedGetResponse> FeedGetInternalAsync(string token, long? itemId)
    {
      // The client comes from the base class's GetHttpClient and is disposed when the using block
      // ends.
      using (var hc = GetHttpClient(token))
      {
        hc.BaseAddress = new Uri(ApiBaseUrl);

        // With itemId 15 the path is EndpointFeedPage + "/15"; with null it is EndpointFeedPage
        // alone.
        var endpoint = EndpointFeedPage + (itemId.HasValue ? $"/{itemId}" : string.Empty);

        var response = await hc.GetAsync(endpoint);

        if (response.IsSuccessStatusCode)
        {
          string content = await ReadContent(response);

          // An empty body on success is treated as an unknown error, not as an empty feed.
          if (!string.IsNullOrEmpty(content))
          {
            // The body is read as a JSON array of FeedDto, and IsSuccess is set from the status
            // code.
            return new FeedGetResponse
            {
              FeedItems = JsonConvert.DeserializeObject<List<FeedDto>>(content),
              IsSuccess = true
            };
          }
          else
          {
            return BaseResponse.UnknownErrorResponse<FeedGetResponse>();
          }
        }
        else
        {
          // Error branch: parse the body as BaseResponse when present, otherwise use the
          // unknown-error response.
          string content = await ReadContent(response);

          var baseResponse = !string.IsNullOrEmpty(content) ?
              JsonConvert.DeserializeObject<BaseResponse>(content) : BaseResponse.UnknownErrorResponse<BaseResponse>();

          return new FeedGetResponse
          {
            IsSuccess = false,
            ModelState = baseResponse.ModelState,
            Message = baseResponse.Message
          };
        }
      }
    }

    /// <summary>
    /// Gets new feed data
    /// </summary>
    public async Task<FeedGetResponse> FeedGetNewItemsAsync(string token, long? itemId)
    {
      // Same wrapping as FeedGetPageAsync, for the new-items endpoint.
      return await SafeRunner.SafeApiRun(() =>
      {
        return FeedGetNewItemsInternalAsync(token, itemId);
      }, nameof(FeedGetNewItemsAsync));
    }

    /// <summary>
    /// Gets new feed data
    /// </summary>
    private async Task<FeedGetResponse> FeedGetNewItemsInternalAsync(string token, long? itemId)
    {
      using (var hc = GetHttpClient(token))
      {
        hc.BaseAddress = new Uri(ApiBaseUrl);

        // With itemId 15 the path is EndpointFeedNewItems + "/15"; with null it is the bare
        // endpoint.
        var endpoint = EndpointFeedNewItems + (itemId.HasValue ? $"/{itemId}" : string.Empty);

        var response = await hc.GetAsync(endpoint);

        if (response.IsSuccessStatusCode)
        {
          string content = await ReadContent(response);

          // As in the page read, a successful but empty reply becomes the unknown-error response.
          if (!string.IsNullOrEmpty(content))
          {
            return new FeedGetResponse
            {
              FeedItems = JsonConvert.DeserializeObject<List<FeedDto>>(content),
              IsSuccess = true
            };
          }
          else
          {
            return BaseResponse.UnknownErrorResponse<FeedGetResponse>();
          }
        }
        else
        {
          // On error, ModelState and Message are carried into a FeedGetResponse with IsSuccess
          // false.
          string content = await ReadContent(response);

          var baseResponse = !string.IsNullOrEmpty(content) ?
              JsonConvert.DeserializeObject<BaseResponse>(content) : BaseResponse.UnknownErrorResponse<BaseResponse>();

          return new FeedGetResponse
          {
            IsSuccess = false,
            ModelState = baseResponse.ModelState,
            Message = baseResponse.Message
          };
        }
      }
    }

    /// <summary>
    /// Feed update
    /// </summary>
    public async Task<BaseResponse> FeedUpdateAsync(string token, CreateFeedDto feedDto, MediaFile photo)
    {
      // Wraps the feed post; photo may be null.
      return await SafeRunner.SafeApiRun(() =>
      {
        return FeedUpdateInternalAsync(token, feedDto, photo);
      }, nameof(FeedUpdateAsync));
    }

    /// <summary>
    /// Feed update
    /// </summary>
    private async Task<BaseResponse> FeedUpdateInternalAsync(string token, CreateFeedDto feedDto, MediaFile photo)
    {
      using (var hc = GetHttpClient(token))
      {
        // The DTO part is added first, so the photo part, if any, follows it in the body.
        var payload = JsonConvert.SerializeObject(feedDto);

        var stringContent = new StringContent(payload, Encoding.UTF8, "application/json");

        var requestContent = new MultipartFormDataContent();

        // The JSON part is added without a part name, unlike the photo part.
        requestContent.Add(stringContent);

        // When photo is null, the request carries only the JSON part.
        if (null != photo)
        {
          var fileContent = new StreamContent(photo.GetStream());

          // The photo's stream is sent under the part name "data", with its path as the file name.
          requestContent.Add(fileContent, "data", photo.Path);
        }

        var response = await hc.PostAsync(EndpointFeedCreate, requestContent);

        // Only the status code decides success; the reply body is not read.
        if (response.IsSuccessStatusCode)
        {
          return new BaseResponse
          {
            IsSuccess = true
          };
        }
        else
        {
          // Error body parsed as BaseResponse, or the unknown-error response if the body is empty.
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

    /// <summary>
    /// Wraps the report so SafeApiRun runs it under this method's name.
    /// </summary>
    public async Task<BaseResponse> ReportFeedAsync(string token, long reportedFeedId, ReportUserDto reportUserModel)
    {
      return await SafeRunner.SafeApiRun(() =>
      {
        return ReportFeedInternalAsync(token, reportedFeedId, reportUserModel);
      }, nameof(ReportFeedAsync));
    }

    /// <summary>
    /// Posts the serialized ReportUserDto as the body, with the reported feed's id in the path.
    /// </summary>
    private async Task<BaseResponse> ReportFeedInternalAsync(string token, long reportedFeedId, ReportUserDto reportUserModel)
    {
      using (var hc = new HttpClient())
      {
        hc.DefaultRequestHeaders.Add("Authorization", "Bearer " + token);

        hc.BaseAddress = new Uri(ApiBaseUrl);

        var payload = JsonConvert.SerializeObject(reportUserModel);

        // For reportedFeedId 7 the request goes to EndpointFeedReport + "/7".
        var response = await hc.PostAsync($"{EndpointFeedReport}/{reportedFeedId}", new StringContent(payload, Encoding.UTF8, "application/json"));

        if (response.IsSuccessStatusCode)
        {
          return new BaseResponse
          {
            IsSuccess = true
          };
        }
        else
        {
          // On failure the body is read so its ModelState and Message can be returned.
          string content = await ReadContent(response);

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
    /// Wraps the like toggle the same way as the other feed methods.
    /// </summary>
    public async Task<BaseResponse> LikeUnlikeFeedAsync(string token, long feedId)
    {
      return await SafeRunner.SafeApiRun(() =>
      {
        return LikeUnlikeInternalAsync(token, feedId);
      }, nameof(LikeUnlikeFeedAsync));
    }

    /// <summary>
    /// Sends the same bodiless POST whether the entry is being liked or unliked; only the feed id
    /// in the path varies.
    /// </summary>
    private async Task<BaseResponse> LikeUnlikeInternalAsync(string token, long feedId)
    {
      using (var hc = new HttpClient())
      {
        hc.DefaultRequestHeaders.Add("Authorization", "Bearer " + token);

        hc.BaseAddress = new Uri(ApiBaseUrl);

        // Passing null content sends a POST with no body; for feedId 7 the path is
        // EndpointFeedLikeUnlike + "/7".
        var response = await hc.PostAsync($"{EndpointFeedLikeUnlike}/{feedId}", null);

        if (response.IsSuccessStatusCode)
        {
          return new BaseResponse
          {
            IsSuccess = true
          };
        }
        else
        {
          // Error branch follows the file's shared pattern of parsing the body when it is not
          // empty.
          string content = await ReadContent(response);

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

    #endregion
  }
}
