/*
 * Shows a chat message that cannot be rendered as a list cell, with fixed fallback text, the
 * message's time and date, and a shout marker. Tapping the text opens an options dialog, and
 * choosing Copy puts the bound message's real text on the clipboard. Appearing and disappearing
 * set the bound message's IsVisible flag.
 */
using System;
using System.Collections.Generic;
using FFImageLoading.Forms;
using MivoVan.Models;
using MivoVan.Models.Api.Profile;
using MivoVan.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MivoVan.UserControls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ChatMyErrorTemplate : ViewCell
    {
        /// <summary>
        /// Set while the options dialog is awaited, so extra taps in that time are ignored and only
        /// one dialog opens.
        /// </summary>
        private bool _textTappedLock;
        public ChatMyErrorTemplate()
        {
            InitializeComponent();
        }
        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            var data = BindingContext as ChatMessage;
            if (data == null) return;

            // The real message text is never shown here; only copying exposes it.
            lblMessagetext.Text = "Message cannot be displayed. (Try updating the application).";
            lblDateTime.Text = data.Time + " " + data.Date;

            ShoutImage.IsVisible = data.IsShout;
        }

        private async void Text_Tapped(object sender, EventArgs e)
        {
            if (_textTappedLock) return;

            _textTappedLock = true;

            try
            {
                var buttons = new List<OptionsResult>
                {
                    OptionsResult.CopyText,
                    OptionsResult.Cancel
                };

                var result = await ModalDialogService.ShowOptionsDialog(buttons);

                switch (result)
                {
                    case OptionsResult.CopyText:
                        // The binding context is read after the await, so the copied text comes
                        // from whatever is bound when the dialog closes.
                        if (!(BindingContext is ChatMessage data)) break;
                        var service = DependencyService.Get<IClipboardService>();
                        service.CopyToClipboard(data.Message);
                        break;
                }
            }
            finally
            {
                // Released in finally, so a failing dialog or clipboard call does not block later
                // taps.
                _textTappedLock = false;
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            var data = BindingContext as ChatMessage;
            if (data == null) return;
            data.IsVisible = true;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            var data = BindingContext as ChatMessage;
            if (data == null) return;
            data.IsVisible = false;
        }
    }
}
