/*
 * Displays a chat message from another user as a Xamarin.Forms list cell. It sizes the bubble from
 * the main page width, fills the labels and profile image from a ChatMessage binding context, and
 * marks the message visible while the cell is on screen. Tapping the avatar opens that sender's
 * profile page, and tapping the text offers to copy it to the clipboard. Each tap handler uses a
 * guard flag so repeated taps are ignored until the current action finishes.
 */
using System.Collections.Generic;
using MivoVan.Helpers.Messaging;
using MivoVan.Models;
using MivoVan.Models.Api.Profile;
using MivoVan.Services;
using MivoVan.ViewModels;
using MivoVan.Views;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MivoVan.UserControls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ChatOtherTextTemplate : ViewCell
    {
        /// <summary>
        /// Set while the options dialog is open so further text taps are ignored; the finally block
        /// clears it even if the dialog throws.
        /// </summary>
        private bool _textTappedLock;

        public ChatOtherTextTemplate()
        {
            InitializeComponent();

            // Splits the page width minus 50 into 70% bubble and 30% offset; for example, a width
            // of 400 gives 245 and 105. The width is read only once, at construction.
            ChatBoobleColum.Width =
                (int) ((Application.Current.MainPage.Width - 50)*0.7);
            ChatBoobleOffset.Width =
                (int) ((Application.Current.MainPage.Width - 50)*0.3);
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            var cm = BindingContext as ChatMessage;

            // With a null or non-ChatMessage context, the labels keep whatever values they already
            // had.
            if (cm == null)
                return;

            lblMessagetext.Text = cm.Message;
            lblDateTime.Text = cm.Time + @" " + cm.Date;
            ProfileImage.Source = cm.User.ImageUrl;
            ShoutText.IsVisible = cm.IsShout;
            // A height of 60 shows the shout signature row, and 0 collapses it.
            SignatureRow.Height = cm.IsShout ? 60 : 0;
        }

        private async void ProfileImage_Tapped(object sender, System.EventArgs e)
        {
            // This is a static flag on App, so while one profile is loading, avatar taps in every
            // cell are ignored.
            if (App.IsProfileLoading) return;
            App.IsProfileLoading = true;
            App.NLogLogger.Info("{0} => Entering: {1}", nameof(ChatOtherTextTemplate), nameof(ProfileImage_Tapped));

            try
            {
                // Returning here still runs the finally block, which resets the loading flag.
                if (!(BindingContext is ChatMessage cm)) return;

                var page = new ProfilePage {BackgroundColor = Color.Transparent};
                var vm = page.BindingContext as ProfileViewModel;
                vm.UserGuid = cm.User.UserId;

                await ((App) Application.Current).OnNavigationPush(new NavigationPushMessageArgs
                {
                    Page = page,
                    IsModal = false
                });
            }
            catch (System.Exception ex)
            {
                // Exceptions are logged and swallowed instead of escaping this async void handler.
                App.NLogLogger.Info("{0} => Exiting {1} with error {2}", nameof(ChatOtherTextTemplate),
                    nameof(ProfileImage_Tapped), ex.Message);
            }
            finally
            {
                App.IsProfileLoading = false;
                App.NLogLogger.Info("{0} => Exiting {1}", nameof(ChatOtherTextTemplate), nameof(ProfileImage_Tapped));
            }
        }


        //Tap on message to copy it into clipboard
        private async void Text_Tapped(object sender, System.EventArgs e)
        {
            if (_textTappedLock) return;
            _textTappedLock = true;

            try
            {
                var customModal = new List<OptionsResult>
                    {OptionsResult.CopyText, OptionsResult.Cancel};
                // Any choice other than CopyText, including Cancel, does nothing.
                var optionsValue = await ModalDialogService.ShowOptionsDialog(customModal);

                if (optionsValue == OptionsResult.CopyText)
                {
                    // The binding context is read after the await, so the cell copies whatever
                    // message it holds when the dialog closes.
                    if (!(BindingContext is ChatMessage cm)) return;

                    var clipboard = DependencyService.Get<IClipboardService>();
                    clipboard.CopyToClipboard(cm.Message);
                }
            }
            finally
            {
                _textTappedLock = false;
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            if (!(BindingContext is ChatMessage cm)) return;
            // OnDisappearing sets this back to false, so the flag follows the cell's on-screen
            // state.
            cm.IsVisible = true;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            if (!(BindingContext is ChatMessage cm)) return;
            cm.IsVisible = false;
        }
    }
}
