/*
 * Displays an image message sent by another chat user as a list cell, with the sender's avatar, a
 * time and date label, and an optional shout label. Tapping the image fetches the room's image
 * messages from the chat service and opens a gallery popup at the tapped picture. Tapping the
 * avatar opens the sender's profile page. Appearing and disappearing toggle the bound message's
 * IsVisible flag.
 */
using MivoVan.Helpers;
using MivoVan.Helpers.Messaging;
using MivoVan.Models.Api.Profile;
using MivoVan.Services;
using MivoVan.ViewModels;
using MivoVan.Views;
using Rg.Plugins.Popup.Services;
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MivoVan.UserControls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ChatOtherImageTemplate : ViewCell
    {
        /// <summary>
        /// Set while the gallery is being opened so a second tap returns at once; cleared in
        /// finally so an error never leaves taps blocked.
        /// </summary>
        private bool _isImgTapped = false;

        public ChatOtherImageTemplate()
        {
            InitializeComponent();
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            // Cells can be reused for other items, so the views are refilled on every binding
            // change; a context that is not a ChatMessage leaves the previous values shown.
            if (BindingContext is ChatMessage sender)
            {
                imgChat.Source = sender.Message;
                ProfileImage.Source = sender.User.ImageUrl;
                // The label shows the time first, then the date, separated by one space.
                lblDateTime.Text = sender.Time + " " + sender.Date;
                ShoutText.IsVisible = sender.IsShout;
                // Shout messages get a 90-unit row to make room for the shout text; other messages
                // get 22.
                SignatureRow.Height = sender.IsShout ? 90 : 22;
            }
        }

        private async void OnImageTapped(object sender, EventArgs e)
        {
            if (_isImgTapped)
                return;

            _isImgTapped = true;
            try
            {
                App.NLogLogger.Info("{0} => Entering {1}", nameof(ChatOtherImageTemplate), nameof(OnImageTapped));
                var vm = BindingContext as ChatMessage;
                if (vm != null)
                {
                    var chatService = await ChatService.GetInstance();
                    var roomId = await chatService.GetRoomId(vm.User.UserId, vm.ReceiverGuid);
                    var messages = await chatService.GetRoomMessagesByType(roomId, vm.User.UserId.ToString(), ChatMessageType.Image);
                    // The URLs are reversed from the order the service returns them, and the
                    // gallery gets this same list, so the index found next matches the gallery's
                    // order.
                    var imgUrlsFromChatMessages = messages.Select(x => x.Content).Reverse().ToList();
                    // IndexOf returns the first matching URL, so with duplicate URLs the first one
                    // is selected; if the tapped URL is not found, no gallery opens.
                    var selectedIndex = imgUrlsFromChatMessages.IndexOf(vm.Message);
                    if (selectedIndex != -1)
                    {
                        var imageGallery = new ImageGalleryModalDialog(imgUrlsFromChatMessages, selectedIndex);
                        await PopupNavigation.PushAsync(imageGallery);
                    }
                }

                App.NLogLogger.Info("{0} => Exiting {1}", nameof(ChatOtherImageTemplate), nameof(OnImageTapped));
            }
            catch (Exception ex)
            {
                App.NLogLogger.Error(ex, ex.Message);
            }
            finally
            {
                _isImgTapped = false;
            }
        }

        private async void ProfileImage_Tapped(object sender, EventArgs e)
        {
            // App-wide flag, so this tap is ignored while any profile load is running; finally
            // resets it even after the early return below or an error.
            if (App.IsProfileLoading)
                return; 

            App.IsProfileLoading = true;
            App.NLogLogger.Info("{0} => Entering {1}", nameof(ChatOtherImageTemplate), nameof(ProfileImage_Tapped));
            try
            {
                if (!(this.BindingContext is ChatMessage vm))
                    return;

                var page = new ProfilePage();
                page.BackgroundColor = Color.Transparent;
                var profileViewModel = page.BindingContext as ProfileViewModel;
                profileViewModel.UserGuid = vm.User.UserId;
                await ((App)Xamarin.Forms.Application.Current).OnNavigationPush(new NavigationPushMessageArgs { Page = page, IsModal = false });
            }
            catch (Exception ex)
            {
                App.NLogLogger.Info("{0} => Exiting {1} with error: {2}", nameof(ChatOtherImageTemplate), nameof(ProfileImage_Tapped), ex.Message);
            }
            finally
            {
                App.IsProfileLoading = false;
                App.NLogLogger.Info("{0} => Exiting {1}", nameof(ChatOtherImageTemplate), nameof(ProfileImage_Tapped));
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            var context = this.BindingContext as ChatMessage;

            if (context == null)
                return;

            // Mirrors the cell's on-screen state onto the message: true here, false in
            // OnDisappearing.
            context.IsVisible = true;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            var context = this.BindingContext as ChatMessage;

            if (context == null)
                return;

            context.IsVisible = false;
        }
    }
}
