/*
 * Welcome page with a background image that, each time it appears, hides the navigation bar and
 * pads its top by the device's safe-area inset.
 */
using Xamarin.Forms;
using MivoVan.Services;
using Xamarin.Forms.Xaml;
using MivoVan;

namespace MivoVan.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WelcomePage : UserControls.MivoVanContentPage
    {
        public WelcomePage()
        {
            InitializeComponent();
            BackgroundImage = "background_welcome.png";          
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            NavigationPage.SetHasNavigationBar(this, false);

            // With no ISafeAreaService registered, this falls back to 0, so no top padding is
            // added.
            int safeArea = DependencyService.Get<ISafeAreaService>()?.GetSafeAreaInsets() ?? 0;
            Padding = new Thickness(0, safeArea, 0, 0);
            }
    }

}
