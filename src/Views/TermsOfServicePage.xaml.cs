/*
 * Terms-of-service page: the constructor builds the XAML layout and then calls LoadTitleBar, and
 * each time the page appears on Android it sets Title to PageTitle and clears Icon before the base
 * OnAppearing runs.
 */
using MivoVan.Models;
using MivoVan.Services;
using MivoVan.UserControls;
using MivoVan.ViewModels;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MivoVan.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TermsOfServicePage : MivoVanContentPage, ITabPageIOS
    {
        public String PageTitle { get { return "Terms"; } }
        protected override void OnAppearing()
        {
            // On other platforms Title and Icon are left unchanged here.
            if (Device.RuntimePlatform == Device.Android)
            {
                this.Title = PageTitle;
                this.Icon = null;
            }
            base.OnAppearing();
        }

        public TermsOfServicePage()
        {
            InitializeComponent();
            LoadTitleBar();
        }
    }
}
