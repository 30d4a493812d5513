/*
 * Shows a popup page of images that opens at a given index, binding its view to a model built from
 * those arguments and ignoring back-button presses.
 */
using Rg.Plugins.Popup.Pages;
using MivoVan.ViewModels;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MivoVan.UserControls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ImageGalleryModalDialog : PopupPage
    {
        public ImageGalleryModalDialog(List<string> images, int position)
        {
            InitializeComponent();

            // The view model receives the caller's image list and starting position unchanged.
            BindingContext = new ImageGalleryModalViewModel(images, position);
        }

        protected override bool OnBackButtonPressed()
        {
            // Return true - this will disable back button
            return true;
        }
    }
}
