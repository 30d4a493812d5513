/*
 * Grid control that copies a HomePageUserViewModel's user name, image, online flag and view
 * command into its named child elements whenever its binding context changes.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using MivoVan.ViewModels;

namespace MivoVan.UserControls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HomePageUser : Grid
    {
        public HomePageUser()
        {
            InitializeComponent();
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            // Any other context type, or a null User, leaves the children showing whatever values
            // they had before.
            var viewModel = BindingContext as HomePageUserViewModel;
            if (viewModel != null && viewModel.User != null)
            {
                ProfileName.Text = viewModel.User.UserName;
                ProfileImage.Source = viewModel.User.ImageUrl;
                ProfileOnline.IsVisible = viewModel.User.Online;
                tapGesture.Command = viewModel.ViewUserCommand;
            }
        }
    }
}
