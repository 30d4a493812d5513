using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MivoVan.Helpers.Resources
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MivoVanResources : ResourceDictionary
    {
        public MivoVanResources()
        {
            // Loads the XAML entries; without it the dictionary stays empty.
            InitializeComponent();
        }
    }
}
