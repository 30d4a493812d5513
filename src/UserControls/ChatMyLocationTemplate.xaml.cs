/*
 * A chat list cell for a message that carries a location. Each time it is bound to a message, it
 * shows a Google static map of the point and the message's time and date. Tapping the map opens a
 * menu to open the point in the platform's map app or to copy its coordinates. The cell also sets
 * the message's IsVisible flag as the cell appears or disappears.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using MivoVan.Models;
using MivoVan.Services;
using MivoVan.Models.Api.Profile;
using System.Collections.Generic;
using System.Globalization;

namespace MivoVan.UserControls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ChatMyLocationTemplate : ViewCell
    {
        /// <summary>
        /// Set while a map URI is being opened so that repeated calls return at once. It is cleared
        /// in a finally block, so an exception from OpenUri does not block later taps.
        /// </summary>
        bool _openInMapLock = false;

        public ChatMyLocationTemplate()
        {
            InitializeComponent();
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            // A null or non-ChatMessage context returns early and leaves the image and label as
            // they were.
            ChatMessage item = BindingContext as ChatMessage;
            if (item == null)
                return;

            // Latitude and longitude each appear twice: once to center the map and once for the
            // red marker, which is "%7C" (an encoded "|") followed by the point. The URL is
            // rebuilt on every rebind, because cells are reused for other messages. The invariant
            // culture keeps the decimal point, whatever the device's locale.
            string url = string.Format(CultureInfo.InvariantCulture, "https://maps.googleapis.com/maps/api/staticmap?center={0},{1}&zoom=14&size=450x300&maptype=roadmap&format=PNG&markers=color:red%7C{2},{3}&key={4}", item.Location.Latitude, item.Location.Longitude, item.Location.Latitude, item.Location.Longitude, AppConfig.GoogleMapsApiKey);

            locImgChat.Source = url;

            // Time comes before date, joined by one space.
            lblDateTime.Text = item.Time + " " + item.Date;
        }

        /// <summary>
        /// Opens the map directly, without the options menu.
        /// </summary>
        void OpenMap_Tapped(object sender, EventArgs e)
        {
            OpenLocationInMapApp();
        }

        /// <summary>
        /// The options are shown in the order they are added. Cancel, and any result not handled by
        /// the switch, does nothing.
        /// </summary>
        async void Loc_Tapped(object sender, EventArgs e)
        {
            List<OptionsResult> options = new List<OptionsResult>();
            options.Add(OptionsResult.OpenInMaps);
            options.Add(OptionsResult.CopyLocation);
            options.Add(OptionsResult.Cancel);

            OptionsResult result = await ModalDialogService.ShowOptionsDialog(options);

            switch (result)
            {
                case OptionsResult.OpenInMaps:
                    OpenLocationInMapApp();
                    break;
                case OptionsResult.CopyLocation:
                    // The context is read after the dialog closes, so the copy uses the message
                    // bound at that moment. A null context copies nothing.
                    var item = this.BindingContext as ChatMessage;
                    if (item != null)
                    {
                        var clip = DependencyService.Get<IClipboardService>();
                        clip.CopyToClipboard(string.Format(CultureInfo.InvariantCulture, "{0},{1}", item.Location.Latitude, item.Location.Longitude));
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
                var item = this.BindingContext as ChatMessage;
                // The invariant culture keeps the decimal point in every locale, so 48.8566 and
                // 2.3522 give "48.8566,2.3522".
                string mapAddress = string.Format(CultureInfo.InvariantCulture, "{0},{1}", item.Location.Latitude, item.Location.Longitude);
                string uri = string.Empty;

                // On platforms other than iOS and Android, uri stays empty, and new Uri throws on
                // an empty string.
                if (Device.RuntimePlatform == Device.iOS)
                    uri = string.Format("http://maps.apple.com/maps?ll={0}&q=Location", mapAddress);
                else if (Device.RuntimePlatform == Device.Android)
                    uri = string.Format("geo:0,0?q={0}", mapAddress);

                Device.OpenUri(new Uri(uri));
            }
            finally
            {
                _openInMapLock = false;
            }
        } 
        protected override void OnAppearing()
        {
            base.OnAppearing();

            ChatMessage item = BindingContext as ChatMessage;
            if (item == null)
                return;

            // The bound message is marked visible while its cell is on screen.
            item.IsVisible = true;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            ChatMessage item = BindingContext as ChatMessage;
            if (item == null)
                return;

            // The bound message is marked not visible once its cell leaves the screen.
            item.IsVisible = false;
        }
    }
}
