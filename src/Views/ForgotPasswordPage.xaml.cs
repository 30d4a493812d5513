/*
 * Sets the page's background image and title bar on construction, and ignores the back button
 * while no user is logged in.
 */
using MivoVan.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MivoVan.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ForgotPasswordPage : UserControls.MivoVanContentPage
    {
        double _initalMarginLeft = -30;

        public ForgotPasswordPage()
        {
            InitializeComponent();

            this.BackgroundImage = "background_fire_dark.png";
            this.LoadTitleBar();
        }

        protected override bool OnBackButtonPressed()
        {
            if (!App.IsUserLoggedIn)
            {
                // Returning true tells Xamarin.Forms the back press was handled, so no back
                // navigation happens.
                return true;
            }
            else
            {
                return base.OnBackButtonPressed();
            }
        }
    }
}
