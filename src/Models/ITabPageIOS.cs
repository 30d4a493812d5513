/*
 * Exposes a read-only title for a page shown as a tab.
 */
namespace MivoVan.Models
{
    public interface ITabPageIOS
    {
        string PageTitle { get; }
    }
}
