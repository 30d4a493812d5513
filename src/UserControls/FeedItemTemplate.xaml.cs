/*
 * Renders one feed post in a list cell and handles taps on it. OnBindingContextChanged fills the
 * views whenever the cell gets a FeedDto. It shows the post's relative age, sizes the frame and
 * photo, sets the sender picture and the like state, and hides the report button on the signed-in
 * user's own posts. Tap handlers read the current binding context to open the sender's profile, a
 * photo popup or a report page. The like button changes the post object and the views first, then
 * calls FeedService, and restores both if the call fails.
 */
using FFImageLoading.Forms;
using FFImageLoading.Transformations;
using MivoVan.Helpers;
using MivoVan.Services;
using MivoVan.ViewModels;
using MivoVan.Views;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MivoVan.UserControls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FeedItemTemplate : ViewCell
    {
        /// <summary>
        /// Set and cleared only in ProfileImage_Tapped, so taps that arrive while a profile push is
        /// awaited do nothing.
        /// </summary>
        bool _isBusy;
        /// <summary>
        /// Drops like taps while a LikeUnlikeAsync call from this cell is pending, so two toggles
        /// are never in flight at once.
        /// </summary>
        bool _likeUnlikeBusy;



        /// <summary>
        /// Id of the post last drawn here. Together with a non-null sender picture, it lets a
        /// rebind of the same post skip the redraw.
        /// </summary>
        long feedId;
        private readonly FeedService _feedService;


        public FeedItemTemplate()
        {
            InitializeComponent();
            _feedService = new FeedService();
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            // Any context that isn't a FeedDto, including null, leaves the views showing whatever
            // they showed before.
            if (!(BindingContext is Models.Api.Feed.FeedDto item)) return;
            // A null sender picture means the cell has never been drawn, so the first bind always
            // draws.
            if (senderPicture.Source != null && item.FeedId == feedId) return;

            feedId = item.FeedId;

            // Subtracted from UtcNow, so CreatedUtc is read as a UTC time.
            var timeDifference = DateTime.UtcNow - item.CreatedUtc;

            // Checks the largest unit first and truncates to whole units. For example, 30 hours is
            // 1.25 days, which casts to 1 and gives "1 day ago", while 5 hours is 0.2 days and
            // falls through to "5 hours ago".
            if ((int)timeDifference.TotalDays == 1)
                feedTimeLabel.Text = "1 day ago";
            else if (timeDifference.TotalDays > 1)
                feedTimeLabel.Text = $"{(int)timeDifference.TotalDays} days ago";

            else if ((int)timeDifference.TotalHours == 1)
                feedTimeLabel.Text = "1 hour ago";
            else if (timeDifference.TotalHours > 1)
                feedTimeLabel.Text = $"{(int)timeDifference.TotalHours} hours ago";

            else if ((int)timeDifference.TotalMinutes == 1)
                feedTimeLabel.Text = "1 minute ago";
            else if (timeDifference.TotalMinutes > 1)
                feedTimeLabel.Text = $"{(int)timeDifference.TotalMinutes} minutes ago";

            else if ((int)timeDifference.TotalSeconds == 1)
                feedTimeLabel.Text = "1 second ago";
            else
                feedTimeLabel.Text = $"{(int)timeDifference.TotalSeconds} seconds ago";

            // Both the frame and the image take the main page width minus 5.
            var width = Application.Current.MainPage.Width - 5;

            mainFrame.WidthRequest = width;
            FeedImage.WidthRequest = width;

            var credients = DependencyService.Get<ICredentialsService>();
            reportButton.IsVisible = credients.UserGuid      != item.SenderGuid;

            FeedImage.Source = item.PhotoUrl;
            senderPicture.Source = item.SenderProfileImageUrl;
            // The same colour and icon expressions are repeated in OnBtnLikeClicked, so the two
            // must stay in step.
            BtnLike.TextColor = item.IsLiked ? AppResourceManager.Instance.GetColor("Accent") : AppResourceManager.Instance.GetColor("ColorLightText");
            ImgLike.Source = item.IsLiked ? "hm_liked.png" : "hm_like.png";
            // Only a count of exactly 1 uses "Like", so 0 shows as "0 Likes".
            LblLikeCounter.Text = $"{item.LikesCount} {(item.LikesCount == 1 ? "Like" : "Likes")}";
        }

        async void ProfileImage_Tapped(object sender, EventArgs e)
        {
            if (BindingContext is Models.Api.Feed.FeedDto item)
            {
                if (_isBusy) return;
                _isBusy = true;

                var page = new ProfilePage();
                page.BackgroundColor = Color.Transparent;
                var viewModel = page.BindingContext as ProfileViewModel;
                viewModel.UserGuid = item.SenderGuid;

                // Awaited, so _isBusy stays set until the push completes.
                await ((App)App.Current).OnNavigationPush(new Helpers.Messaging.NavigationPushMessageArgs() { IsModal = false, Page = page });
                    
                _isBusy = false;

            }
        }
        async void Image_Tapped(object sender, EventArgs e)
        {
            if (BindingContext is Models.Api.Feed.FeedDto item)
            {
                var popupPage = new ImageModalDialog(item.PhotoUrl);
                await PopupNavigation.PushAsync(popupPage, true);
            }
        }

        /// <summary>
        /// Pushes through MessagingCenter with the "NavigationPushMessage" key, leaving IsModal at
        /// its default.
        /// </summary>
        void Report_Tapped(object sender, EventArgs e)
        {
            if (BindingContext is Models.Api.Feed.FeedDto item)
            {
                var page = new ReportUserPage();
                page.BackgroundColor = Color.Transparent;
                var viewModel = page.BindingContext as ReportUserViewModel;
                viewModel.UserGuid = item.SenderGuid;
                viewModel.UserName = item.SenderUserName;
                viewModel.FeedId = item.FeedId;
                MessagingCenter.Send<App, Helpers.Messaging.NavigationPushMessageArgs>((App)App.Current, "NavigationPushMessage", new Helpers.Messaging.NavigationPushMessageArgs() { Page = page });
            }
        }



        /// <summary>
        /// The busy flag is set before the context check, so it is cleared at the end even when the
        /// context isn't a FeedDto.
        /// </summary>
        private async void OnBtnLikeClicked(object sender, EventArgs e)
        {
            if (_likeUnlikeBusy) return;
            _likeUnlikeBusy = true;
        

            if (BindingContext is Models.Api.Feed.FeedDto item)
            {

                // The count must change before IsLiked flips, because the direction depends on the
                // old state. The UI updates before the server call and goes back if it fails.
                if (item.IsLiked)
                    item.LikesCount -= 1;
                else
                    item.LikesCount += 1;
                LblLikeCounter.Text = $"{item.LikesCount} {(item.LikesCount == 1 ? "Like" : "Likes")}";
                item.IsLiked = !item.IsLiked;
                BtnLike.TextColor = item.IsLiked ? AppResourceManager.Instance.GetColor("Accent") : AppResourceManager.Instance.GetColor("ColorLightText");
                ImgLike.Source = item.IsLiked ? "hm_liked.png" : "hm_like.png";

                var request = await _feedService.LikeUnlikeAsync(item.FeedId);
                if (!request.IsSuccess)
                {
                    item.IsLiked = !item.IsLiked;
                    // The sign follows the restored state. For example, a liked post with 5 likes
                    // shows 4 before the call; on failure IsLiked returns to true and the count
                    // goes back up to 5.
                    item.LikesCount += item.IsLiked ? 1 : -1;
                    // A recycled cell shows another post by now; this one is redrawn when it returns.
                    if (BindingContext == item)
                    {
                        LblLikeCounter.Text = $"{item.LikesCount} {(item.LikesCount == 1 ? "Like" : "Likes")}";
                        BtnLike.TextColor = item.IsLiked ? AppResourceManager.Instance.GetColor("Accent") : AppResourceManager.Instance.GetColor("ColorLightText");
                        ImgLike.Source = item.IsLiked ? "hm_liked.png" : "hm_like.png";
                    }
                }
            }
            _likeUnlikeBusy = false;
        }
    }
}
