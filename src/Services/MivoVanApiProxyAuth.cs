/*
 * Makes the account calls: login, registration and password reset, none of which sends a bearer
 * token. Each public method wraps a private one in SafeRunner.SafeApiRun. Login posts a
 * form-encoded password grant to the token endpoint; the other two post the request object as
 * JSON. A failed call becomes a response object: the error body is deserialized when present,
 * otherwise UnknownErrorResponse is used.
 */
using System;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using MivoVan.Models.Api;
using MivoVan.Models.Api.Account;
using MivoVan.Helpers;

namespace MivoVan.Services
{
    public class MivoVanApiProxyAuth : MivoVanApiProxyBase
    {
		private async Task<UserLoginResponse> LoginInternalAsync(UserLoginRequest data)
		{
			var response = new UserLoginResponse();

			using (var hc = GetHttpClient())
			{
				// Null credentials become empty strings and are percent-escaped, so "a b&c" is
				// sent as "a%20b%26c" and cannot break the form fields.
				var httpContent = new StringContent($"username={Uri.EscapeDataString(data.Username ?? string.Empty)}&password={Uri.EscapeDataString(data.Password ?? string.Empty)}&grant_type=password",
													Encoding.UTF8,
													"application/x-www-form-urlencoded");

				var httpResponse = await hc.PostAsync(EndpointApiToken, httpContent);
				response.IsSuccess = httpResponse.IsSuccessStatusCode;

				if (response.IsSuccess)
				{
					var responseContent = await ReadContent(httpResponse);
					response.TokenLoginResponse = JsonConvert.DeserializeObject<TokenLoginResponse>(responseContent);
				}
				else
				{
					// Only a 400 response has its body read. Any other failure status replaces the
					// whole response with the generic unknown-error object.
					if (httpResponse.StatusCode == System.Net.HttpStatusCode.BadRequest)
					{
						var responseJson = await ReadContent(httpResponse);

						var baseResponse = !string.IsNullOrEmpty(responseJson) ? JsonConvert.DeserializeObject<BaseResponse>(responseJson)
							: BaseResponse.UnknownErrorResponse<BaseResponse>();
						// Only the error fields are copied across, so IsSuccess keeps the false
						// set from the status code.
						response.Message = baseResponse.Message;
						response.ModelState = baseResponse.ModelState;
						response.ErrorDescription = baseResponse.ErrorDescription;
					}
					else
					{
						response = BaseResponse.UnknownErrorResponse<UserLoginResponse>();
					}
				}
			}
			return response;
		}

		public async Task<UserLoginResponse> LoginAsync(UserLoginRequest data)
		{
			return await SafeRunner.SafeApiRun(() => { return LoginInternalAsync(data); });
		}


		private async Task<UserRegisterResponse> RegisterInternalAsync(UserRegisterRequest data)
		{
			UserRegisterResponse response;
			using (var hc = GetHttpClient())
			{
				string json = JsonConvert.SerializeObject(data);

				var httpResponse = await hc.PostAsync(EndpointRegister, new StringContent(json, Encoding.UTF8, "application/json"));

				// A successful registration ignores the response body and reports only success.
				if (httpResponse.IsSuccessStatusCode)
				{
					response = new UserRegisterResponse() { IsSuccess = true };
				}
				else
				{
					var responseJson = await ReadContent(httpResponse);
					// The error body is deserialized as the full response type. IsSuccess is then
					// forced to false, because the body may not set it.
					response = !string.IsNullOrEmpty(responseJson) ? JsonConvert.DeserializeObject<UserRegisterResponse>(responseJson)
						: BaseResponse.UnknownErrorResponse<UserRegisterResponse>();
					response.IsSuccess = false;
				}
			}
			return response;
		}
		public async Task<BaseResponse> RestartPasswordAsync(ForgotPasswordDto data)
		{
			return await SafeRunner.SafeApiRun(() => { return this.RestartPasswordInternalAsync(data); });
		}

		private async Task<BaseResponse> RestartPasswordInternalAsync(ForgotPasswordDto data)
		{
			BaseResponse response;
			using (var hc = GetHttpClient())
			{
				string json = JsonConvert.SerializeObject(data);

				var httpResponse = await hc.PostAsync(EndpointForgotPassword, new StringContent(json, Encoding.UTF8, "application/json"));

				if (httpResponse.IsSuccessStatusCode)
				{
					// Success is reported with a UserRegisterResponse; the method returns it as a
					// BaseResponse.
					response = new UserRegisterResponse() { IsSuccess = true };
				}
				else
				{
					var responseJson = await ReadContent(httpResponse);
					response = !string.IsNullOrEmpty(responseJson) ? JsonConvert.DeserializeObject<BaseResponse>(responseJson)
						: BaseResponse.UnknownErrorResponse<BaseResponse>();
					response.IsSuccess = false;
				}
			}
			return response;
		}

		public async Task<UserRegisterResponse> RegisterAsync(UserRegisterRequest data)
		{
			return await SafeRunner.SafeApiRun(() => { return RegisterInternalAsync(data); });
		}  
	}
}
