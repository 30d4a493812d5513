/*
 * Handles account calls through the auth API proxy, which is resolved from DependencyService on
 * each access. Login sends the username and password. On success it stores the credentials, access
 * token, user id and subscription details through the credentials service. Login and SignUp
 * convert any exception into a failed response carrying the exception message, while
 * RefreshPassword lets exceptions propagate.
 */
using System;
using System.Threading.Tasks;
using MivoVan.Models.Api;
using MivoVan.Models.Api.Account;
using Xamarin.Forms;

namespace MivoVan.Services
{
    public class UserLoginService : IUserLoginService
    {
		/// <summary>
		/// An expression-bodied property, so the proxy is fetched from DependencyService on every
		/// use.
		/// </summary>
		private MivoVanApiProxyAuth _proxy => DependencyService.Get<MivoVanApiProxyAuth>();

		public ICredentialsService CredentialsService => DependencyService.Get<ICredentialsService>();

		public async Task<UserLoginResponse> Login(string username, string password)
        {
            try
            {
                var request = new UserLoginRequest
                {
                    Username = username,
                    Password = password,
                };

                var response = await _proxy.LoginAsync(request);

                // Only successful logins are stored. A failed response is returned unchanged and
                // leaves the saved credentials as they were.
                if (response.IsSuccess)
                {
					CredentialsService.SaveCredentials(username, password, response.TokenLoginResponse.AccessToken, response.TokenLoginResponse.UserId,
					    response.TokenLoginResponse.SubscriptionEndsDateTime, response.TokenLoginResponse.SubscriptionProductId);
                }

                return response;
            }
            catch (Exception e)
            {
                // Network or proxy exceptions become a failed response, so callers only need to
                // check IsSuccess.
                return new UserLoginResponse()
                {
                    IsSuccess = false,
                    Message = e.Message
                };
            }
        }

		/// <summary>
		/// There is no try/catch here, so the caller must handle proxy exceptions.
		/// </summary>
		public async Task<BaseResponse> RefreshPassword(ForgotPasswordDto dto)
        {
            return await _proxy.RestartPasswordAsync(dto);
        }

		/// <summary>
		/// Validation, including the password confirmation match, is left to the API. A failure
		/// comes back in the response.
		/// </summary>
		public async Task<UserRegisterResponse> SignUp(string email, string username, string password, string confirmPassword)
        {
            try
            {
                var request = new UserRegisterRequest
                {
                    Email = email,
                    Username = username,
                    Password = password,
                    ConfirmPassword = confirmPassword
                };

                return await _proxy.RegisterAsync(request);
            }
            catch (Exception e)
            {
                return new UserRegisterResponse
                {
                    IsSuccess = false,
                    Message = e.Message
                };
            }
        }
    }
}
