/*
 * Login screen with a dark background image that stops the back button from leaving it until the
 * app reports a logged-in user.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MivoVan.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoginPage :UserControls.MivoVanContentPage
    {
	    public LoginPage ()
	    {
		    InitializeComponent ();
            BackgroundImage = "background_fire_dark.png";
            LoadTitleBar();
        }

        protected override bool OnBackButtonPressed()
        {
            if (!App.IsUserLoggedIn)
            {
                // Returning true marks the back press as handled, so the page stays open.
                return true;
            }
            return base.OnBackButtonPressed();
        }
    }
}
