using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using MivoVan.Models;
using MivoVan.UserControls;
using MivoVan.ViewModels;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;

namespace MivoVan.Services
{
    public static class ModalDialogService
    {
        /// <summary>
        /// Allows one dialog at a time across both methods: a second call waits here until the
        /// first returns.
        /// </summary>
        private static readonly SemaphoreSlim _modalLock = new SemaphoreSlim(1, 1);

        /// <summary>
        /// Shows a modal dialog box, waits indefinitely for the user to close it,
        /// and returns the result.
        /// </summary>
        /// <param name="title">The title of the modal.</param>
        /// <param name="message">The message to show in the modal.</param>
        /// <param name="okButton">The title of the OK button</param>
        /// <param name="cancelButton">The title of the cancel button.</param>
        /// <returns>DialogResult</returns>
        public static async Task<DialogResult> ShowModalDialog(string title, string message, string okButton = "OK", string cancelButton = null)
        {
            await _modalLock.WaitAsync();

            try
            {
                var modalDialog = new MivoVanModalDialog();
                var viewModel = new MivoVanModalDialogViewModel(title, message, okButton, cancelButton);
                // ManualReset keeps the handle signalled once set, so a Closed that fires before
                // the wait starts is not lost.
                using (var eventLock = new EventWaitHandle(false, EventResetMode.ManualReset))
                {
                    // Returned if Closed fires without changing it; otherwise overwritten by the
                    // handler.
                    var result = DialogResult.Cancel;

                    modalDialog.BindingContext = viewModel;

                    viewModel.Closed += (sender, args) =>
                    {
                        result = args.Result;
                        eventLock.Set();
                    };

                    // Pushing a popup must happen on the UI thread; the push is fire-and-forget,
                    // so a failure in PushAsync is not seen here.
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        await PopupNavigation.PushAsync(modalDialog, false);
                    });

                    // Blocks a thread-pool thread, not the caller, until Closed sets the handle;
                    // the caller resumes after the dialog closes. If Closed never fires, this wait
                    // and the semaphore are held for good, and every later dialog call waits too.
                    await Task.Run(() => eventLock.WaitOne());
                    return result;
                }
            }
            finally
            {
                // Released in finally so an exception while building the dialog does not leave
                // later callers waiting forever.
                _modalLock.Release();
            }
        }

        /// <summary>
        /// Shows a list of options, waits indefinitely for the user to pick one,
        /// and returns the result.
        /// </summary>
        /// <param name="optionsList">The options to choose from.</param>
        /// <returns>OptionsResult</returns>
        public static async Task<OptionsResult> ShowOptionsDialog(List<OptionsResult> optionsList)
        {
            await _modalLock.WaitAsync();

            try
            {
                var optionsDialog = new MivoVanOptionsDialog(optionsList);
                using (var eventLock = new EventWaitHandle(false, EventResetMode.ManualReset))
                {
                    var result = OptionsResult.Cancel;

                    optionsDialog.Closed += (sender, args) =>
                    {
                        result = args.Result;
                        eventLock.Set();
                    };

                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        await PopupNavigation.PushAsync(optionsDialog, false);
                    });

                    await Task.Run(() => eventLock.WaitOne());
                    return result;
                }
            }
            finally
            {
                _modalLock.Release();
            }
        }
    }
}
