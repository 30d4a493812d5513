/*
 * Code-behind for a chat page that turns MessagingCenter messages from view models into list
 * scrolling and title-bar updates. It subscribes while the page is shown and unsubscribes when it
 * disappears. Each scroll method queues its scroll on the main thread and sets a flag that lets
 * item-appearing events pass messages to the view model's command. The first appearing item
 * triggers a scroll to the last message, and keyboard callbacks shift the input field's bottom
 * margin.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using MivoVan.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using ListView = Xamarin.Forms.ListView;
using Xamarin.Forms.Xaml;


namespace MivoVan.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ChatRoomPage
    {
        /// <summary>
        /// Guards Handle_ItemAppearing against re-entry while it is still running.
        /// </summary>
        bool _handleItemAppearingIsBusy;
        /// <summary>
        /// True until the first item appears, which triggers one scroll to the last message.
        /// </summary>
        bool _initialMessageAppear = true;
        /// <summary>
        /// False until a scroll method's main-thread action has run; until then appearing items are
        /// not passed to MessageAppearingCommand.
        /// </summary>
        bool _canExecuteMessageAppering;

        public ChatRoomPage()
        {
            // Runs before InitializeComponent, with "Offline" as the subtitle until a
            // ChatPageUpdateTitle message replaces it.
            SetTitleAndSubtitle("Chat", "Offline");
            InitializeComponent();
        }


        protected override async void OnAppearing()
        {
            base.OnAppearing();

            // Each subscription is removed before it is added, so repeated OnAppearing calls leave
            // one handler per message instead of stacking duplicates.
            MessagingCenter.Unsubscribe<BaseViewModel>(this, "ScrollToBottom");
            MessagingCenter.Subscribe<BaseViewModel>(this, "ScrollToBottom", (sender) =>
            {
                ScrollToBottom();
            });

            
            MessagingCenter.Unsubscribe<BaseViewModel>(this, "ForceScrollToBottom");
            MessagingCenter.Subscribe<BaseViewModel>(this, "ForceScrollToBottom", (sender) =>
            {
                ForceScrollToBottom();
            });

            MessagingCenter.Unsubscribe<BaseViewModel, Models.Api.Profile.ChatMessage>(this, "ScrollToItem");
            MessagingCenter.Subscribe<BaseViewModel, Models.Api.Profile.ChatMessage>(this, "ScrollToItem", (sender, arg) =>
            {
                ScrollToItem(arg);
            });

            MessagingCenter.Unsubscribe<BaseViewModel, Helpers.Messaging.ChatPageTitleArgs>(this, "ChatPageUpdateTitle");
            MessagingCenter.Subscribe<BaseViewModel, Helpers.Messaging.ChatPageTitleArgs>(this, "ChatPageUpdateTitle", (sender, arg) =>
            {
                SetTitleAndSubtitle(arg.Title, arg.Subtitle);
            });

        }

        void SetTitleAndSubtitle(string title, string subtitle)
        {

            Title = title;

            
            LoadTitleBar();
            SetToolBarSubtitle(subtitle);

        }

        /// <summary>
        /// Removes all four subscriptions so the hidden page reacts to no scroll or title messages;
        /// OnAppearing adds them back.
        /// </summary>
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            MessagingCenter.Unsubscribe<BaseViewModel>(this, "ScrollToBottom");
            MessagingCenter.Unsubscribe<BaseViewModel>(this, "ForceScrollToBottom");
            MessagingCenter.Unsubscribe<BaseViewModel, Models.Api.Profile.ChatMessage>(this, "ScrollToItem");
            MessagingCenter.Unsubscribe<BaseViewModel, Helpers.Messaging.ChatPageTitleArgs>(this, "ChatPageUpdateTitle");
        }

        void ScrollToBottom()
        {
            App.NLogLogger.Info("{0} => Entering: {1}", nameof(ChatRoomPage), nameof(ScrollToBottom));
            if (itemsListView.ItemsSource == null)
                return;
            
            // Only an ObservableCollection of ChatMessage is handled; any other source type yields
            // null and the method returns without scrolling.
            var last = (itemsListView.ItemsSource as System.Collections.ObjectModel.ObservableCollection<Models.Api.Profile.ChatMessage>)?.LastOrDefault();
            if (last == null || last.IsVisible)
                return;


            Device.BeginInvokeOnMainThread(() =>
            {
                // Checked again on the main thread because the list may change before the action
                // runs: it scrolls to the captured message unless that message is both visible and
                // still last.
                if (!(last.IsVisible && last == (itemsListView.ItemsSource as System.Collections.ObjectModel.ObservableCollection<Models.Api.Profile.ChatMessage>)?.LastOrDefault()))
                    itemsListView.ScrollTo(last, ScrollToPosition.MakeVisible, true);


                // Set even when no scroll happened, which enables MessageAppearingCommand from
                // then on.
                _canExecuteMessageAppering = true;
            });

            App.NLogLogger.Info("{0} Exiting: {1}", nameof(ChatRoomPage), nameof(ScrollToBottom));
        }

        /// <summary>
        /// Unlike ScrollToBottom, it ignores the last message's IsVisible and catches exceptions
        /// both while queuing and inside the queued action, logging them instead of throwing.
        /// </summary>
        void ForceScrollToBottom()
        {

            try
            {
                App.NLogLogger.Info("{0} Entering {1}", nameof(ChatRoomPage), nameof(ForceScrollToBottom));

                var last = (itemsListView.ItemsSource as System.Collections.ObjectModel.ObservableCollection<Models.Api.Profile.ChatMessage>)?.LastOrDefault();
                if (last == null)
                    return;

                Device.BeginInvokeOnMainThread(() =>
                {
                    try
                    {
                        itemsListView.ScrollTo(last, ScrollToPosition.MakeVisible, true);

                        _canExecuteMessageAppering = true;
                    }
                    catch (Exception e)
                    {
                        App.NLogLogger.Error($"Error - {nameof(ChatRoomPage)}, {nameof(ForceScrollToBottom)} - BeginInvokeOnMainThread - Exception {e}");

                    }
                });
                App.NLogLogger.Info("{0} Exiting {1}", nameof(ChatRoomPage), nameof(ForceScrollToBottom));
            }
            catch (Exception e)
            {
                App.NLogLogger.Error($"Error - {nameof(ChatRoomPage)}, {nameof(ForceScrollToBottom)} - Exception {e}");

            }
        }

        /// <summary>
        /// Puts the given message at the top of the list (ScrollToPosition.Start) without
        /// animation; a null argument does nothing.
        /// </summary>
        void ScrollToItem(object arg)
        {
            App.NLogLogger.Info("{0} Entering {1}", nameof(ChatRoomPage), nameof(ScrollToItem));
            if (arg == null)
                return;

           
            Device.BeginInvokeOnMainThread(() =>
            {
                itemsListView.ScrollTo(arg, ScrollToPosition.Start, false);

                _canExecuteMessageAppering = true;
            });

            App.NLogLogger.Info("{0} Exiting {1}", nameof(ChatRoomPage), nameof(ScrollToItem));
        }

        /// <summary>
        /// Clearing SelectedItem right after a tap keeps the row from staying highlighted.
        /// </summary>
        void ListView_ItemTapped(object sender, Xamarin.Forms.ItemTappedEventArgs e)
        {
            if (e.Item == null) return;
            ((ListView)sender).SelectedItem = null;
        }

        void chatInput_TextChanged(object sender, Xamarin.Forms.TextChangedEventArgs e)
        {
            // The gallery button shows only while the input is null or empty and hides once any
            // text is typed.
            if (string.IsNullOrEmpty(e.NewTextValue))
                btnImageGalery.IsVisible = true;
            else btnImageGalery.IsVisible = false;
        }

        void itemsListView_ItemTapped(object sender, Xamarin.Forms.ItemTappedEventArgs e)
        {
            if (e.Item == null)
                return;


            ((ListView)sender).SelectedItem = null; //de-select the row
        }

        void Handle_ItemAppearing(object sender, Xamarin.Forms.ItemVisibilityEventArgs e)
        {
            if (_handleItemAppearingIsBusy || e.Item == null)
                return;

            _handleItemAppearingIsBusy = true;

            if (_initialMessageAppear)
            {
                _initialMessageAppear = false;
                // ScrollToBottom runs on a task-pool thread and is waited for. It only queues the
                // scroll on the main thread, so the wait covers its checks and logging, not the
                // scroll itself.
                var task = new TaskFactory().StartNew(() =>
                {
                    ScrollToBottom();
                });
                task.Wait();
    
            }
         
            // The appearing item is forwarded only after a scroll action has set the flag; a
            // missing view model or command is skipped.
            if (_canExecuteMessageAppering)
                (BindingContext as ChatRoomViewModel)?.MessageAppearingCommand?.Execute(e.Item);

            _handleItemAppearingIsBusy = false;

        }

        /// <summary>
        /// Thickness is a struct, so the margin is copied, changed and assigned back; the keyboard
        /// height becomes the bottom margin, lifting the field above the keyboard.
        /// </summary>
        void ChatKeyboardShown(double height)
        {
            var margin = chatField.Margin; 
            margin.Bottom = height;
            chatField.Margin = margin;
        }

        /// <summary>
        /// The height argument is ignored; the bottom margin always returns to zero.
        /// </summary>
        void ChatKeyboardHidden(double height)
        {
            var margin = chatField.Margin;
            margin.Bottom = 0;
            chatField.Margin = margin;

        }
    }
}
