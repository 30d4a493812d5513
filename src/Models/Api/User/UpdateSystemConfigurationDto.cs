/*
 * Carries the single ShoutOut setting for an update.
 */
namespace MivoVan.Models.Api.User
{
    public class UpdateSystemConfigurationDto
    {
        public bool ShoutOut { get; set; }
    }
}
