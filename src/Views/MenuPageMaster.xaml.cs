/*
 * Code-behind for a Xamarin.Forms page whose layout and controls are declared in its XAML.
 */
using MivoVan.ViewModels;
using Xamarin.Forms;

namespace MivoVan.Views
{
    public partial class MenuPageMaster : ContentPage
    {
        public MenuPageMaster()
        {
            // Builds the XAML-declared controls; named elements are usable only after this call.
            InitializeComponent();
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();
        }
    }
}
