/*
 * Connects the push-notification plugin to the app and to the backend's device-token endpoints.
 * One lazily built instance subscribes to two topics and attaches token-refresh, opened and
 * received handlers during construction. If an access token is stored, it also uploads the device
 * token. Both event handlers copy payload keys into NotificationMessageArgs, with missing keys
 * becoming empty strings, and broadcast the result through MessagingCenter. An opened notification
 * whose action is "Message" and that carries a tag instead requests a chat room. Upload and delete
 * both need an access token; only delete accepts one from the caller.
 */
using MivoVan.Helpers;
using MivoVan.Helpers.Messaging;
using MivoVan.Models.Api.Fcm;
using Plugin.FirebasePushNotification;
using Plugin.FirebasePushNotification.Abstractions;
using System;
using System.Threading.Tasks;
using MivoVan.Models.Api;
using Xamarin.Forms;

namespace MivoVan.Services
{
    public class FcmService
    {
        //Singleton 
        private static readonly Lazy<FcmService> LazyInstance = new Lazy<FcmService>(() =>
            new FcmService(DependencyService.Get<ICredentialsService>()));

        private readonly ICredentialsService _credentialsService;
        /// <summary>
        /// Set on the first Initialize call and never cleared, so later calls return early and the
        /// plugin handlers are attached only once for this instance.
        /// </summary>
        private bool _isInitialized;

        /// <summary>
        /// Private, so the only instance is the one Lazy builds. Lazy's default mode runs the
        /// factory once, and the Initialize call here attaches the handlers as soon as Instance is
        /// first read.
        /// </summary>
        private FcmService(ICredentialsService credentialsService)
        {
            this._credentialsService = credentialsService;
            this.Initialize();
        }

        //This will return the initialized, singleton instance of FcmService
        public static FcmService Instance => LazyInstance.Value; 


        /// <summary>
        /// Looked up from DependencyService on each use rather than stored.
        /// </summary>
        private MivoVanApiProxyFcm _proxy => DependencyService.Get<MivoVanApiProxyFcm>();

        private void Current_OnNotificationReceived(object source, FirebasePushNotificationDataEventArgs e)
        {
            // Sent at once. Unlike the opened handler, this one does not read the "tag" key, so
            // Tag is not set here.
            MessagingCenter.Send<FcmService, NotificationMessageArgs>(this, "NotificationMessage",
                new NotificationMessageArgs
                {
                    PushNotificationEventType = PushNotificationEventType.Received,
                    Message = e.Data.ContainsKey("message") ? e.Data["message"].ToString() : string.Empty,
                    Action = e.Data.ContainsKey("action") ? e.Data["action"].ToString() : string.Empty,
                    Title = e.Data.ContainsKey("title") ? e.Data["title"].ToString() : string.Empty,
                    MarketingUrl = e.Data.ContainsKey("landingLink") ? e.Data["landingLink"].ToString() : string.Empty
                }); 
        }

        private void Current_OnNotificationOpened(object source, FirebasePushNotificationResponseEventArgs e)
        {
            App.NLogLogger.Info("Entering: FcmService => Current_OnNotificationOpened");

            var message = new NotificationMessageArgs
            {
                PushNotificationEventType = PushNotificationEventType.Opened,
                Message = e.Data.ContainsKey("message") ? e.Data["message"].ToString() : string.Empty,
                Action = e.Data.ContainsKey("action") ? e.Data["action"].ToString() : string.Empty,
                Title = e.Data.ContainsKey("title") ? e.Data["title"].ToString() : string.Empty,
                MarketingUrl = e.Data.ContainsKey("landingLink") ? e.Data["landingLink"].ToString() : string.Empty,
                Tag = e.Data.ContainsKey("tag") ? e.Data["tag"].ToString() : string.Empty
            }; 

            // Action is compared ignoring case, so action "message" with tag "17" requests chat
            // room "17". Action "Message" with a blank tag, or any other action, goes to the
            // delayed broadcast instead.
            if ("Message".Equals(message.Action, StringComparison.OrdinalIgnoreCase) &&
                !string.IsNullOrWhiteSpace(message.Tag))
            {
                MessagingCenter.Send<FcmService, string>(this, "ShowChatRoom", message.Tag); 
            }
            else
            {
                App.NLogLogger.Info("Entering: FcmService => Current_OnNotificationOpened  - else");
                // The five-second delay is not awaited, so the handler returns while the broadcast
                // is still pending; the message sent is the object built above.
                Task.Delay(TimeSpan.FromSeconds(5)).ContinueWith(t =>
                {
                    MessagingCenter.Send(this, "NotificationMessage",
                        message);
                }); 
            }
            // Debug.WriteLine calls are dropped outside DEBUG builds, so this loop writes nothing
            // in release.
            foreach (var data in e.Data)
            {
                System.Diagnostics.Debug.WriteLine($"{data.Key} - {data.Value}");
            }

            if (!string.IsNullOrEmpty(e.Identifier))
            {
                System.Diagnostics.Debug.WriteLine($"ActionId: {e.Identifier}");
            }
        }

