/*
 * Provides the shared plumbing for view models: property-change notification, a busy flag that
 * drives a global loading overlay, standard error, message and yes/no dialogs, logging helpers and
 * navigation through the App object. The constructor wires the view model's own PropertyChanged
 * event to ToggleLoading, so any IsBusy change shows or hides the overlay on the main thread.
 * ShowBussyIndicator and ShowBussyIndicatorAsync set IsBusy around a piece of work and skip that
 * work if the view model is already busy. OnAppearing and OnDisappearing form a pair that
 * subscribes to and unsubscribes from the app-wide gold-status message.
 */
using MivoVan.Annotations;
using MivoVan.Services;

using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Input;

using Xamarin.Forms;

using MivoVan.Models;
using MivoVan.Helpers.Messaging;


namespace MivoVan.ViewModels
{
    public abstract class BaseViewModel : INotifyPropertyChanged
    {
        bool _isBusy;
        bool _isUserGold;
        /// <summary>
        /// Set to true in OnAppearing and false in OnDisappearing; protected so derived view models
        /// can check whether their page is visible.
        /// </summary>
        protected bool _isInForground;

        protected AppResourceManager AppResources => AppResourceManager.Instance;

        public ICommand NavigationPopCommand { get; set; }

        protected BaseViewModel()
        {
            // Because the static type of this is BaseViewModel, the message goes out with
            // BaseViewModel as its sender type, so only subscribers registered for that sender
            // type receive it; the command parameter is ignored.
            NavigationPopCommand = new Command(param =>
            {
                MessagingCenter.Send(this, "NavigationPopMessage");
            });

            // Wired before ToggleLoading runs, so from here on every IsBusy change reaches
            // BaseViewModel_PropertyChanged.
            PropertyChanged += BaseViewModel_PropertyChanged;

            IsUserGold = App.IsUserGold;

            // IsBusy is still false here, so this call hides any loading overlay that is still on
            // screen.
            ToggleLoading();
        }

        [NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null) =>
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

        public event PropertyChangedEventHandler PropertyChanged;


        #region Public Ignored Properties
        public bool IsBusy
        {
            get => _isBusy;
            set
            {
                // The equality check stops duplicate notifications, and through
                // BaseViewModel_PropertyChanged it also stops repeated show or hide calls on the
                // overlay.
                if (value == _isBusy)
                    return;

                _isBusy = value;
                OnPropertyChanged();
            }
        }

        public bool IsUserGold
        {
            get => _isUserGold;
            set
            {
                if (value == _isUserGold)
                    return;

                _isUserGold = value;
                OnPropertyChanged();
            }
        }
        #endregion
        /// <summary>
        /// Likes the busy property changes, update the UI to show "busy" indicators to the user
        /// </summary>
        void BaseViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // The literal has to match the IsBusy property name, because OnPropertyChanged passes
            // the caller member name.
            if ("IsBusy" == e.PropertyName)
                ToggleLoading();
        }


        #region Helper methods
        void ToggleLoading()
        {
            if (IsBusy)
                Device.BeginInvokeOnMainThread(() => Acr.UserDialogs.UserDialogs.Instance.ShowLoading("Loading", Acr.UserDialogs.MaskType.Black));
            else
                Device.BeginInvokeOnMainThread(() => Acr.UserDialogs.UserDialogs.Instance.HideLoading());

        }

        protected async Task ShowErrorMessageDialog(string message)
        {
            await ModalDialogService.ShowModalDialog("Error", message, null, null);
        }

        protected async Task ShowMessageDialog(string title, string message, string buttonTitle = "OK")
        {
            await ModalDialogService.ShowModalDialog(title, message, buttonTitle, null);
        }

        protected async Task<bool> ShowQuestionDialog(string title, string message, string positiveButtonTitle = "OK", string negativeButtonTitle = "Cancel")
        {
            var dialogResult = await ModalDialogService.ShowModalDialog(title, message, positiveButtonTitle, negativeButtonTitle);

            // Any result other than Ok, including the negative button, gives false.
            return dialogResult == DialogResult.Ok;
        }

        protected void ShowBussyIndicator(Action action)
        {
            // This is a reentrancy guard: if another operation already holds IsBusy, the action is
            // not run and the caller gets no signal, so nested calls made from inside a busy block
            // are skipped.
            if (IsBusy == true) return;
            IsBusy = true;

            try
            {
                action();
            }
            finally
            {
                // The finally block clears IsBusy and hides the overlay even if the action throws;
                // the exception still propagates to the caller.
                IsBusy = false;
            }
        }

        protected async Task ShowBussyIndicatorAsync(Func<Task> func)
        {
            if (IsBusy == true) return;
            IsBusy = true;

            try
            {
                // IsBusy stays true for the whole await, so a second call made while this task is
                // pending returns at the guard above without running.
                await func();
            }
            finally
            {
                IsBusy = false;
            }
        }

        protected void MethodEnteringLog(string className, string methodName) => App.NLogLogger.Info("Entering: {0} => {1}", className, methodName);
        protected void MethodExitingLog(string className, string methodName) => App.NLogLogger.Info("Exiting: {0} => {1}", className, methodName);
        protected void CommandInvokedLog(string className, string commandName) => App.NLogLogger.Info("{0} => Executing command: {1}", className, commandName);
        protected void MessageReceivedLog(string className, string messageName, string methodCalled) => App.NLogLogger.Info("{0} => Received message: {1} => Executing: {2}", className, messageName, methodCalled);

        #region Navigation

        /// <summary>
        /// Each navigation helper hands off to the App instance and relies on Application.Current
        /// being of type App.
        /// </summary>
        public async Task PopAsync() => await (Application.Current as App).OnNavgationPop(this);
        public async Task PopToRootAsync() => await (Application.Current as App).OnNavigationPopToRoot();

        public async Task NavigateAsync(bool isModal, Page page)
        {
            await (Application.Current as App).OnNavigationPush(new NavigationPushMessageArgs
            {
                IsModal = isModal,
                Page = page
            });
        }

        /// <summary>
        /// Overrides should call base so that the subscription made here is removed again in
        /// OnDisappearing.
        /// </summary>
        public virtual void OnAppearing()
        {
            _isInForground = true;

            MessagingCenter.Subscribe<App>(this, "IsUserGoldUpdate", OnIsUserGoldUpdate);
        }

        void OnIsUserGoldUpdate(App obj)
        {
            IsUserGold = App.IsUserGold;
        }

        public virtual void OnDisappearing()
        {
            _isInForground = false;

            // While the page is hidden, gold-status changes are not received, and OnAppearing does
            // not re-read App.IsUserGold; IsUserGold only changes again when the next update
            // message arrives.
            MessagingCenter.Unsubscribe<App>(this, "IsUserGoldUpdate");
        }
        #endregion
        #endregion
    }
}
