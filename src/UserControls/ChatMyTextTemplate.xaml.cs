/*
 * Renders one outgoing chat message as a list cell. The bubble is sized from the main page width,
 * and the labels are filled from a bound ChatMessage. Tapping the text opens an options dialog
 * that can copy the message. Appearing and disappearing set the message's IsVisible flag, so the
 * model reflects whether its cell is shown.
 */
using MivoVan.Models;
using MivoVan.Models.Api.Profile;
using MivoVan.Services;
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MivoVan.UserControls
{
  [XamlCompilation(XamlCompilationOptions.Compile)]
  public partial class ChatMyTextTemplate : ViewCell
  {
    /// <summary>
    /// Ignores further taps while a dialog is still being awaited.
    /// </summary>
    bool _textTappedLock;
    public ChatMyTextTemplate () {
      InitializeComponent();

      // The bubble takes 70% of the page width: a 400-wide page gives a 280 bubble and a 120
      // offset column.
      var BoobleWdth = (Application.Current.MainPage.Width * 0.7);

      ChatBoobleColum.Width = (int)BoobleWdth;
      ChatBoobleOffset.Width = Application.Current.MainPage.Width - (int)BoobleWdth;
    }
    protected override void OnBindingContextChanged () {
      base.OnBindingContextChanged();
      if (!(BindingContext is ChatMessage chatMessage))
        return;

      lblMessagetext.Text = chatMessage.Message;
      lblDateTime.Text = chatMessage.Time + " " + chatMessage.Date;

      ShoutText.IsVisible = chatMessage.IsShout;
      // Shout messages get a 60-high signature row; other messages collapse it to zero.
      SignatureRow.Height = (chatMessage.IsShout ? 60 : 0);

    }

    async void Text_Tapped (object sender, System.EventArgs e) {
      if (_textTappedLock) return;
      _textTappedLock = true;
      try {
        var options = new List<OptionsResult>();
        options.Add(OptionsResult.CopyText);
        options.Add(OptionsResult.Cancel);

        var result = await ModalDialogService.ShowOptionsDialog(options);
        switch (result) {
          case OptionsResult.CopyText:
            if (BindingContext is ChatMessage chatMessage) {
              var clipBoardService = DependencyService.Get<IClipboardService>();
              clipBoardService.CopyToClipboard(chatMessage.Message);
            }
            break;
        }
      }
      finally {
        // Cleared in finally so a failing dialog or copy doesn't block later taps.
        _textTappedLock = false;
      }
    }

    protected override void OnAppearing () {
      base.OnAppearing();
      if (!(BindingContext is ChatMessage chatMessage)) {
        return;
      }
      chatMessage.IsVisible = true;
    }

    protected override void OnDisappearing () {
      base.OnDisappearing();
      if (!(BindingContext is ChatMessage chatMessage))
        return;
      chatMessage.IsVisible = false;
    }
  }
}
