/*
 * Page deriving from MivoVanContentPage whose constructor only loads its XAML layout.
 */
using MivoVan.UserControls;
using MivoVan.ViewModels;
using Xamarin.Forms;

namespace MivoVan.Views
{
    public sealed partial class ReportUserPage : MivoVanContentPage
    {
        public ReportUserPage()
        {
            // Must run before any XAML-named element is used.
            InitializeComponent();
        }
    }
}
