using Rg.Plugins.Popup.Pages;
using Xamarin.Forms.Xaml;

namespace MivoVan.UserControls
{
    /// <summary>
    /// The app's message and question popup. Its BindingContext is a MivoVanModalDialogViewModel,
    /// which closes it through its button commands.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MivoVanModalDialog : PopupPage
    {
        public MivoVanModalDialog()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The back button does not close the dialog; only its buttons do, so a result is always
        /// reported.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            return true;
        }
    }
}
