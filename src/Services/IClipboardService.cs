/*
 * Contract for copying a text string to the platform clipboard.
 */
namespace MivoVan.Services
{
    public interface IClipboardService
    {
        void CopyToClipboard(string text);
    }
}
