// Stand-in of the Android head's MainActivity (src/Droid/MainActivity.cs, which needs the Android
// workload): it starts Forms and the plug-ins the same way and loads the app. The toolbar it would
// draw is printed on the console instead.
using Android.OS;
using Plugin.CurrentActivity;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace MivoVan.Droid
{
    public class MainActivity : FormsAppCompatActivity, MivoVan.Models.IMainActivity
    {
        string _title;

        public App App { get; private set; }

        public void OnCreate(Bundle bundle)
        {
            Forms.Init(this, bundle);
            CrossCurrentActivity.Current.Activity = this;
            SQLitePCL.Batteries.Init();

            App = new App();
            LoadApplication(App);
        }

        public void SetTitle(string title) => ShowTitle(title);

        public void SetSubtitle(string subtitle) => System.Console.WriteLine("[subtitle] " + subtitle);

        public void SetIcon(Android.Graphics.Bitmap bm) => ShowTitle("(" + bm?.File + ")");

        void ShowTitle(string title)
        {
            if (title != _title)
                System.Console.WriteLine("[title] " + title);
            _title = title;
        }
    }
}
