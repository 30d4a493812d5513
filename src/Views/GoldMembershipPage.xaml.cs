using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using MivoVan.UserControls;
using MivoVan.ViewModels;

namespace MivoVan.Views
{
    /// <summary>
    /// Page to show the Gold membership image page.
    /// </summary>
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class GoldMembershipPage : MivoVanContentPage
    {
        /// <summary>
        /// Milliseconds, passed to FadeTo.
        /// </summary>
        private const int ANIMATION_TIME = 500;
        
		public GoldMembershipPage ()
		{
			InitializeComponent();
		}

        /// <summary>
        /// A tap during a fade leaves an image unchanged, because its opacity is between 0 and 1,
        /// so taps only toggle once both fades end.
        /// </summary>
        private void OnTapGestureRecognizerTapped(object sender, EventArgs e)
        {
            // Check which image is visible, fade to the other image
            if (ImageGold1.Opacity == 1)
            {
                // FadeTo is not awaited, so both images fade together as a crossfade.
                ImageGold1.FadeTo(0.0, ANIMATION_TIME);
            }
            else if (ImageGold1.Opacity == 0)
            {
                ImageGold1.FadeTo(1.0, ANIMATION_TIME);
            }

            // Second image
            if (ImageGold2.Opacity == 1)
            {
                ImageGold2.FadeTo(0.0, ANIMATION_TIME);
            }
            else if (ImageGold2.Opacity == 0)
            {
                ImageGold2.FadeTo(1.0, ANIMATION_TIME);
            }
        }

        private void OnImageGold1SizeChanged(object sender, EventArgs e)
        {
            // Fix coming from the OnDidAppear to the content page
            if (ImageGold1.Height < 1)
            {
                // Height is -1 before layout, so returning here keeps ImageContainer from getting
                // a zero or negative HeightRequest.
                return;
            }
            
            // Set the height so the button is on top of the image according to the
            // image height.
            ImageContainer.HeightRequest = ImageGold1.Height;
        }
	}
}
