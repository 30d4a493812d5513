/*
 * Builds the profile edit page and keeps its skip toolbar button only when the caller asks for it.
 */
#pragma warning disable 1591

namespace MivoVan.Views {
	[global::Xamarin.Forms.Xaml.XamlCompilation(global::Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
	public partial class ProfileEditPage : global::MivoVan.UserControls.MivoVanContentPage {
		
		private bool _showSkip;
		
		public ProfileEditPage()
		{
			this.InitializeComponent();
			this.LoadTitleBar();
			// _showSkip is still false here, so this constructor always removes the skip button.
			if (!_showSkip)
			{
				this.ToolbarItems.Remove(SkipButton);
			}
		}
		
		public ProfileEditPage(bool showSkip)
		{
			// This is set before the check below, so the caller's choice decides whether the
			// button stays.
			this._showSkip = showSkip;
			this.InitializeComponent();
			this.LoadTitleBar();
			if (!_showSkip)
			{
				this.ToolbarItems.Remove(SkipButton);
			}
		}
	}
}
