/*
 * List cell whose layout and bindings are all defined in its XAML markup.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using static FFImageLoading.Forms.CachedImage;

namespace MivoVan.UserControls
{
    public partial class AdTemplate : ViewCell
    {
        public AdTemplate()
        {
            InitializeComponent();
        }
    }
}
