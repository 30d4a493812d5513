namespace MivoVan.Helpers.Messaging
{
    /// <summary>
    /// Received: delivered while the app runs. Opened: the user tapped the notification.
    /// </summary>
    public enum PushNotificationEventType
    {
        Received,
        Opened
    }
}
