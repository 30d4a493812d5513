/*
 * Code-behind that only loads the page's compiled XAML, adding no behaviour to MivoVanContentPage.
 */
using MivoVan.UserControls;
using Xamarin.Forms.Xaml;

namespace MivoVan.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BlockedUsersPage : MivoVanContentPage
    {
        public BlockedUsersPage()
        {
            InitializeComponent();
        }
    }
}
