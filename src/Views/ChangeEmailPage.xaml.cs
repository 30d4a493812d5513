using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using MivoVan.UserControls;

namespace MivoVan.Views
{
	[global::Xamarin.Forms.Xaml.XamlCompilationAttribute(global::Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
	public partial class ChangeEmailPage : MivoVanContentPage
	{
		
		public ChangeEmailPage ()
		{
			this.InitializeComponent ();
			BackgroundImage = "background_fire_dark.png";
			LoadTitleBar ();
		}
	}
}
