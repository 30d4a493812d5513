/*
 * Entry with a settable Padding that defaults to 50, 20, 50, 0.
 */
using Xamarin.Forms;

namespace MivoVan.UserControls
{
    public class MivoVanEntry : Entry
    {
        public Thickness Padding { get; set; } = new Thickness(50, 20, 50, 0);
    }
}
