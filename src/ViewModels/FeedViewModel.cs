/*
 * Runs a paged feed screen: it loads feed items from FeedService into FeedItems, and it lets the
 * user write a text message of at most 500 characters, optionally add a gallery photo, and post
 * it. The constructor subscribes to "RefreshFeed" and runs RefreshCommand, which loads the first
 * page (null id) and replaces the list. When the last item appears, ItemAppearingCommand loads the
 * page after that item's FeedId. Between OnAppearing and OnDisappearing, "NewFeedItem" messages
 * fetch items newer than the first item. The _isLoading and _gotAllItems flags are shared by
 * refresh and paging, so loads do not overlap and paging stops after an empty page.
 */
using MivoVan.Models;
using MivoVan.Models.Api;
using MivoVan.Models.Api.Feed;
using MivoVan.Services;
using MivoVan.Views;
using Plugin.Media.Abstractions;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace MivoVan.ViewModels
{
    public class FeedViewModel : BaseViewModel
    {
        #region fields

        /// <summary>
        /// This limit is enforced by the Message setter, and ShowFeedItems also uses it to cut the
        /// content of loaded items.
        /// </summary>
        private const int MaxMessageLength = 500;
        /// <summary>
        /// Set while LoadFeedItems runs; a refresh or page request that arrives in the meantime
        /// returns without loading.
        /// </summary>
        private bool _isLoading;
        /// <summary>
        /// Set when a page comes back empty, which stops paging on item appearance until
        /// RefreshCommandExec clears it.
        /// </summary>
        private bool _gotAllItems;
        private bool _isInitial = true;
        private bool _refreshCommandBusy;
        private bool _imageFromGalleryBusy;
        private int _nextPage = 1;
        private string _message;
        private MediaFile _photo;
        private readonly FeedService _feedService;
        private readonly DeviceMediaService _mediaService;
        /// <summary>
        /// Keeps LoadNewItems from running twice at once when "NewFeedItem" messages arrive close
        /// together.
        /// </summary>
        private bool loadNewItemBusy;

        #endregion

        #region themes properties

        /// <summary>
        /// Loads add items with the *WithoutNotification methods and then fire one change event, so
        /// the bound list redraws once per batch.
        /// </summary>
        public ObservableCollectionEx<FeedDto> FeedItems { get; }

        public bool RefreshCommandBusy
        {
            get { return _refreshCommandBusy; }
            set
            {
                if (_refreshCommandBusy == value)
                    return;
                _refreshCommandBusy = value;
                OnPropertyChanged(nameof(RefreshCommandBusy));
            }
        }

        public string Message
        {
            get { return _message; }
            set
            {
                if (_message == value)
                    return;
                // A value over the limit is rejected: the stored text stays as it was and a dialog
                // is shown. PropertyChanged still fires, so bindings read back the unchanged text.
                // For example, pasting 501 characters leaves the previous message in place.
                if (value.Length > MaxMessageLength)
                {
                    ShowMessageDialog("MivoVan", "Maximum character limit reached!", "OK");
                }
                else
                {
                    _message = value;
                }
                OnPropertyChanged(nameof(Message));
            }
        }

        public bool HasPhoto
        {
            get { return _photo != null; }
        }

        #endregion

        #region ctor

        public FeedViewModel()
        {
            FeedItems = new ObservableCollectionEx<FeedDto>();
            _feedService = new FeedService();
            _mediaService = new DeviceMediaService();

            // The subscription is made in the constructor, so a "RefreshFeed" message reloads the
            // feed whether or not the page is showing.
            MessagingCenter.Subscribe<MainTabbedPage>(this, "RefreshFeed", RefreshFeed);
            // The property returns a new command; executing it starts the first-page load through
            // RefreshCommandExec.
            RefreshCommand?.Execute(null);
        }

        #endregion

        #region commands

        /// <summary>
        /// Clears the chosen photo and notifies HasPhoto; ExecSendCommand also calls it after a
        /// failed image post.
        /// </summary>
        public ICommand RemoveImageCommand
        {
            get
            {
                return new Command(() =>
                {
                    CommandInvokedLog(nameof(FeedViewModel), nameof(RemoveImageCommand));
                    _photo = null;
                    OnPropertyChanged(nameof(HasPhoto));
                });
            }
        }

        public ICommand ItemAppearingCommand
        {
            get
            {
                return new Commands.AsyncCommand(async (param) =>
                {
                    // The continuation flattens any fault and logs each inner exception; because
                    // it does not rethrow, the command's task completes normally.
                    await ItemAppearingCommandExec(param).ContinueWith(t =>
                    {
                        if (t.IsFaulted)
                        {
                            AggregateException aggregateException = t.Exception.Flatten();

                            foreach (Exception exception in aggregateException.InnerExceptions)
                            {
                                App.NLogLogger.Error(exception, exception.Message);
                            }
                        }
                    });
                });
            }
        }

        private async Task ItemAppearingCommandExec(object param)
        {
            CommandInvokedLog(nameof(FeedViewModel), nameof(ItemAppearingCommand));
            // Paging is skipped while any load is running or after an empty page has been
            // received.
            if (_isLoading || _gotAllItems)
                return;
            var feedItem = param as FeedDto;
            // Only the appearance of the last item loads more, and that item's FeedId marks where
            // the next page starts.
            if (feedItem != null && feedItem.Equals(FeedItems.Last()))
                await LoadFeedItems(FeedItems.Last().FeedId);
        }

        public ICommand RefreshCommand
        {
            get { return new Commands.AsyncCommand(async (param) => await RefreshCommandExec()); }
        }

        /// <summary>
        /// Clears _gotAllItems so paging can resume, then loads with a null id, which replaces the
        /// list. If a load is already running, LoadFeedItems returns at once and nothing is
        /// reloaded.
        /// </summary>
        protected virtual async Task RefreshCommandExec()
        {
            CommandInvokedLog(nameof(FeedViewModel), nameof(RefreshCommand));
            RefreshCommandBusy = true;
            _gotAllItems = false;
            await LoadFeedItems(null);
            RefreshCommandBusy = false;
        }

        public ICommand ImageFromGalleryCommand
        {
            get { return new Commands.AsyncCommand(async (param) => await ExecImageFromGalleryCommand()); }
        }

        private async Task ExecImageFromGalleryCommand()
        {
            CommandInvokedLog(nameof(FeedViewModel), nameof(ImageFromGalleryCommand));
            // Stops a second picker from opening while one is still open; the finally block resets
            // the flag even if picking throws.
            if (_imageFromGalleryBusy)
                return;
            _imageFromGalleryBusy = true;
            try
            {
                _photo = await _mediaService.PickPhotoFromGallery(1920, 100);
                OnPropertyChanged(nameof(HasPhoto));
            }
            finally
            {
                _imageFromGalleryBusy = false;
            }
        }

        public ICommand SendCommand
        {
            get { return new Commands.AsyncCommand(async (param) => await ExecSendCommandBusy()); }
        }

        private async Task ExecSendCommandBusy()
        {
            CommandInvokedLog(nameof(FeedViewModel), nameof(SendCommand));
            // The actual send runs inside ShowBussyIndicatorAsync.
            await ShowBussyIndicatorAsync(ExecSendCommand);
        }

        /// <summary>
        /// A text-only post needs a non-empty Message, while a photo post is sent even with empty
        /// text. If nothing is sent, or if the response is null, isSuccess stays false and the
        /// default error text is shown.
        /// </summary>
        private async Task ExecSendCommand()
        {
            var isSuccess = false;
            string errorMessage = "Something went wrong while sending your message. Please try again.";

            if (_photo == null)
            {
                if (!string.IsNullOrEmpty(Message))
                {
                    BaseResponse response = await _feedService.PostAsync(Message);
                    isSuccess = response?.IsSuccess ?? false;
                    // The server's message replaces the default text only when a response came
                    // back and reported failure.
                    if (response != null && !response.IsSuccess)
                    {
                        errorMessage = response.Message;
                    }
                }
            }
            else
            {
                BaseResponse response = await _feedService.PostImageAsync(_photo, Message);
                isSuccess = response?.IsSuccess ?? false;
                if (response != null && !response.IsSuccess)
                {
                    // After a failed image post the photo is dropped, so HasPhoto turns false.
                    // With a null response the photo is kept.
                    RemoveImageCommand.Execute(null);
                    errorMessage = response.Message;
                }
            }

            if (isSuccess)
            {
                // Setting Message goes through the setter; an empty string passes the length check
                // and raises PropertyChanged.
                Message = string.Empty;

                _photo = null;
                OnPropertyChanged(nameof(HasPhoto));

                // Reloads from the first page so the new post shows up. Execute does not wait for
                // the load to finish.
                RefreshCommand.Execute(null); //update feed
            }
            else
            {
                await ShowErrorMessageDialog(errorMessage);
            }
        }

        /// <summary>
        /// This handler is async void because MessagingCenter callbacks return void; it awaits
        /// RefreshCommandExec directly.
        /// </summary>
        private async void RefreshFeed(MainTabbedPage obj)
        {
            MessageReceivedLog(nameof(FeedViewModel), nameof(RefreshFeed), "RefreshFeed");
            await RefreshCommandExec();
        }

        #endregion


        #region virtual methods

        public override async void OnAppearing()
        {
            MethodEnteringLog(nameof(FeedViewModel), nameof(OnAppearing));
            base.OnAppearing();

            // The subscription lasts only while the page is visible and is removed in
            // OnDisappearing. The returned Task is discarded by the lambda.
            MessagingCenter.Subscribe<App>(this, "NewFeedItem", sender => LoadNewItems());
            MessagingCenter.Send((App)Application.Current, "ResetFeedCount");

        }

        public override async void OnDisappearing()
        {
            MethodEnteringLog(nameof(FeedViewModel), nameof(OnDisappearing));
            base.OnDisappearing();

            MessagingCenter.Unsubscribe<App>(this, "NewFeedItem");
        }

        /// <summary>
        /// Asks for items newer than the first item's FeedId, or passes null when the list is
        /// empty. The results are inserted on the main thread and followed by a single change
        /// notification. The busy flag is cleared in finally.
        /// </summary>
        private async Task LoadNewItems()
        {
            MessageReceivedLog(nameof(FeedViewModel), "NewFeedItem", nameof(LoadNewItems));
            if (loadNewItemBusy)
                return;
            loadNewItemBusy = true;

            try
            {
                FeedGetResponse feed;

                if (FeedItems.Count > 0)
                {
                    feed = await _feedService.GetNewItemsAsync(FeedItems.First().FeedId);
                }
                else
                {
                    feed = await _feedService.GetNewItemsAsync(null);
                }

                if (feed.IsSuccess)
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        foreach (var feedItem in feed.FeedItems)
                        {
                            FeedItems.InsertWithoutNotification(feedItem);
                        }
                        FeedItems.FireNotificationChanged();
                    });
                }
                else
                {
                    await ShowErrorMessageDialog("Something went wrong");
                }
            }
            finally
            {
                loadNewItemBusy = false;
            }
        }

        private async Task LoadFeedItems(long? feedItemId)
        {
            // Nothing loads for a logged-out user; a concurrent call also returns without doing
            // anything.
            if (!App.IsUserLoggedIn)
                return;

            if (_isLoading)
                return;

            _isLoading = true;

            FeedGetResponse feed = await _feedService.GetPageAsync(feedItemId);

            // On failure, _isLoading is cleared before returning so that later refreshes and page
            // loads are not blocked.
            if (!feed.IsSuccess)
            {
                await ShowErrorMessageDialog("Something went wrong");
                _isLoading = false;
                return;
            }
            // The list is changed on the main thread; _isLoading is cleared only once that is
            // done, so the same page is not loaded twice.
            await Device.InvokeOnMainThreadAsync(() =>
            {
                // A null feedItemId means a refresh, so the list is cleared before the items are
                // added; otherwise the page is appended.
                ShowFeedItems(feed.FeedItems, feedItemId == null);
            });

            _isLoading = false;
        }

        private void ShowFeedItems(System.Collections.Generic.IEnumerable<FeedDto> feedItems, bool clearListBeforeAddingItems)
        {
            // An empty page sets _gotAllItems and leaves the list untouched, even on a refresh, so
            // the old items stay visible.
            if (!feedItems.Any())
            {
                _gotAllItems = true;
                return;
            }

            if (clearListBeforeAddingItems)
            {
                FeedItems.Clear();
            }

            foreach (var feedItem in feedItems)
            {
                // Content longer than 500 characters is cut: an 800-character post keeps its first
                // 500, a 120-character post is unchanged, and null stays null.
                feedItem.Content = feedItem.Content == null ? null : feedItem.Content.Substring(0, Math.Min(feedItem.Content.Length, MaxMessageLength));
                FeedItems.AddWithoutNotification(feedItem);
            }

            FeedItems.FireNotificationChanged();
        }
        #endregion
    }
}
