using MivoVan.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MivoVan.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FaqPage: MivoVan.UserControls.MivoVanContentPage, ITabPageIOS
    {
        public FaqPage()
        {
            InitializeComponent();
        }

        public string PageTitle => "FAQ";

        protected override void OnAppearing()
        {
            // Android only; other platforms keep their existing title and icon.
            if(Device.RuntimePlatform == "Android")
            {
                Title = PageTitle;
                // Runs on every appearance, discarding any icon set meanwhile.
                Icon = null;
            }

            base.OnAppearing();
        }
    }
}
