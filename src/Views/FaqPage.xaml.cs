/*
 * A tab page that, each time it appears on Android only, sets its title to "FAQ" and clears its
 * icon before running the base page's appearing logic.
 */
using MivoVan.Helpers;
using MivoVan.Models;
using MivoVan.UserControls;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MivoVan.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FaqPage: MivoVan.UserControls.MivoVanContentPage, ITabPageIOS
    {
        #region Constructor

        public FaqPage()
        {
            InitializeComponent();
        }

        #endregion

        public string PageTitle => "FAQ";

        protected override void OnAppearing()
        {
            // On other platforms the title and icon stay as the XAML or tab host set them.
            if(Device.RuntimePlatform == "Android")
            {
                Title = PageTitle;
                Icon = null;
            }

            base.OnAppearing();
        }
    }
}
