/*
 * Holds a single, process-wide SignalR connection to "chatHub". Incoming hub calls are relayed
 * through MessagingCenter: "MessageNotification" becomes "NotificationMessage" and
 * "SendUserMessage" becomes "UserMessageRecived". Connect sends the user's GUID as a header and
 * starts the connection, and SendMessageToUser sends only while connected. Disconnect stops the
 * connection and clears the singleton, so the next Instance access builds a new connection with
 * fresh handlers.
 */
using Microsoft.AspNet.SignalR.Client;
using System;
using System.Threading.Tasks;
using MivoVan.Models.Tables;
using MivoVan.Helpers.Messaging;
using Xamarin.Forms;

namespace MivoVan.Services
{
	public class SignalRService
	{
		#region members

		/// <summary>
		/// This lock protects lazy creation of the singleton in Instance.
		/// </summary>
		private static readonly object _instanceLock = new object();
		private static SignalRService _instance;
		private  HubConnection _hubConnection;
		private  IHubProxy _hubProxy;
        /// <summary>
        /// Set for the duration of Connect, so a second call made meanwhile returns at once.
        /// </summary>
        private bool _isConnecting;
        private ICredentialsService _CredentialsService = DependencyService.Get<ICredentialsService>();
        #endregion

		private SignalRService()
        {
			// The URL is built by plain concatenation, so ApiBaseUrl must end with "/" for the
			// path to end in "/signalr".
			_hubConnection = new HubConnection(AppConfig.ApiBaseUrl + "signalr");

			_hubProxy = _hubConnection.CreateHubProxy("chatHub");

			// Handlers are registered before Start, so they are active from the first connection.
			_hubProxy.On<string>("MessageNotification",
				(message) => MessageNotificationRecived(message));

			_hubProxy.On<MessageChat>("SendUserMessage",
                (message) => UserMessageRecived(message));
		}

		private void MessageNotificationRecived(string message)
		{
			// The incoming string payload is not used. Subscribers always receive a Received event
			// with the action "Message".
			MessagingCenter.Send(this, "NotificationMessage", new NotificationMessageArgs { 
                PushNotificationEventType = PushNotificationEventType.Received,
                Action = "Message"
            });
		}

		private void UserMessageRecived(MessageChat message)
		{
			MessagingCenter.Send(this, "UserMessageRecived", message);
		}

		public async Task SendMessageToUser(MessageChat message)
		{
			// When the connection is not in the Connected state, the message is dropped without an
			// error.
			if (_hubConnection.State != ConnectionState.Connected)
				return;

			var sendMsgTask = _hubProxy.Invoke("SendUserMessage", message);

			try
			{
				await sendMsgTask;
			}
			catch (Exception e)
			{
				// Flattening unwraps nested AggregateExceptions so each underlying hub error is
				// logged separately; a cancelled send has no Exception, so the caught one is logged.
				var ex = sendMsgTask.Exception?.Flatten() ?? new AggregateException(e);

				foreach (var inner in ex.InnerExceptions)
				{
					App.NLogLogger.Error(inner, inner.Message);
				}
			}
		}

		#region singleton

		public static SignalRService Instance
        {
            get
            {
                // Double-checked locking: the lock is taken only while no instance exists, and the
                // second check stops two threads from each creating one.
                if (_instance == null)
                {
                    lock (_instanceLock)
                    {
                        if (_instance == null)
                        {
                            _instance = new SignalRService();
                        }
                    }
                }
                return _instance;
            }
        }

		#endregion

		#region Connection 

		public async Task Connect()
        {
            if (_isConnecting)
                return;

            _isConnecting = true;

            // The header is set before Start so the server receives it with the connection. It is
            // read on every Connect, so a newly logged-in user's GUID is sent.
            _hubConnection.Headers["userGuid"] = DependencyService.Get<ICredentialsService>().UserGuid.ToString();

            var startTask = _hubConnection.Start();

            try
            {
                // Errors from Start are logged and swallowed, so callers cannot tell from the task
                // whether the connection succeeded.
                await startTask;
            }
            catch (Exception ex)
            {
                // A cancelled start has no Exception, so the caught one is logged.
                var e = startTask.Exception?.Flatten() ?? new AggregateException(ex);

                foreach (var innerE in e.InnerExceptions)
                {
                    App.NLogLogger.Error(innerE, innerE.Message);
                }
            }
            finally
            {
                // Clearing the flag in finally allows Connect to be tried again after a failure.
                _isConnecting = false;
            }
        }

        public void Disconnect()
        {
            try
            {
                _hubConnection.Stop();
                // The singleton is cleared only if Stop does not throw. Code that already holds
                // the old instance keeps its stopped connection.
                _instance = null;
            }
            catch (Exception e)
            {
                App.NLogLogger.Error(e, e.Message);
            }
        }

		#endregion
	}
}
