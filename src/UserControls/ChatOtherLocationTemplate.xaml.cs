/*
 * Fills a chat cell for a shared location from its ChatMessage: a static Google Maps image centred
 * on the point, the time and date, and the sender's avatar. An avatar tap pushes the sender's
 * profile page through the app's navigation. One map tap handler opens the platform's map app at
 * once; another first offers opening it or copying the coordinates. Appearing and disappearing set
 * the message's IsVisible flag.
 */
#pragma warning disable 1591

using System;
using System.Globalization;
using MivoVan.Models;
using MivoVan.Models.Api.Profile;
using MivoVan.Services;
using Xamarin.Forms;

namespace MivoVan.UserControls {
    [global::Xamarin.Forms.Xaml.XamlCompilationAttribute(global::Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
    public partial class ChatOtherLocationTemplate : global::Xamarin.Forms.ViewCell {
        /// <summary>
        /// Set while OpenLocationInMapApp runs, so a call that arrives before the previous one has
        /// finished returns without opening anything.
        /// </summary>
        private bool _openInMapLock;

        public ChatOtherLocationTemplate() {
            InitializeComponent();
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            var chat = BindingContext as ChatMessage;
            // Cells are rebound as the list reuses them. A context that is not a ChatMessage
            // leaves the map, label and avatar as they were.
            if (chat == null)
                return;

            // InvariantCulture keeps a decimal point in the coordinates, so a latitude such as
            // 48.85 is not written 48,85. The position appears twice, as the map centre and as the
            // red marker, whose style and coordinates are joined by %7C, an encoded vertical bar.
            var url = string.Format(CultureInfo.InvariantCulture, "https://maps.googleapis.com/maps/api/staticmap?center={0},{1}&zoom=14&size=450x300&maptype=roadmap&format=PNG&markers=color:red%7C{2},{3}&key={4}",
                chat.Location.Latitude, chat.Location.Longitude, chat.Location.Latitude, chat.Location.Longitude, AppConfig.GoogleMapsApiKey);

            locImgChat.Source = url;


            lblDateTime.Text = chat.Time + " " + chat.Date;
            ProfileImage.Source = chat.User.ImageUrl;
        }

        async void ProfileImage_Tapped(object sender, System.EventArgs e)
        {
            // App.IsProfileLoading is shared by every cell, so a second tap on any avatar is
            // ignored until the push finishes. The finally block clears it on every path,
            // including the early return and a failure.
            if (App.IsProfileLoading) return;
            App.IsProfileLoading = true;
            App.NLogLogger.Info("{0} => Exiting {1}", "ChatOtherLocationTemplate", "ProfileImage_Tapped");

            try
            {
                var user = BindingContext as ChatMessage;
                if (user == null)
                    return;

                // The profile page gets the sender's UserId before a non-modal push. Any exception
                // while building or pushing it is logged with its message and not rethrown.
                var newpage = (Page)Activator.CreateInstance(typeof(MivoVan.Views.ProfilePage));
                newpage.BackgroundColor = Color.Transparent;

                var newViewModel = newpage.BindingContext as MivoVan.ViewModels.ProfileViewModel;
                newViewModel.UserGuid = user.User.UserId;

                var navigationMessageArgs = new MivoVan.Helpers.Messaging.NavigationPushMessageArgs()
                {
                    Page = newpage,
                    IsModal = false
                };

                await ((MivoVan.App)Xamarin.Forms.Application.Current).OnNavigationPush(navigationMessageArgs);
            }
            catch (Exception ex)
            {
                App.NLogLogger.Info("{0} => Exiting {1} with error: {2}", "ChatOtherLocationTemplate", "ProfileImage_Tapped", ex.Message);
            }
            finally
            {
                App.IsProfileLoading = false;
                App.NLogLogger.Info("{0} => Exiting {1}", "ChatOtherLocationTemplate", "ProfileImage_Tapped");
            }
        }

        async void OpenMap_Tapped(object sender, System.EventArgs e)
        {
            OpenLocationInMapApp();
        }

        async void Loc_Tapped(object sender, System.EventArgs e)
        {
            var options = new System.Collections.Generic.List<OptionsResult>();
            options.Add(OptionsResult.OpenInMaps);
            options.Add(OptionsResult.CopyLocation);
            options.Add(OptionsResult.Cancel);

            var selectedAnswer = await ModalDialogService.ShowOptionsDialog(options);

            switch (selectedAnswer)
            {
                case OptionsResult.OpenInMaps:
                    OpenLocationInMapApp();
                    break;

                case OptionsResult.CopyLocation:
                    ChatMessage chat;
                    if ((chat = this.BindingContext as ChatMessage) != null) { 
                        IClipboardService copyToClipboardService = DependencyService.Get<IClipboardService>();
                        // The clipboard gets latitude and longitude joined by a comma with
                        // invariant formatting, for example 48.85,2.35.
                        copyToClipboardService.CopyToClipboard(string.Format(CultureInfo.InvariantCulture, "{0},{1}", chat.Location.Latitude, chat.Location.Longitude));
                    }
                    break;
            }
        }

        void OpenLocationInMapApp()
        {
            if (_openInMapLock)
                return;
            _openInMapLock = true;

            try
            {
                var chat = BindingContext as ChatMessage;
                var location = string.Format(CultureInfo.InvariantCulture, "{0},{1}", chat.Location.Latitude, chat.Location.Longitude);

                string url = string.Empty;
                // iOS gets an Apple Maps link centred on the point with a Location label. Android
                // gets a geo URI whose query is the coordinates, so the system picks the map app.
                if (Device.RuntimePlatform == Device.iOS)
                {
                    url = string.Format("http://maps.apple.com/maps?ll={0}&q=Location", location);
                }
                else if (Device.RuntimePlatform == Device.Android)
                {
                    url = string.Format("geo:0,0?q={0}", location);
                }

                Device.OpenUri(new Uri(url));
            }
            finally
            {
                // Released in finally, so an exception from building or opening the URI does not
                // leave the lock set and block every later tap.
                _openInMapLock = false;
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            var chat = BindingContext as ChatMessage;
            if (chat == null)
                return;

            // The message's IsVisible follows whether the cell is on screen: true on appearing,
            // false on disappearing.
            chat.IsVisible = true;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            var chat = BindingContext as ChatMessage;
            if (chat == null)
                return;

            chat.IsVisible = false;
        }
    }
}
