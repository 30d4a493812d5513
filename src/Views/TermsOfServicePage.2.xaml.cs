using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using MivoVan.Models;

namespace MivoVan.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TermsOfServicePage : UserControls.MivoVanContentPage, ITabPageIOS
    {
    }
}
