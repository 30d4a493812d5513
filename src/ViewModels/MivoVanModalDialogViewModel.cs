/*
 * Drives a modal popup dialog with a title, a message and up to two buttons. Pressing either
 * button raises Closed with the matching DialogResult and then pops the popup, while a lock stops
 * a second press from closing it twice.
 */
using MivoVan.Models;
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using MivoVan.Commands;

namespace MivoVan.ViewModels
{
    public class MivoVanModalDialogViewModel : BaseViewModel
    {
        private bool _closeLock;

        public MivoVanModalDialogViewModel(string title, string message, string okButtonText, string cancelButtonText)
        {
            Title = title;
            Message = message;

            OkButtonText = okButtonText;
            CancelButtonText = cancelButtonText;

            // With neither button text given, the dialog gets a single "OK" button;
            // CancelButtonText stays empty, so ShowOneButton is true.
            if (string.IsNullOrEmpty(okButtonText) && string.IsNullOrEmpty(cancelButtonText))
            {
                OkButtonText = "OK";
            }
        }
        public event EventHandler<DialogClosedEventArgs> Closed;

        public string Title
        {
            get;
            private set;
        }
        public string Message
        {
            get;
            private set;
        }


        public string OkButtonText
        {
            get;
            private set;
        }

        public string CancelButtonText
        {
            get;
            private set;
        }

        /// <summary>
        /// Depends only on the cancel text, so a dialog without cancel text shows one button
        /// whatever the OK text is.
        /// </summary>
        public bool ShowOneButton
        {
            get { return string.IsNullOrEmpty(CancelButtonText); }
        }

        public ICommand OkButtonCommand => new AsyncCommand(async param =>
        {
            await CloseDialog(DialogResult.Ok);
        });

        public ICommand CancelButtonCommand => new AsyncCommand(async param =>
        {
            await CloseDialog(DialogResult.Cancel);
        });

        #region helpers

        private async Task CloseDialog(DialogResult result)
        {
            // A press that comes while a close is in progress returns without raising Closed
            // again; finally releases the lock even if the pop throws.
            if (_closeLock)
                return;

            _closeLock = true;

            try
            {
                // Closed is raised before the pop, so handlers run while the popup is still on the
                // stack; PopAsync(false) then removes it without animation.
                Closed?.Invoke(this, new DialogClosedEventArgs { Result = result });

                await Rg.Plugins.Popup.Services.PopupNavigation.PopAsync(false);
            }
            finally
            {
                _closeLock = false;
            }
        }

        #endregion
    }
}