        /// <summary>
        /// Declared async void to fit the plugin's event signature. It uploads the plugin's current
        /// Token, not a value taken from the event args, and the response is discarded.
        /// </summary>
        private async void Current_OnTokenRefresh(object source, FirebasePushNotificationTokenEventArgs e)
        {
            await this.UploadDeviceFcmTokenAsync().ConfigureAwait(continueOnCapturedContext:false); 
        }

        public void Initialize()
        {
            
            if(this._isInitialized)
            {
                return; 
            }

            this._isInitialized = true;          

            // The topic names are fixed; subscribing happens once per instance because of the
            // guard above.
            CrossFirebasePushNotification.Current.Subscribe("marketing");
            CrossFirebasePushNotification.Current.Subscribe("feed");

            CrossFirebasePushNotification.Current.OnTokenRefresh += this.Current_OnTokenRefresh;

            CrossFirebasePushNotification.Current.OnNotificationOpened += Current_OnNotificationOpened;
            CrossFirebasePushNotification.Current.OnNotificationReceived += Current_OnNotificationReceived;

            // The device token is uploaded only when a user is logged in. The task is started but
            // not awaited, so Initialize returns before the upload finishes and its result is
            // never seen.
            if (!string.IsNullOrWhiteSpace(this._credentialsService.AccessToken))
            {
                this.UploadDeviceFcmTokenAsync().ConfigureAwait(false); 
            }
        }

        public async Task<BaseResponse> UploadDeviceFcmTokenAsync()
        {
            return await this.UploadDeviceFcmTokenAsync(CrossFirebasePushNotification.Current.Token).ConfigureAwait(false); 
        }

        /// <summary>
        /// The auth token is checked first, so when both tokens are missing the result reads
        /// "Missing auth token". The device token is checked with IsNullOrEmpty, so a
        /// whitespace-only device token is still sent.
        /// </summary>
        private async Task<BaseResponse> UploadDeviceFcmTokenAsync(string deviceFcmToken)
        {
            if (string.IsNullOrWhiteSpace(this._credentialsService.AccessToken))
            {
                return BaseResponse.GetFailed("Missing auth token");
            }

            if (string.IsNullOrEmpty(deviceFcmToken))
            {
                return BaseResponse.GetFailed("Missing device token");
            }

            // DeviceType takes the Xamarin.Forms platform name, such as "iOS" or "Android".
            var fcmTokenModel = new FCMTokenModel
            {
                DeviceType=Device.RuntimePlatform,
                FcmTokenValue = deviceFcmToken
            };

            fcmTokenModel.ProjectName = ProjectNames.LanveZa;

            return await this._proxy.AddDeviceFcmTokenAsync(this._credentialsService.AccessToken, fcmTokenModel).ConfigureAwait(false);
        }
        /// <summary>
        /// Passing an access token lets the device token be removed after the stored credentials no
        /// longer hold one; null falls back to the stored token.
        /// </summary>
        public async Task<BaseResponse> DeleteDeviceFcmTokenAsync(string accessToken = null)
        {
            return await this.DeleteDeviceFcmTokenAsync(CrossFirebasePushNotification.Current.Token,accessToken).ConfigureAwait(false);
        }

        private async Task<BaseResponse> DeleteDeviceFcmTokenAsync(string deviceFcmToken, string accessToken)
        {
            // The guard checks the token that will be sent, so a token passed in still works after
            // the stored credentials are gone.
            accessToken = accessToken ?? this._credentialsService.AccessToken;
            if (string.IsNullOrWhiteSpace(accessToken))
            {
                return BaseResponse.GetFailed("Missing auth token");
            }

            // Unlike upload, the device token is sent here without an emptiness check.
            return await this._proxy.RemoveDeviceFcmTokenAsync(accessToken, deviceFcmToken).ConfigureAwait(false); 
        }
    }
}
