/*
 * Code-behind for a page that lists chat rooms: while the page is visible it listens for a
 * "ScrollToTop" message sent by a ChatRoomsViewModel and scrolls the list back to its first chat
 * room. Selecting a row clears the selection again, so no row stays highlighted.
 */
using MivoVan.Helpers;
using MivoVan.Models.Api.Profile;
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using Xamarin.Forms.Xaml;
using MivoVan.ViewModels;

namespace MivoVan.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ChatRoomsPage
    {
        #region Constructor

        public ChatRoomsPage()
        {
            InitializeComponent();
        }

        #endregion

        #region Overrides

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Unsubscribing first keeps a repeated OnAppearing from registering the handler twice,
            // which would scroll twice per message.
            MessagingCenter.Unsubscribe<ChatRoomsViewModel>(this, "ScrollToTop");
            MessagingCenter.Subscribe<ChatRoomsViewModel>(this, "ScrollToTop", OnScrollToTopRecived);
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            // Messages sent while the page is hidden are ignored.
            MessagingCenter.Unsubscribe<ChatRoomsViewModel>(this, "ScrollToTop");
        }

        #endregion

        #region EventHandlers

        private void OnScrollToTopRecived(ChatRoomsViewModel obj)
        {
            App.NLogLogger.Info("{0} => Entering {1}", nameof(ChatRoomsPage), nameof(OnScrollToTopRecived));
            // If ItemsSource is not an ObservableCollection of ChatRoom, the cast yields null and
            // nothing scrolls; an empty collection likewise leaves firstItem null.
            var itemsSource = chatRoomsListView.ItemsSource as System.Collections.ObjectModel.ObservableCollection<ChatRoom>;
            ChatRoom firstItem = itemsSource?.FirstOrDefault();
            if (firstItem != null)
            {
                chatRoomsListView.ScrollTo(firstItem, ScrollToPosition.Start, true);
            }
            App.NLogLogger.Info("{0} => Exiting {1}", nameof(ChatRoomsPage), nameof(OnScrollToTopRecived));
        }

        /// <summary>
        /// ListViews item selected event handler
        /// </summary>
        private void ListView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // Clearing SelectedItem raises ItemSelected again with a null item, which simply sets
            // null once more.
            ListView listView = sender as ListView;
            if (listView != null)
                listView.SelectedItem = null;
        }

        #endregion
    }
}
