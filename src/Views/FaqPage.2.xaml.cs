using MivoVan.Helpers;
using MivoVan.Models;
using MivoVan.UserControls;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MivoVan.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FaqPage : MivoVanContentPage, ITabPageIOS
    {
        #region Constructor

        public FaqPage()
        {
            // Builds the compiled XAML layout; named elements stay null until this runs.
            InitializeComponent();
        }

        #endregion
    }
}
