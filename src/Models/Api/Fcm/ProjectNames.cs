/*
 * Names three projects as enum values 0, 1 and 2.
 */
namespace MivoVan.Models.Api.Fcm
{
    public enum ProjectNames
    {
        MivoVan,
        LanveZa,
        Bangr
    }
}
