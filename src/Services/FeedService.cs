/*
 * Passes the stored access token, plus the caller's arguments, straight to the feed API proxy and
 * returns its response unchanged. The credentials service and the proxy are both resolved from
 * DependencyService on every access. Text posts and photo posts share one proxy call and differ
 * only in item type and in whether a photo is passed.
 */
using MivoVan.Models.Api;
using MivoVan.Models.Api.Feed;
using MivoVan.Models.Api.Profile;
using Plugin.Media.Abstractions;
using System.Net.Http;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace MivoVan.Services
{
    public class FeedService
    {

        /// <summary>
        /// Read on each call, so a token stored after login is picked up without recreating this
        /// service.
        /// </summary>
        private ICredentialsService CredentialsService => DependencyService.Get<ICredentialsService>();
        private MivoVanApiProxyFeed _proxy => DependencyService.Get<MivoVanApiProxyFeed>();
        /// <summary>
        /// feedItemId is passed through as is, null included; the proxy decides what a missing id
        /// means.
        /// </summary>
        public async Task<FeedGetResponse> GetPageAsync(long? feedItemId)
        {
           return await this._proxy.FeedGetPageAsync(this.CredentialsService.AccessToken, feedItemId);
        }
        public async Task<FeedGetResponse> GetNewItemsAsync(long? feedItemId)
        {
            return await this._proxy.FeedGetNewItemsAsync(this.CredentialsService.AccessToken,feedItemId);
        }

        /// <summary>
        /// A text-only post: FeedItemType.Text, with null in the photo slot.
        /// </summary>
        public async Task<BaseResponse> PostAsync(string message)
        {
            var createFeedDto = new CreateFeedDto()
            {
                FeedItemType = FeedItemType.Text,
                Content = message
            };
            return await this._proxy.FeedUpdateAsync(this.CredentialsService.AccessToken, createFeedDto, null);
        }
        /// <summary>
        /// The same proxy call as PostAsync, but with FeedItemType.PhotoWithText and the photo
        /// attached.
        /// </summary>
        public async Task<BaseResponse> PostImageAsync(MediaFile photo, string message)
        {         
            var createFeedDto = new CreateFeedDto()
            {
                FeedItemType = FeedItemType.PhotoWithText,
                Content = message
            };
            return await this._proxy.FeedUpdateAsync(this.CredentialsService.AccessToken, createFeedDto, photo);
        }

        public async Task<BaseResponse> ReportFeedAsync(long reportedFeedId, ReportUserDto reportUserModel)
        {
            return await this._proxy.ReportFeedAsync(this.CredentialsService.AccessToken, reportedFeedId, reportUserModel); 
        }
        public async Task<BaseResponse> LikeUnlikeAsync(long feedId)
        {
            return await this._proxy.LikeUnlikeFeedAsync(this.CredentialsService.AccessToken, feedId); 
        }
    }
}
