/*
 * Copies text to the Android system clipboard, using the current activity to obtain the clipboard
 * system service.
 */
using Android.Content;
using MivoVan.Services;
using Plugin.CurrentActivity;

[assembly: Xamarin.Forms.Dependency(typeof(MivoVan.Droid.Services.ClipboardService))]
namespace MivoVan.Droid.Services
{
    public class ClipboardService : IClipboardService
    {
        public void CopyToClipboard(string text)
        {
            // The activity comes from the CurrentActivity plugin, so it must be set when this is
            // called.
            var clipboardManager = (ClipboardManager)CrossCurrentActivity.Current.Activity.GetSystemService(Context.ClipboardService);

            clipboardManager.Text = text;
            
        }

    }
}
