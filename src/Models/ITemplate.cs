/*
 * Tags an object with a template kind, Users or Ad, and an index.
 */
namespace MivoVan.Models
{
    public enum TempletEnum
    {
        Users,
        Ad
    }

    public interface ITemplate
    {
        TempletEnum Type { get; set; }

        int Index { get; set; }

    }
}
