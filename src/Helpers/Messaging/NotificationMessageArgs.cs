namespace MivoVan.Helpers.Messaging
{
    /// <summary>
    /// Payload of "NotificationMessage", raised for FCM pushes and SignalR notifications alike.
    /// </summary>
    public class NotificationMessageArgs
    {
        public PushNotificationEventType PushNotificationEventType { get; set; }

        public string Message { get; set; }

        public string Action { get; set; }

        public string Title { get; set; }

        public string MarketingUrl { get; set; }

        public string Tag { get; set; }
    }
}
