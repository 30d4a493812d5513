namespace MivoVan.Helpers.Messaging
{
    /// <summary>
    /// MessagingCenter message names; each value is the literal its subscribers listen for.
    /// </summary>
    public static class MessengerMessageConstant
    {
        public const string NavigationPush = "NavigationPushMessage";
        public const string NavigationPop = "NavigationPopMessage";
        public const string FiltersUpdated = "FiltersUpdatedMessage";
        public const string HideBlockedProfile = "HideBlockedProfile";
    }
}
