/*
 * Holds a single Email string for the forgotten-password call.
 */
namespace MivoVan.Models.Api.Account 
{
    public class ForgotPasswordDto
    {
        public string Email { get; set; }
    }
}
