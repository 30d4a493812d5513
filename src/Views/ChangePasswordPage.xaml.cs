/*
 * Constructs a Xamarin.Forms page by building its XAML layout first, then setting a fire
 * background image and loading a title bar.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MivoVan.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ChangePasswordPage : UserControls.MivoVanContentPage
    {
        public ChangePasswordPage ()
        {
            InitializeComponent ();

            BackgroundImage = "background_fire_dark.png";

            LoadTitleBar();
        }
    }
}
