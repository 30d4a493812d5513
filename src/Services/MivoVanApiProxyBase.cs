/*
 * Base class for the API proxies. It holds the base URL (AppConfig's unless one is given), the
 * relative endpoint paths, a factory for HttpClient instances with an optional bearer header, and
 * helpers that turn HTTP answers into BaseResponse-derived objects. ReadContent turns any missing
 * or unreadable body into an empty string, so callers test for emptiness instead of catching. The
 * two request helpers map a success with a usable body to a deserialized result and a failure to
 * its error body. A missing or empty body gives UnknownErrorResponse instead.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using MivoVan.Models.Api;
using Newtonsoft.Json;
using MivoVan.Models.Api.Chat;
using MivoVan.Models.Api.Profile;
using MivoVan.Helpers;
using MivoVan.Models.Api.User;
using MivoVan.Models.Api.Account;
using MivoVan.Models.Api.Fcm;
using MivoVan.Models.Api.Feed;

namespace MivoVan.Services
{
	public abstract class MivoVanApiProxyBase
    {
        /// <summary>
        /// Assigned once by the constructor and used as every client's BaseAddress.
        /// </summary>
        protected readonly string ApiBaseUrl;

        //auth
        protected const string EndpointRegister = "api/Account/Register";
		protected const string EndpointForgotPassword = "api/Account/ForgotPassword";
        protected const string EndpointApiToken = "api/token";

        //Profile
        protected const string EndpointProfile = "api/profile";

        //Chat
        protected const string EndpointChat = "api/chat";

        protected const string EndpointChatRoom = "api/chat/room";
        protected const string EndpointChatMessage = "api/chat/message";

        //Location
        protected const string EndpointProfileLocation = "api/profile/location";
        protected const string EndpointProfileOptions = "api/profile/options";
        protected const string EndpointBlockedUser = "api/profile/blockeduser";
        protected const string EndpointReportUser = "api/profile/ReportUser";
        protected const string EndpointProfilePhoto = "api/profile/Image";
        protected const string EndpointProfileUpdateProfileImage = "api/profile/profileImage";
        protected const string EndpointChatPhoto = "api/Chat/Image";
        protected const string EndpointChatShout = "api/Chat/Shout";
        protected const string EndpointFavoriteUser = "api/profile/FavoriteUser";
        protected const string EndpointAdmirers = "api/profile/Admirers";

        protected const string EndpointUsersNearby = "api/user/nearby";
        protected const string EndpointUsersNew = "api/user/newUsers";
        protected const string EndpointUsersViewedMe = "api/user/recentlyViewedMe";

        protected const string EndpointUser = "api/user";
        protected const string EndpointUserSettings = "api/user/settings";
		protected const string EndpointUserUpdatePassword = "api/user/UpdatePassword";
		protected const string EndpointUserUpdateEmail = "api/user/UpdateEmail";
        protected const string EndpointUserUpdateSystemConfiguration = "api/user/UpdateSystemConfiguration";
		protected const string EndpointDeviceFcmToken = "api/profile/devicetoken";

        protected const string EndpointSubscription = "api/subscription";
        protected const string EndpointSubscriptionDisableAll = "api/subscription/DeactivateAll";

        protected const string EndpointFeedPage = "api/feed/page";
        protected const string EndpointFeedNewItems = "api/feed/newitems";
        protected const string EndpointFeedCreate = "api/feed/create";
        protected const string EndpointFeedReport = "api/feed/report";
        protected const string EndpointFeedLikeUnlike = "api/feed/likeFeedItem";

		/// <summary>
		/// Derived proxies that pass no URL use AppConfig.ApiBaseUrl.
		/// </summary>
		protected MivoVanApiProxyBase()
            : this(AppConfig.ApiBaseUrl)
        { }

        protected MivoVanApiProxyBase(string apiBaseUrl)
        {
            this.ApiBaseUrl = apiBaseUrl;
        }

        /// <summary>
        /// Returns a new client on each call, which the caller must dispose; every caller here does
        /// so with using. The endpoint paths are relative and resolve against BaseAddress, so a
        /// base URL whose path lacks a trailing slash has its last segment replaced. A token "abc"
        /// adds the header "Authorization: Bearer abc"; a null or empty token adds no header.
        /// </summary>
        protected HttpClient GetHttpClient(string token = null)
        {
            var client = new HttpClient
            {
                BaseAddress = new System.Uri(ApiBaseUrl)
            };

            if (!string.IsNullOrEmpty(token))
                client.DefaultRequestHeaders.Add("Authorization", $"Bearer {token}");

            return client;
        }

        /// <summary>
        /// A null Content or any exception while reading yields "", so an unreadable body looks the
        /// same as an empty one.
        /// </summary>
        protected static async Task<string> ReadContent(HttpResponseMessage httpResponse)
        {
            string value = "";  
            try
            {
                if (httpResponse.Content != null)
                {
                    value = await httpResponse.Content.ReadAsStringAsync();
                }
            }
            catch (Exception)
            {
            }
            return value;
        }

        protected async Task<SimpleUsersResponse> GetSimpleUsersResponseInternalAsync(string token, string url)
        {
            using (var hc = GetHttpClient(token))
            {
                hc.BaseAddress = new System.Uri(ApiBaseUrl);

                var httpResponse = await hc.GetAsync(url);
                // On success, the body must be a JSON array of users; an empty body counts as an
                // unknown error even though the status was 2xx.
                if (httpResponse.IsSuccessStatusCode)
                {
                    var result = await ReadContent(httpResponse);
                    if (!string.IsNullOrEmpty(result))
                    {
                        return new SimpleUsersResponse()
                        {
                            Users = JsonConvert.DeserializeObject<List<SimpleUserModel>>(result),
                            IsSuccess = true
                        };
                    }
                    else
                    {
                        return BaseResponse.UnknownErrorResponse<SimpleUsersResponse>();
                    }
                }
                else
                {
                    // On failure, only ModelState and Message are copied from the error body into
                    // the returned object.
                    var baseResponseJson = await ReadContent(httpResponse);
                    var baseResponse = !string.IsNullOrEmpty(baseResponseJson) ? JsonConvert.DeserializeObject<BaseResponse>(baseResponseJson)
                        : BaseResponse.UnknownErrorResponse<BaseResponse>();

                    return new SimpleUsersResponse()
                    {
                        IsSuccess = false,
                        ModelState = baseResponse.ModelState,
                        Message = baseResponse.Message
                    };
                }
            }

        }

        /// <summary>
        /// Sends body (when given) as JSON. A 2xx answer is read with read, which must find a body;
        /// without read only the status counts. Any other answer is read as an error body.
        /// </summary>
        protected async Task<T> SendAsync<T>(string token, HttpMethod method, string url, object body, Func<string, T> read) where T : BaseResponse, new()
        {
            // Both the client and the request are disposed when the call ends.
            using (var hc = GetHttpClient(token))
            using (var request = new HttpRequestMessage(method, url))
            {
                if (body != null)
                    request.Content = new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json");

                var httpResponse = await hc.SendAsync(request);
                // The body is read before the status is checked, so the success branch and the
                // error branch both use the same string.
                var content = await ReadContent(httpResponse);

                if (httpResponse.IsSuccessStatusCode)
                {
                    // With no reader, the body is ignored and any 2xx status counts as success.
                    if (read == null)
                        return new T { IsSuccess = true };

                    if (string.IsNullOrEmpty(content))
                        return BaseResponse.UnknownErrorResponse<T>();

                    // The reader gets the raw JSON text. IsSuccess is set afterwards, so the
                    // reader does not need to set it.
                    var response = read(content);
                    response.IsSuccess = true;
                    return response;
                }

                // The error body is deserialized as T itself. IsSuccess is forced to false
                // whatever the body says.
                var error = !string.IsNullOrEmpty(content) ? JsonConvert.DeserializeObject<T>(content) : BaseResponse.UnknownErrorResponse<T>();
                error.IsSuccess = false;
                return error;
            }
        }
    }
}
