/*
 * Contract for showing a text message as a toast; Toaster implements it on Android.
 */
namespace MivoVan.Models
{
    public interface IToast
    {
        void SendToast(string message);
    }
}
