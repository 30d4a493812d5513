/*
 * Sets up a master-detail shell whose detail area is a navigation stack rooted at the main tabbed
 * page, and passes the page's appearing and disappearing events on to the bound view model.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using FFImageLoading.Forms;
using FFImageLoading.Transformations;
using MivoVan.ViewModels;
namespace MivoVan.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MasterHomePage : MasterDetailPage
    {
        public MasterHomePage()
        {
            InitializeComponent();

            Detail = new NavigationPage(new MainTabbedPage()) { BackgroundColor = Color.Transparent };
            
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();
            // A null BindingContext skips the call, but a context that is not a BaseViewModel
            // makes this cast throw.
            var vm = (BaseViewModel)BindingContext;
            if (vm != null)
            {
                vm.OnAppearing();
            }
        }
        
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            var vm = (BaseViewModel)BindingContext;
            if (vm != null)
            {
                vm.OnDisappearing();
            }
        }


       
    }
}
