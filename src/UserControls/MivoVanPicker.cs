/*
 * Picker subclass with an empty constructor and no behaviour of its own.
 */
using Xamarin.Forms;

namespace MivoVan.UserControls
{
    public class MivoVanPicker : Picker
    {
        public MivoVanPicker()
        {
        }
    }
}
