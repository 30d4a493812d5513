/*
 * Chat message content kinds: text, image or location, numbered 0 to 2.
 */
namespace MivoVan.Models.Api.Profile
{
    public enum ChatMessageType
    {
        Text = 0,
        Image = 1,
        Location = 2
    }
}
