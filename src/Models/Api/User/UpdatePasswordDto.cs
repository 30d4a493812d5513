/*
 * Carries the old and the new password for a password change.
 */
namespace MivoVan.Models.Api.User
{
    public class UpdatePasswordDto
    {
        public string OldPassword { get; set; }
        public string NewPassword { get; set; }
    }
}
