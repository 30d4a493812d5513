using System;
using System.Threading.Tasks;
using BottomBar.XamarinForms;
using MivoVan.Services;
using MivoVan.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MivoVan.Views
{
    /// <summary>
    /// The home screen's tabs. Tapping the selected tab again asks that tab to refresh
    /// ("Refresh*" messages); the Inbox tab shows the unread message count and the Feed tab the
    /// number of new posts since the feed was last opened.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MainTabbedPage : BottomBarPage
    {
        static readonly string[] RefreshMessages = { "RefreshHome", "RefreshFlash", "RefreshFeed", "RefreshChats", "RefreshFavorites" };

        int _newFeedItems;

        public MainTabbedPage()
        {
            InitializeComponent();
            BarTheme = (BarThemeTypes)Application.Current.Resources["BarTheme"];

            // The count-less messages only say that new messages may have arrived, so the count is
            // read from the chat store.
            MessagingCenter.Subscribe<App>(this, "UnreadMessagesReceive", async sender => await UpdateInboxBadge());
            MessagingCenter.Subscribe<BaseViewModel>(this, "UnreadMessagesReceive", async sender => await UpdateInboxBadge());
            MessagingCenter.Subscribe<BaseViewModel, int>(this, "UnreadMessagesReceive", (sender, unread) => SetBadge(Inbox, unread));
            MessagingCenter.Subscribe<App>(this, "NewFeedItem", sender =>
            {
                if (CurrentPage != Feed)
                    SetBadge(Feed, ++_newFeedItems);
            });
            MessagingCenter.Subscribe<App>(this, "ResetFeedCount", sender => SetBadge(Feed, _newFeedItems = 0));
        }

        /// <summary>
        /// Called by the platform when the user taps the tab that is already selected.
        /// </summary>
        public void HandleTabReselected(int position)
        {
            if (position >= 0 && position < RefreshMessages.Length)
                MessagingCenter.Send(this, RefreshMessages[position]);
        }

        async Task UpdateInboxBadge()
        {
            try
            {
                var chatService = await ChatService.GetInstance();
                var userGuid = DependencyService.Get<ICredentialsService>().UserGuid;

                if (chatService != null && userGuid != Guid.Empty)
                    SetBadge(Inbox, await chatService.GetRoomMessagesUnreadByMeCount(userGuid.ToString()));
            }
            catch (Exception ex)
            {
                App.NLogLogger.Error(ex, "Error in MainTabbedPage => UpdateInboxBadge");
            }
        }

        static void SetBadge(Page tab, int count) => DependencyService.Get<ISetTabBadgService>()?.SetBadgeCount(tab, count);
    }
}
