/*
 * Outcome of a dialog; Ok is 0 and so is the default value.
 */
namespace MivoVan.Models
{
    public enum DialogResult
    {
        Ok,
        Cancel
    }
}
