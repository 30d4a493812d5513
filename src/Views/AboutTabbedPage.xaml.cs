/*
 * Sets up a bottom-bar tabbed page whose bar theme comes from app-wide resources and whose
 * background is a fixed image.
 */
using BottomBar.XamarinForms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MivoVan.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AboutTabbedPage : BottomBarPage
    {
        public AboutTabbedPage()
        {
            InitializeComponent();
            // The "BarTheme" entry must exist in the application's resources and hold a
            // BarThemeTypes value, or this cast fails.
            BarTheme = (BarThemeTypes)Application.Current.Resources["BarTheme"];
            this.BackgroundImage = "background_fire.png";            
        }
        
        protected override void OnCurrentPageChanged()
        {
            base.OnCurrentPageChanged();
        }

    }
}
