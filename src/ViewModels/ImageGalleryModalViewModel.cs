/*
 * Backs a popup image gallery. It holds the image URLs or paths and the index being shown, turns
 * swiping off whenever the image is zoomed, and closes the popup through the Rg popup navigation
 * stack, logging rather than throwing on failure.
 */
using MivoVan.Helpers;
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.Generic;
using System.Windows.Input;
using Xamarin.Forms;

namespace MivoVan.ViewModels
{
    public class ImageGalleryModalViewModel : BaseViewModel
    {
        private int _currentPosition;
        /// <summary>
        /// A scale of exactly 1 means unzoomed, which is the only state that allows swiping.
        /// </summary>
        private double _imageScale = 1;
        private bool _isSwipingEnabled = true;
        private bool closeCommandExecIsBusy;

        public ImageGalleryModalViewModel(List<string> images, int position)
        {
            CurrentPosition = position;
            Images = images;
        }

        public List<string> Images { get; set; }

        /// <summary>
        /// Sets no notification of its own; only the IsSwipingEnabled change is announced. For
        /// example, 1.5 disables swiping and returning to 1 enables it again.
        /// </summary>
        public double ImageScale
        {
            get
            {
                return _imageScale;
            }
            set
            {
                _imageScale = value;
                IsSwipingEnabled = _imageScale == 1;
            }
        }

        public bool IsSwipingEnabled
        {
            get
            {
                return _isSwipingEnabled;
            }
            set
            {
                if (_isSwipingEnabled == value)
                    return;

                _isSwipingEnabled = value;
                OnPropertyChanged();
            }
        }

        public int CurrentPosition
        {
            get
            {
                return _currentPosition;
            }
            set
            {
                _currentPosition = value;
                OnPropertyChanged();
            }
        }

        #region CloseCommand

        public ICommand CloseCommand => new Command(CloseCommandExec);

        private async void CloseCommandExec()
        {
            // Drops a second tap while PopAsync is still running; the finally block releases the
            // flag so later closes still work after an error.
            if (closeCommandExecIsBusy)
                return;

            closeCommandExecIsBusy = true;

            try
            {
                CommandInvokedLog(nameof(ImageGalleryModalViewModel), nameof(CloseCommand));

                await PopupNavigation.PopAsync();
            }
            catch (Exception ex)
            {
                // Caught here because an exception leaving an async void method cannot be observed
                // by the command that called it.
                App.NLogLogger.Error($"Error - {nameof(ImageGalleryModalViewModel)} - {nameof(CloseCommandExec)} - Ex: {ex}");
            }
            finally
            {
                closeCommandExecIsBusy = false;
            }
        }

        #endregion
    }
}
