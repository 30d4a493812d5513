/*
 * Marks a model as having a settable string identifier.
 */
namespace MivoVan.Models
{
    public interface IEntity
    {
        string Id { get; set; }
    }
}
