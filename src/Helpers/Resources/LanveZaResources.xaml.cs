namespace MivoVan.Helpers.Resources {
    
    
    /// <summary>
    ///LanveZaResources
    /// </summary>
    [global::Xamarin.Forms.Xaml.XamlCompilationAttribute(global::Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
    public partial class LanveZaResources : global::Xamarin.Forms.ResourceDictionary {
        public LanveZaResources() {
            // Loads the entries declared in LanveZaResources.xaml; without this call the
            // dictionary stays empty.
            this.InitializeComponent();
        }
    }
}
