/*
 * Calls the user API with the current access token, which is read from the credentials service at
 * call time, so the latest token is always sent. Lists are paged with take and skip. Only
 * GetFlashWhoViewedMe and GetFlashNewUsers catch exceptions and return a failed
 * SimpleUsersResponse; the other methods let proxy exceptions reach the caller.
 */
using MivoVan.Models.Api;
using MivoVan.Models.Api.User;
using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace MivoVan.Services
{
    public class UserService
    {
        private ICredentialsService CredentialsService => DependencyService.Get<ICredentialsService>();
        private MivoVanApiProxyUser _proxy => DependencyService.Get<MivoVanApiProxyUser>();

		/// <summary>
		/// Paging: take is the page size and skip is the number of users already fetched. With the
		/// defaults, the second page is take 20, skip 20. Filters and distanceInMeters are passed
		/// through unchanged.
		/// </summary>
		public async Task<HomeScreenUsersResponse> GetHomeScreenUsers(int distanceInMeters, UsersFilterModel filters, int take = 20, int skip = 0,
		    [CallerMemberName] string callerName = null)
        {
            return await _proxy.HomeScreenUsersGetAsync(
				CredentialsService.AccessToken, 
				distanceInMeters, 
				take,
				skip,
				filters);
        }

		/// <summary>
		/// Uses the same take/skip paging as GetHomeScreenUsers. An exception becomes a failed
		/// response carrying its message.
		/// </summary>
		public async Task<SimpleUsersResponse> GetFlashWhoViewedMe(int take = 20, int skip = 0)
		{
			try
			{
				return await _proxy.UserGetWhoViewedMeAsync(
					CredentialsService.AccessToken, 
					take,
					skip);
			}
            catch(Exception e)
            {
                return new SimpleUsersResponse()
                {
                    IsSuccess = false,
                    Message = e.Message
                };
            }
		}

		/// <summary>
		/// Same paging and error handling as GetFlashWhoViewedMe.
		/// </summary>
		public async Task<SimpleUsersResponse> GetFlashNewUsers(int take = 20, int skip = 0)
		{
            try
            {
                return await _proxy.UserGetNewUsersAsync(
                    CredentialsService.AccessToken,
                    take,
                    skip);
            }
            catch (Exception e)
            {
				return new SimpleUsersResponse()
				{
					IsSuccess = false,
					Message = e.Message
				};
            }
		}

        /// <summary>
        /// Fetches a single user by GUID. Exceptions propagate to the caller.
        /// </summary>
        public async Task<SimpleUserResponse> GetUser(Guid userGuid)
        {
            return await _proxy.UserGetAsync(CredentialsService.AccessToken, userGuid);
        }

		public async Task<UserSettingsResponse> GetUserSettings()
        {
            return await _proxy.GetUserSettingsAsync(CredentialsService.AccessToken);
        }

		/// <summary>
		/// The settings model is sent as given, and the API's BaseResponse reports the outcome.
		/// </summary>
		public async Task<BaseResponse> SaveUserSettings(UserSettingsModel model)
        {
            return await _proxy.SaveUserSettingsAsync(CredentialsService.AccessToken, model);
        }

		public async Task<BaseResponse> UpdateSystemConfiguratin(UpdateSystemConfigurationDto model)
        {
            return await _proxy.UpdateSystemConfigurationAsync(CredentialsService.AccessToken, model);
        }
        
		public async Task<BaseResponse> UpdatePassword(UpdatePasswordDto model)
		{
			return await _proxy.UpdatePasswordAsync(CredentialsService.AccessToken, model);
		}

        /// <summary>
        /// Exceptions propagate. Success or failure is reported in the returned BaseResponse.
        /// </summary>
        public async Task<BaseResponse> UpdateEmail(UpdateMailPasswordDto model)
        {
            return await _proxy.UpdateEmailAsync(CredentialsService.AccessToken, model);
        }
	}
}
