/*
 * Choices an options menu can return; Cancel is 0 and so is the default.
 */
namespace MivoVan.Models
{
    public enum OptionsResult
    {
        Cancel,
        MakeProfilePhoto,
        DeletePhoto,
        CopyText,
        OpenInMaps,
        CopyLocation,
        BlockUser,
        ReportUser,
        DeleteConversation
    }
}
