// Stand-in of the Android platform types that the shared code and the Droid services use.
// Nothing is drawn: what the user would see (a toast) is printed on the console, the phone's "screen".
using System;

namespace Android.Content
{
    public class Context
    {
        public const string ClipboardService = "clipboard";

        static readonly ClipboardManager _clipboard = new ClipboardManager();

        public object GetSystemService(string name) => name == ClipboardService ? _clipboard : null;
    }

    public class ClipboardManager
    {
        public string Text { get; set; }
    }
}

namespace Android.App
{
    public class Activity : Android.Content.Context
    {
        public bool IsFinishing { get; private set; }

        public void Finish()
        {
            IsFinishing = true;
            Console.WriteLine("[activity] finished");
        }
    }

    public class Application : Android.Content.Context
    {
        public static Android.Content.Context Context { get; } = new Application();

        /// <summary>
        /// The app's private files folder: settings, accounts and the offline store live here.
        /// The phone (or a test) points it at a folder of this machine before the app starts.
        /// </summary>
        public static string FilesDir { get; set; } =
            System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "mivovan-phone");
    }
}

namespace Android.Runtime
{
    /// <summary>Marks members the linker keeps; nothing links here.</summary>
    [AttributeUsage(AttributeTargets.All)]
    public sealed class PreserveAttribute : Attribute
    {
    }
}

namespace Android.Graphics
{
    /// <summary>A decoded image: here the file it was loaded from.</summary>
    public class Bitmap
    {
        public Bitmap(string file) => File = file;

        public string File { get; }
    }
}

namespace Android.Widget
{
    public enum ToastLength
    {
        Short,
        Long
    }

    public class Toast
    {
        readonly string _text;

        Toast(string text) => _text = text;

        public static Toast MakeText(Android.Content.Context context, string text, ToastLength duration) => new Toast(text);

        public void Show() => Console.WriteLine("[toast] " + _text);
    }
}
