/*
 * Offers the profile calls without a token argument. Each method takes the token from the
 * registered credentials service and forwards to the profile proxy with the same arguments. The
 * list methods supply the proxy's endpoint constants. Each block and favourite pair shares one
 * endpoint and differs only in POST to add versus DELETE to remove.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using MivoVan.Models.Api;
using MivoVan.Models.Api.Profile;
using Plugin.Media.Abstractions;
using Xamarin.Forms;

namespace MivoVan.Services
{
    /// <summary>
    /// Profile calls for the signed-in user; each reads the current access token at call time.
    /// </summary>
    public class ProfileService
    {
        /// <summary>
        /// Both services are looked up through DependencyService on every access instead of being
        /// stored, so they must be registered before any method here runs.
        /// </summary>
        private ICredentialsService CredentialsService => DependencyService.Get<ICredentialsService>();
        private MivoVanApiProxyProfile _proxy => DependencyService.Get<MivoVanApiProxyProfile>();

        /// <summary>
        /// Because the token is read afresh for each call, a token replaced between calls is used
        /// by the next one.
        /// </summary>
        private string Token => CredentialsService.AccessToken;

        public Task<ProfileGetResponse> Get(Guid userGuid) => _proxy.GetAsync(Token, userGuid);

        public Task<BaseResponse> Update(ProfileUpdateDto profile) => _proxy.UpdateAsync(Token, profile);

        public Task<ProfileOptionsResponse> GetOptions() => _proxy.GetOptionsAsync(Token);

        /// <summary>
        /// Passes the MediaFile straight through; the proxy opens its stream and sends it as a
        /// multipart form.
        /// </summary>
        public Task<ProfileImageResponse> UploadImage(MediaFile photo) => _proxy.UploadImageAsync(Token, photo);

        public Task<BaseResponse> DeleteImage(Guid userImageId) => _proxy.DeleteImageAsync(Token, userImageId);

        public Task<BaseResponse> SetProfileImage(string imagePath) => _proxy.SetProfileImageAsync(Token, imagePath);

        public Task<SimpleUsersResponse> GetBlockedUsers() => _proxy.GetUsersAsync(Token, MivoVanApiProxyProfile.BlockedUsers);

        /// <summary>
        /// Blocking posts the guid to the blocked-users endpoint; UnblockUser sends a DELETE to the
        /// same path.
        /// </summary>
        public Task<BaseResponse> BlockUser(Guid userGuid) => _proxy.ChangeUserListAsync(Token, HttpMethod.Post, MivoVanApiProxyProfile.BlockedUsers, userGuid);

        public Task<BaseResponse> UnblockUser(Guid userGuid) => _proxy.ChangeUserListAsync(Token, HttpMethod.Delete, MivoVanApiProxyProfile.BlockedUsers, userGuid);

        public Task<SimpleUsersResponse> GetFavoriteUsers() => _proxy.GetUsersAsync(Token, MivoVanApiProxyProfile.FavoriteUsers);

        /// <summary>
        /// Adding a favourite is a POST and removing one is a DELETE, both on the favourite-users
        /// endpoint.
        /// </summary>
        public Task<BaseResponse> AddToFavorites(Guid userGuid) => _proxy.ChangeUserListAsync(Token, HttpMethod.Post, MivoVanApiProxyProfile.FavoriteUsers, userGuid);

        public Task<BaseResponse> RemoveFromFavorites(Guid userGuid) => _proxy.ChangeUserListAsync(Token, HttpMethod.Delete, MivoVanApiProxyProfile.FavoriteUsers, userGuid);

        /// <summary>
        /// Admirers come back as the same simple-user list as blocked users and favourites, read
        /// from their own endpoint.
        /// </summary>
        public Task<SimpleUsersResponse> GetAdmirers() => _proxy.GetUsersAsync(Token, MivoVanApiProxyProfile.Admirers);

        public Task<BaseResponse> ReportUser(Guid userGuid, ReportUserDto report) => _proxy.ReportUserAsync(Token, userGuid, report);

        /// <summary>
        /// Takes the token explicitly: the stored credentials are already gone when the account is
        /// deleted.
        /// </summary>
        public Task<BaseResponse> DeleteAccount(string accessToken) => _proxy.DeleteAccountAsync(accessToken);
    }
}
