/*
 * Wraps each profile endpoint in one method that passes the token, method, path and body to
 * SendAsync, inside SafeRunner.SafeApiRun. Calls that return data hand SendAsync a JSON
 * deserializer for their response type. Calls that expect only a BaseResponse pass null in its
 * place. The photo upload skips SendAsync and posts a multipart form itself.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using MivoVan.Helpers;
using MivoVan.Models.Api;
using MivoVan.Models.Api.Profile;
using Newtonsoft.Json;
using Plugin.Media.Abstractions;

namespace MivoVan.Services
{
    /// <summary>
    /// Calls on profiles: one's own and others', photos, favourites, blocks, reports, and the
    /// account itself.
    /// </summary>
    public class MivoVanApiProxyProfile : MivoVanApiProxyBase
    {
        /// <summary>
        /// Guid.Empty asks for the signed-in user's own profile.
        /// </summary>
        public Task<ProfileGetResponse> GetAsync(string token, Guid userGuid) =>
            SafeRunner.SafeApiRun(() => SendAsync(token, HttpMethod.Get, $"{EndpointProfile}/{userGuid}", null, JsonConvert.DeserializeObject<ProfileGetResponse>));

        /// <summary>
        /// Sends the whole DTO as the body of a PUT on the profile endpoint.
        /// </summary>
        public Task<BaseResponse> UpdateAsync(string token, ProfileUpdateDto profile) =>
            SafeRunner.SafeApiRun(() => SendAsync<BaseResponse>(token, HttpMethod.Put, EndpointProfile, profile, null));

        public Task<BaseResponse> UpdateLocationAsync(string token, Models.Location location) =>
            SafeRunner.SafeApiRun(() => SendAsync<BaseResponse>(token, HttpMethod.Post, EndpointProfileLocation, location, null));

        public Task<ProfileOptionsResponse> GetOptionsAsync(string token) =>
            SafeRunner.SafeApiRun(() => SendAsync(token, HttpMethod.Get, EndpointProfileOptions, null, JsonConvert.DeserializeObject<ProfileOptionsResponse>));

        public Task<ProfileImageResponse> UploadImageAsync(string token, MediaFile photo) =>
            SafeRunner.SafeApiRun(async () =>
            {
                // The client from GetHttpClient carries the token. Both using blocks dispose the
                // client and the form only after the body has been read.
                using (var hc = GetHttpClient(token))
                using (var requestContent = new MultipartFormDataContent())
                {
                    // The photo's stream is opened here and sent in a part named data, with the
                    // photo's Path as the file name. Disposing requestContent also disposes this
                    // stream.
                    requestContent.Add(new StreamContent(photo.GetStream()), "data", photo.Path);

                    // Posts straight to the photo endpoint rather than through SendAsync, so the
                    // status and body are handled below.
                    var httpResponse = await hc.PostAsync(EndpointProfilePhoto, requestContent);
                    var content = await ReadContent(httpResponse);
                    // An empty body takes BaseResponse.UnknownErrorResponse instead of being
                    // deserialized.
                    var response = !string.IsNullOrEmpty(content) ? JsonConvert.DeserializeObject<ProfileImageResponse>(content)
                        : BaseResponse.UnknownErrorResponse<ProfileImageResponse>();

                    // A success must carry the new photo's id and path.
                    response.IsSuccess = httpResponse.IsSuccessStatusCode && !string.IsNullOrEmpty(content);
                    return response;
                }
            });

        /// <summary>
        /// The image id goes in the path, and no body is sent.
        /// </summary>
        public Task<BaseResponse> DeleteImageAsync(string token, Guid userImageId) =>
            SafeRunner.SafeApiRun(() => SendAsync<BaseResponse>(token, HttpMethod.Delete, $"{EndpointProfilePhoto}/{userImageId}", null, null));

        /// <summary>
        /// The path is sent as ImageUrl inside a ProfileSetProfileImageDto.
        /// </summary>
        public Task<BaseResponse> SetProfileImageAsync(string token, string imagePath) =>
            SafeRunner.SafeApiRun(() => SendAsync<BaseResponse>(token, HttpMethod.Post, EndpointProfileUpdateProfileImage, new ProfileSetProfileImageDto { ImageUrl = imagePath }, null));

        /// <summary>
        /// Uses endpoint exactly as given. ProfileService passes one of the list constants at the
        /// bottom of this class.
        /// </summary>
        public Task<SimpleUsersResponse> GetUsersAsync(string token, string endpoint) =>
            SafeRunner.SafeApiRun(() => GetSimpleUsersResponseInternalAsync(token, endpoint));

        /// <summary>
        /// Adds (POST) or removes (DELETE) the user in a list such as blocked users or favourites.
        /// </summary>
        public Task<BaseResponse> ChangeUserListAsync(string token, HttpMethod method, string endpoint, Guid userGuid) =>
            SafeRunner.SafeApiRun(() => SendAsync<BaseResponse>(token, method, $"{endpoint}/{userGuid}", null, null));

        /// <summary>
        /// The reported user's guid goes in the path and the report DTO in the body.
        /// </summary>
        public Task<BaseResponse> ReportUserAsync(string token, Guid userGuid, ReportUserDto report) =>
            SafeRunner.SafeApiRun(() => SendAsync<BaseResponse>(token, HttpMethod.Post, $"{EndpointReportUser}/{userGuid}", report, null));

        /// <summary>
        /// A DELETE on the profile endpoint itself that names no user, so only the token identifies
        /// the account.
        /// </summary>
        public Task<BaseResponse> DeleteAccountAsync(string token) =>
            SafeRunner.SafeApiRun(() => SendAsync<BaseResponse>(token, HttpMethod.Delete, EndpointProfile, null, null));

        /// <summary>
        /// These re-expose the base endpoint constants so callers can pass them to GetUsersAsync
        /// and ChangeUserListAsync.
        /// </summary>
        public const string BlockedUsers = EndpointBlockedUser;
        public const string FavoriteUsers = EndpointFavoriteUser;
        public const string Admirers = EndpointAdmirers;
    }
}
