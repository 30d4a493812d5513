/*
 * A base page that, on appearing, pushes its icon or its title into the current activity through
 * the IMainActivity interface. It also forwards appearing and disappearing to the binding context
 * when that is a BaseViewModel. A set Icon is loaded into a bitmap and passed to the activity.
 * Otherwise the page Title is moved into a saved field, cleared on the page, and passed to
 * SetTitle. Each activity call is skipped when the current activity does not implement
 * IMainActivity.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;


namespace MivoVan.UserControls
{
    public class MivoVanContentPage : ContentPage
    {

        public MivoVanContentPage()
        {
            // Pages on every platform except iOS get a transparent background.
            if (Device.RuntimePlatform != Device.iOS)
            {
                this.BackgroundColor = Color.Transparent;
            }
        }
        public string MyBackgroundImageSource { get; set; }
        /// <summary>
        /// After the first LoadTitleBar, Title is "", so later calls skip the copy and reuse this
        /// saved value. If Title was never non-empty, it stays null.
        /// </summary>
        string _savedTitle;

        protected void SetToolBarSubtitle(string subtitle)
        {
            GetCurrentActivity()?.SetSubtitle(subtitle);
        }

        private MivoVan.Models.IMainActivity GetCurrentActivity()
        {
            if (Plugin.CurrentActivity.CrossCurrentActivity.Current.Activity is MivoVan.Models.IMainActivity iActivity)
            {
                return iActivity;
            }
            return null;
        }

        /// <summary>
        /// Because this is async void, OnAppearing cannot await it, and the view model's
        /// OnAppearing may run before the icon bitmap has loaded.
        /// </summary>
        protected virtual async void LoadTitleBar()
        {
            if (Icon != null)
            {
                FileImageSourceHandler handler = new FileImageSourceHandler();
                var bitmap = await handler.LoadImageAsync(ImageSource.FromFile(Icon), Forms.Context);
                GetCurrentActivity()?.SetIcon(bitmap);
            }
            else
            {
                if (!String.IsNullOrEmpty(Title))
                {
                    _savedTitle = Title;
                    Title = "";
                }
                GetCurrentActivity()?.SetTitle(_savedTitle);
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // The title bar is set before the view model is notified.
            LoadTitleBar();
            (this.BindingContext as ViewModels.BaseViewModel)?.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            (this.BindingContext as ViewModels.BaseViewModel)?.OnDisappearing();
        }
    }
}
