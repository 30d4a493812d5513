/*
 * Feed item kinds numbered in steps of ten, with zero marking an invalid type.
 */
namespace MivoVan.Models.Api.Feed
{
    public enum FeedItemType
    {
        InvalidType = 0,
        ProfilePhoto = 10,
        NewUserRegistration = 20,
        Text = 30,
        PhotoWithText = 40,
    }
}
