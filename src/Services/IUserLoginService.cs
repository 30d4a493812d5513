/*
 * Awaitable account calls for login, sign-up and password reset, each returning an API response
 * object; sign-up takes the password twice for confirmation.
 */
using MivoVan.Helpers;
using MivoVan.Models.Api;
using MivoVan.Models.Api.Account;
using System.Threading.Tasks;

namespace MivoVan.Services
{
    public interface IUserLoginService
    {
        Task<BaseResponse> RefreshPassword(ForgotPasswordDto dto);

        Task<UserLoginResponse> Login(string username, string password);

        Task<UserRegisterResponse> SignUp(string email, string username, string password, string confirmPassword);


    }
}
