// Stand-in of Acr.UserDialogs (the loading overlay only): package not served here.
// The overlay is "drawn" on the console, the phone's screen.
using System;

namespace Acr.UserDialogs
{
    public enum MaskType
    {
        Black,
    }

    public class UserDialogs
    {
        UserDialogs()
        {
        }

        public static UserDialogs Instance { get; } = new UserDialogs();

        public bool IsLoading { get; private set; }

        public void ShowLoading(string title = null, MaskType? maskType = null)
        {
            IsLoading = true;
            Console.WriteLine("[loading] " + title);
        }

        public void HideLoading()
        {
            if (!IsLoading)
                return;
            IsLoading = false;
            Console.WriteLine("[loading] hidden");
        }
    }
}
