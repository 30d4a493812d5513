/*
 * Shows a chat image message in a list cell, with its time and date and a taller signature row for
 * shout messages. When the cell is bound to a new message, it moves its change handler from the
 * previous message to the new one, so only the current message can update the image. Tapping the
 * image loads every image message in the room and opens a gallery popup at this image's position.
 * Appearing and disappearing set the message's IsVisible flag.
 */
using System.ComponentModel;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using MivoVan.Models.Api.Profile;
using System.Collections.Generic;
using Rg.Plugins.Popup.Services;
using System;
using MivoVan.Services;
using System.Linq;
using MivoVan.Models.Tables;

namespace MivoVan.UserControls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ChatMyImageTemplate : ViewCell
    {
        /// <summary>
        /// The last message this cell was bound to, kept so its handler can be detached when the
        /// cell is reused.
        /// </summary>
        ChatMessage _oldVM;

        public ChatMyImageTemplate()
        {
            InitializeComponent();
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            if (BindingContext is ChatMessage vm)
            {
                imgChat.Source = vm.Message;
                lblDateTime.Text = $"{vm.Time} {vm.Date}";
                ShoutText.IsVisible = vm.IsShout;
                SignatureRow.Height = vm.IsShout ? 80 : 22;

                // Without this, an earlier message could still swap the image in a reused cell.
                if (_oldVM != null)
                {
                    _oldVM.PropertyChanged -= OnPropertyChanged;
                }

                vm.PropertyChanged += OnPropertyChanged;
                _oldVM = vm;
            }
        }

        private void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Message")
            {
                if (BindingContext is ChatMessage vm)
                {
                    imgChat.Source = vm.Message;
                }
            }
        }

        /// <summary>
        /// Blocks repeated taps while the async lookup runs.
        /// </summary>
        bool _isImgTapped = false;
        private async void OnImageTapped(object sender, EventArgs e)
        {
            if (_isImgTapped) return;

            _isImgTapped = true;
            try
            {
                if (BindingContext is ChatMessage vm)
                {
                    var chatService = await ChatService.GetInstance();
                    string roomId = await chatService.GetRoomId(vm.User.UserId, vm.ReceiverGuid);
                    var allImageMessages = await chatService.GetRoomMessagesByType(roomId, vm.User.UserId.ToString(), ChatMessageType.Image);
                    // Reversed, so the gallery order runs the opposite way from the service's
                    // result.
                    List<string> allImageUrls = allImageMessages.Select(x => x.Content).Reverse().ToList();

                    // IndexOf matches by URL, so if URLs repeat, the first match in the reversed
                    // list is opened.
                    var imgIdx = allImageUrls.IndexOf(vm.Message);
                    if (imgIdx != -1)
                    {
                        var dlg = new ImageGalleryModalDialog(allImageUrls, imgIdx);
                        await PopupNavigation.PushAsync(dlg, true);
                    }
                }
            }
            catch (Exception exc)
            {
                // An async void handler would otherwise let the exception escape, so errors are
                // logged instead.
                App.NLogLogger.Error(exc, exc.Message);
            }
            finally
            {
                // Reset here so a failed attempt does not block later taps.
                _isImgTapped = false;
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            if (!(BindingContext is ChatMessage msg))
                return;

            msg.IsVisible = true;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            if (!(BindingContext is ChatMessage msg))
                return;

            msg.IsVisible = false;
        }
    }
}
