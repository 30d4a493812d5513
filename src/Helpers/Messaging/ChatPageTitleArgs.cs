namespace MivoVan.Helpers.Messaging
{
    /// <summary>
    /// Payload of "ChatPageUpdateTitle": the chat partner's name and online state.
    /// </summary>
    public class ChatPageTitleArgs
    {
        public string Title { get; set; }

        public string Subtitle { get; set; }
    }
}
