/*
 * Builds a page from its compiled XAML, sets a dark background image, then loads the title bar.
 */
namespace MivoVan.Views {
    
    
    [global::Xamarin.Forms.Xaml.XamlCompilationAttribute(global::Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
    public partial class SystemConfigurationPage : global::MivoVan.UserControls.MivoVanContentPage {
        public SystemConfigurationPage() {
            // Creates the controls declared in the page's XAML before any other setup runs.
            InitializeComponent();
            base.BackgroundImage = "background_fire_dark.png";
            LoadTitleBar();
        }
    }
}
