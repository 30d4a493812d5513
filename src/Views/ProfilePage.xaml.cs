/*
 * Code-behind for a profile page. It keeps only the current platform's report and block toolbar
 * items, and clears the whole toolbar when a ProfileViewModel sends "HideBlockedProfile". On each
 * appearance it sets the title and awaits the bound view model's profile load.
 */
using System;
using System.Collections.Generic;
using MivoVan.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using CarouselView.FormsPlugin.Abstractions;
using MivoVan.UserControls;

namespace MivoVan.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProfilePage : MivoVanContentPage
	{
        readonly double _initialLeftMaring = -30;

		public ProfilePage()
		{
			InitializeComponent ();
            // Android keeps the Droid report and block items, iOS keeps only the iOS report item,
            // and any other platform makes construction throw.
            if (Device.RuntimePlatform == Device.Android)
            {
                this.ToolbarItems.Remove(IosReportMenuItem);
            } else if (Device.RuntimePlatform == Device.iOS)
            {
                this.ToolbarItems.Remove(DroidReportMenuItem);
                this.ToolbarItems.Remove(DroidBlockMenuItem);
            } else 
            {
                throw new ApplicationException(
                  "ProfilePage constructor. Platform must be iOS or Android");
            }

            // Any ProfileViewModel sender triggers this, not only the page's bound one.
            MessagingCenter.Subscribe<ProfileViewModel>(this, "HideBlockedProfile",
                          (model) =>
                          {
                              HideToolbarItems();
                          });

		}

        void HideToolbarItems()
        {
            this.ToolbarItems.Clear();
        }

        protected async override void OnAppearing()
        {
            this.Title = "Profile";
            base.OnAppearing();

            // If BindingContext is null or another type, no profile load happens.
            if (this.BindingContext is ProfileViewModel model)
            {
                await model.LoadProfileWithIndicatiorAsync();
            }
        }
	}
}
