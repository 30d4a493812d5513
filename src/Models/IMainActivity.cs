/*
 * Lets shared code set an Android activity's icon bitmap, title and subtitle.
 */
using Android.Graphics;

namespace MivoVan.Models
{
    public interface IMainActivity
    {
        void SetIcon(Bitmap bitmap);

        void SetTitle(string title);

        void SetSubtitle(string subtitle);
    }
}
