/*
 * Sets up a compiled XAML sign-up page: builds its layout, applies a dark background image, then
 * loads the title bar.
 */
using MivoVan.UserControls;
using MivoVan.ViewModels;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MivoVan.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class SignUpPage : MivoVanContentPage
	{
		double _initalMarginLeft = -30;
		public SignUpPage()
		{
			InitializeComponent();

			BackgroundImage = "background_fire_dark.png";

			LoadTitleBar();
		}
	}
}
