/*
 * Builds the page from its compiled XAML on construction, then calls LoadTitleBar once those
 * elements exist.
 */
#pragma warning disable CS1591
namespace MivoVan.Views {
    
    
    [global::Xamarin.Forms.Xaml.XamlCompilationAttribute(global::Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
    public partial class FilterPage : global::MivoVan.UserControls.MivoVanContentPage {
        
        public FilterPage() {
            this.InitializeComponent();
            LoadTitleBar();
        }
    }
}
#pragma warning restore CS1591
