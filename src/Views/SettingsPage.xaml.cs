/*
 * Builds the settings page from its compiled XAML, then sets a dark background image and loads the
 * title bar.
 */
using MivoVan.UserControls;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MivoVan.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SettingsPage : MivoVanContentPage
    {
        public SettingsPage()
        {
            // Runs first so the XAML-defined content exists before the page is customized.
            InitializeComponent();

            this.BackgroundImage = "background_fire_dark.png";

            this.LoadTitleBar();

        }
    }
}
