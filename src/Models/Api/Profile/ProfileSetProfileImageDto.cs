/*
 * Carries the URL of the image to set as the profile image.
 */
namespace MivoVan.Models.Api.Profile
{
    public class ProfileSetProfileImageDto
    {
        public string ImageUrl { get; set; }
    }
}
