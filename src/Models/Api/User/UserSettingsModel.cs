/*
 * User settings holding the shout-out state, the email and the password-change fields.
 * UserSettingsResponse wraps one of these.
 */
namespace MivoVan.Models.Api.User
{
    public class UserSettingsModel
    {
        public bool ShoutOutEnabled { get; set; }
        public string Email { get; set; }

        public string OldPassword { get; set; }
        public string NewPassword { get; set; }
    }

    public class UserSettingsResponse:BaseResponse
    {
        public UserSettingsModel Settings { get; set; }
    }
}
