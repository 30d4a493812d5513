/*
 * Wraps the user endpoints, each inside SafeRunner.SafeApiRun. Paged calls put take and skip in
 * the query string. Where the body is bare data, the delegate passed to SendAsync deserializes it
 * into the inner model and places that in a new response object, such as NearByUsersDto inside
 * HomeScreenUsersResponse. The settings and account calls that expect only a BaseResponse pass
 * null instead of a delegate.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using MivoVan.Helpers;
using MivoVan.Models.Api;
using MivoVan.Models.Api.User;
using Newtonsoft.Json;

namespace MivoVan.Services
{
    /// <summary>
    /// Calls on users: the home grid, the Flash lists, one user, and the account settings.
    /// </summary>
    public class MivoVanApiProxyUser : MivoVanApiProxyBase
    {
        /// <summary>
        /// Uses POST with the filter model as the body and distance and paging in the query. For
        /// example, distanceInMeters 5000, take 20 and skip 40 asks for items 41 to 60, the third
        /// page of 20.
        /// </summary>
        public Task<HomeScreenUsersResponse> HomeScreenUsersGetAsync(string token, int distanceInMeters, int take, int skip, UsersFilterModel filters) =>
            SafeRunner.SafeApiRun(() => SendAsync(token, HttpMethod.Post, $"{EndpointUsersNearby}?distanceInMeters={distanceInMeters}&take={take}&skip={skip}", filters,
                content => new HomeScreenUsersResponse { NearByUsersDto = JsonConvert.DeserializeObject<NearByUsersDto>(content) }));

        /// <summary>
        /// Same paging as the nearby call, but built through the base helper that returns lists of
        /// simple users.
        /// </summary>
        public Task<SimpleUsersResponse> UserGetWhoViewedMeAsync(string token, int take, int skip) =>
            SafeRunner.SafeApiRun(() => GetSimpleUsersResponseInternalAsync(token, $"{EndpointUsersViewedMe}?take={take}&skip={skip}"));

        public Task<SimpleUsersResponse> UserGetNewUsersAsync(string token, int take, int skip) =>
            SafeRunner.SafeApiRun(() => GetSimpleUsersResponseInternalAsync(token, $"{EndpointUsersNew}?take={take}&skip={skip}"));

        /// <summary>
        /// The body is a single SimpleUserModel, which is stored in User.
        /// </summary>
        public Task<SimpleUserResponse> UserGetAsync(string token, Guid userGuid) =>
            SafeRunner.SafeApiRun(() => SendAsync(token, HttpMethod.Get, $"{EndpointUser}/{userGuid}", null,
                content => new SimpleUserResponse { User = JsonConvert.DeserializeObject<SimpleUserModel>(content) }));

        /// <summary>
        /// Settings are read with GET here and saved with POST to the same endpoint below.
        /// </summary>
        public Task<UserSettingsResponse> GetUserSettingsAsync(string token) =>
            SafeRunner.SafeApiRun(() => SendAsync(token, HttpMethod.Get, EndpointUserSettings, null,
                content => new UserSettingsResponse { Settings = JsonConvert.DeserializeObject<UserSettingsModel>(content) }));

        public Task<BaseResponse> SaveUserSettingsAsync(string token, UserSettingsModel settings) =>
            SafeRunner.SafeApiRun(() => SendAsync<BaseResponse>(token, HttpMethod.Post, EndpointUserSettings, settings, null));

        public Task<BaseResponse> UpdateSystemConfigurationAsync(string token, UpdateSystemConfigurationDto configuration) =>
            SafeRunner.SafeApiRun(() => SendAsync<BaseResponse>(token, HttpMethod.Post, EndpointUserUpdateSystemConfiguration, configuration, null));

        public Task<BaseResponse> UpdatePasswordAsync(string token, UpdatePasswordDto passwords) =>
            SafeRunner.SafeApiRun(() => SendAsync<BaseResponse>(token, HttpMethod.Post, EndpointUserUpdatePassword, passwords, null));

        /// <summary>
        /// Posts its DTO, of type UpdateMailPasswordDto, to its own endpoint, just as the password
        /// change does.
        /// </summary>
        public Task<BaseResponse> UpdateEmailAsync(string token, UpdateMailPasswordDto email) =>
            SafeRunner.SafeApiRun(() => SendAsync<BaseResponse>(token, HttpMethod.Post, EndpointUserUpdateEmail, email, null));
    }
}
