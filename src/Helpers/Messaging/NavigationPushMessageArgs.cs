using Xamarin.Forms;

namespace MivoVan.Helpers.Messaging
{
    /// <summary>
    /// Payload of "NavigationPushMessage": the page to push and whether it goes on the modal stack.
    /// </summary>
    public class NavigationPushMessageArgs
    {
        public Page Page { get; set; }

        public bool IsModal { get; set; }
    }
}
