/*
 * Draws one feed post in a list cell and handles taps on its sender picture, report button and
 * like button. When the binding context becomes a FeedDto, the cell fills in a relative age label,
 * the sender picture, report visibility and like state. The like button changes IsLiked and
 * LikesCount on that FeedDto, so a cell bound to the post later draws the same state. The profile
 * and report taps build a page, pass the sender to its view model and hand it to app-level
 * navigation. Busy flags drop repeat taps on profile and like while an earlier one is still
 * awaiting.
 */
using System;
using System.Net.Http;
using FFImageLoading.Transformations;
using MivoVan.Models.Api.Feed;
using MivoVan.Helpers.Messaging;
using MivoVan.Views;
using MivoVan.Services;
using MivoVan.ViewModels;
using MivoVan.Models.Api;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MivoVan.UserControls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FeedTextItemTemplate : ViewCell
    {
        /// <summary>
        /// Set while a profile page push is awaited, so repeated taps on the picture open only one
        /// page.
        /// </summary>
        private bool _isBusy = false;
        private bool _likeUnlikeBusy = false;
        /// <summary>
        /// Id of the post last drawn; together with a non-null picture source it lets a rebind to
        /// the same post skip redrawing.
        /// </summary>
        private long feedId;

        readonly FeedService _feedService;
        
        public FeedTextItemTemplate()
        {
            InitializeComponent();
            
            _feedService = new FeedService();
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            if (BindingContext is FeedDto feedDto)
            {
                // The picture source is null until the first draw, so a new cell always draws even
                // when the id matches.
                if (senderPicture.Source != null && feedDto.FeedId == feedId)
                    return;

                feedId = feedDto.FeedId;

                // The largest whole unit wins: 25 hours gives TotalDays 1.04, which truncates to 1
                // and reads "1 day ago"; 50 hours gives "2 days ago"; 90 minutes truncates
                // TotalHours 1.5 to 1 and reads "1 hour ago".
                var timeDif = DateTime.UtcNow - feedDto.CreatedUtc;

                if ((int) timeDif.TotalDays == 1)
                    feedTimeLabel.Text = "1 day ago";
                else if (timeDif.TotalDays > 1)
                    feedTimeLabel.Text = $"{(int) timeDif.TotalDays} days ago";
                else if ((int) timeDif.TotalHours == 1)
                    feedTimeLabel.Text = "1 hour ago";
                else if (timeDif.TotalHours > 1)
                    feedTimeLabel.Text = $"{(int) timeDif.TotalHours} hours ago";
                else if ((int) timeDif.TotalMinutes == 1)
                    feedTimeLabel.Text = "1 minute ago";
                else if (timeDif.TotalMinutes > 1)
                    feedTimeLabel.Text = $"{((int) timeDif.TotalMinutes)} minutes ago";
                else if ((int) timeDif.TotalSeconds == 1)
                    feedTimeLabel.Text = "1 second ago";
                else
                    feedTimeLabel.Text = $"{((int) timeDif.TotalSeconds)} seconds ago";

                var credentialsService = DependencyService.Get<ICredentialsService>();
                // Hides the report button on the signed-in user's own posts.
                reportButton.IsVisible = credentialsService.UserGuid != feedDto.SenderGuid;
                senderPicture.Source = feedDto.SenderProfileImageUrl;
                BtnLike.TextColor = feedDto.IsLiked
                    ? AppResourceManager.Instance.GetColor("Accent")
                    : AppResourceManager.Instance.GetColor("ColorLightText");
                ImgLike.Source = feedDto.IsLiked ? "hm_liked.png" : "hm_like.png";
                // Only a count of exactly 1 is singular, so 0 reads "0 Likes".
                LblLikeCounter.Text =
                    $"{feedDto.LikesCount} {((feedDto.LikesCount == 1) ? "Like" : "Likes")}";
            }
        }

        private async void ProfileImage_Tapped(object sender, EventArgs e)
        {
            if (BindingContext is FeedDto feedDto)
            {
                if (_isBusy)
                    return;

                _isBusy = true;

                var page = new ProfilePage();

                page.BackgroundColor = Color.Transparent;

                // Send Parameters
                var viewModel = page.BindingContext as ProfileViewModel;
                viewModel.UserGuid = feedDto.SenderGuid;
                
                // Push the page with transition
                await ((App) Application.Current)
                    .OnNavigationPush(new NavigationPushMessageArgs() {IsModal = false, Page = page});

                _isBusy = false;
            }
        }

        private void Report_Tapped(object sender, EventArgs e)
        {
            if (BindingContext is FeedDto feedDto)
            {
                // Unlike the profile tap, this push goes through MessagingCenter under
                // "NavigationPushMessage", is not awaited and has no busy guard.
                var page = (Page) Activator.CreateInstance(typeof(ReportUserPage));

                page.BackgroundColor = Color.Transparent;

                // Send Parameters
                var viewModel = page.BindingContext as ReportUserViewModel;
                viewModel.UserGuid = feedDto.SenderGuid;
                viewModel.UserName = feedDto.SenderUserName;
                viewModel.FeedId = feedDto.FeedId;

                MessagingCenter.Send(
                    (App) Application.Current,
                    "NavigationPushMessage",
                    new NavigationPushMessageArgs() {Page = page});
            }
        }

        /// <summary>
        /// The flag is set before the binding check, and the reset at the end runs on every path,
        /// including when the context is not a FeedDto.
        /// </summary>
        private async void OnBtnLikeClicked(object sender, EventArgs e)
        {
            if (_likeUnlikeBusy)
                return;

            _likeUnlikeBusy = true;
            
            if (BindingContext is FeedDto feedDto)
            {
                // The count and state change before the server call so the cell updates at once;
                // a failed call changes them back.
                if (feedDto.IsLiked)
                    feedDto.LikesCount -= 1;
                else
                    feedDto.LikesCount += 1;
                
                LblLikeCounter.Text =
                    $"{feedDto.LikesCount} {((feedDto.LikesCount == 1) ? "Like" : "Likes")}";

                feedDto.IsLiked = !(feedDto.IsLiked);
                    
                BtnLike.TextColor = feedDto.IsLiked
                    ? AppResourceManager.Instance.GetColor("Accent")
                    : AppResourceManager.Instance.GetColor("ColorLightText");
                ImgLike.Source = feedDto.IsLiked ? "hm_liked.png" : "hm_like.png";

                // The same call serves like and unlike; it sends only the post id.
                var response = await _feedService.LikeUnlikeAsync(feedDto.FeedId);
                if (!response.IsSuccess)
                {
                    feedDto.IsLiked = !(feedDto.IsLiked);
                    // Example: a liked post at 5 likes goes to 4 and not liked on tap; a failed
                    // response flips IsLiked back to true and adds 1, so it returns to 5.
                    feedDto.LikesCount += feedDto.IsLiked ? 1 : -1;
                    // A recycled cell shows another post by now; this one is redrawn when it returns.
                    if (BindingContext == feedDto)
                    {
                        LblLikeCounter.Text =
                            $"{feedDto.LikesCount} {((feedDto.LikesCount == 1) ? "Like" : "Likes")}";
                        BtnLike.TextColor = feedDto.IsLiked
                            ? AppResourceManager.Instance.GetColor("Accent")
                            : AppResourceManager.Instance.GetColor("ColorLightText");
                        ImgLike.Source = feedDto.IsLiked ? "hm_liked.png" : "hm_like.png";
                    }
                }
            }

            // Cleared after success or after the rollback, so the next tap is accepted.
            _likeUnlikeBusy = false;
        }
    }
}
