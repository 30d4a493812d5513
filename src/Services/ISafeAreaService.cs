/*
 * Returns the device's safe-area inset as a single integer.
 */
namespace MivoVan.Services
{
    public interface ISafeAreaService
    {
        int GetSafeAreaInsets();
    }
}
