/*
 * A resource dictionary whose entries are declared in its XAML, compiled ahead of time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MivoVan.Helpers.Resources
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BangrResources : ResourceDictionary
    {
        public BangrResources()
        {
            // Loads the XAML-declared resources into this dictionary; without this call it stays
            // empty.
            InitializeComponent();
        }
    }
}
