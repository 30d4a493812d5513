/*
 * Contract for closing the running application from shared code.
 */
namespace MivoVan.Services
{
    public interface ICloseApplicationService
    {
        void CloseApplication();
    }
}
