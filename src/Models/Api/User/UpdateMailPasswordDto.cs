/*
 * Carries an email and a password together for one update call.
 */
namespace MivoVan.Models.Api.User
{
    public class UpdateMailPasswordDto
    {
        public string Email { get; set; }
        public string Password { get; set; }
    }
}
