/*
 * Code-behind for a compiled XAML page built on MivoVanContentPage; it loads its markup and passes
 * appearance handling to the base page.
 */
using MivoVan.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MivoVan.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public sealed partial class ShoutOutPage : MivoVan.UserControls.MivoVanContentPage
    {
        public ShoutOutPage()
        {
            // Creates the controls declared in the XAML, which cannot be used until this runs.
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
        }
    }
}
