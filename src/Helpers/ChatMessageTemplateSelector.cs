/*
 * Picks the data template for a chat message row from two facts. The first is the message type:
 * image, location or text, with any other type getting the error templates. The second is whether
 * the sender's UserId equals the logged-in user's Guid, which is read once when the selector is
 * built. Items that are not ChatMessage, and messages without a User, get null.
 */
using System;
using MivoVan.Models.Api.Profile;
using MivoVan.Services;
using Xamarin.Forms;

namespace MivoVan.Helpers
{
    public class ChatMessageTemplateSelector : DataTemplateSelector
    {
        private Guid _logedInUserGuid;

        public DataTemplate ChatMyTextTemplate { get; set; }
        public DataTemplate ChatMyImageTemplate { get; set; }
        public DataTemplate ChatMyLocationTemplate { get; set; }
        public DataTemplate ChatOtherTextTemplate { get; set; }
        public DataTemplate ChatOtherImageTemplate { get; set; }
        public DataTemplate ChatOtherLocationTemplate { get; set; }

        public DataTemplate ChatMyErrorTemplate { get; set; }
        public DataTemplate ChatOtherErrorTemplate { get; set; }

        public ChatMessageTemplateSelector()
        {
            // The Guid is copied here once. Later changes to the credentials service's UserGuid
            // are not seen by an existing selector.
            var credentials = DependencyService.Get<ICredentialsService>();
            _logedInUserGuid = credentials.UserGuid;
        }

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            var msgChat = item as ChatMessage;

            if (msgChat == null || msgChat.User == null)
            {
                return null;
            }

            if (msgChat.Type == ChatMessageType.Image)
            {
                if (msgChat.User.UserId == _logedInUserGuid)
                    return ChatMyImageTemplate;
                else
                    return ChatOtherImageTemplate;
            }
            else if (msgChat.Type == ChatMessageType.Location)
            {
                if (msgChat.User.UserId == _logedInUserGuid)
                    return ChatMyLocationTemplate;
                else
                    return ChatOtherLocationTemplate;
            }
            else if (msgChat.Type == ChatMessageType.Text)
            {
                if (msgChat.User.UserId == _logedInUserGuid)
                    return ChatMyTextTemplate;
                else
                    return ChatOtherTextTemplate;
            }
            else
            {
                // This branch catches every ChatMessageType other than Image, Location and Text.
                // Those messages still split into "my" and "other" versions by sender.
                if (msgChat.User.UserId == _logedInUserGuid)
                    return ChatMyErrorTemplate;
                else
                    return ChatOtherErrorTemplate;
            }
        }
    }
}
