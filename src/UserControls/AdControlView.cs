/*
 * Empty Xamarin.Forms view with no members beyond a parameterless constructor.
 */
using Xamarin.Forms;

namespace MivoVan.UserControls
{
    public class AdControlView : View
    {
        public AdControlView()
        {
        }
    }
}
