// The start of the stand-in phone: `dotnet run --project stubs/Phone -- [ApiBaseUrl] [files folder]`.
// It opens the app as the launcher would and prints what the user would see (pages, titles,
// popups, toasts, opened links) until it is stopped.
using System;
using System.Threading;
using System.Threading.Tasks;
using Android.OS;

namespace MivoVan.Droid
{
    public static class Phone
    {
        const string DefaultApiBaseUrl = "http://127.0.0.1:5080/";

        /// <summary>
        /// The server the app talks to: the first argument, else the MIVOVAN_API_BASE_URL setting,
        /// else the server stand-in on this machine.
        /// </summary>
        public static string ApiBaseUrl { get; private set; } = DefaultApiBaseUrl;

        /// <summary>
        /// Starts the app on the phone's main thread. filesDir is the app's private files folder
        /// (settings, saved login, offline store); the same folder gives the same phone again.
        /// </summary>
        public static Task<App> StartAsync(string apiBaseUrl, string filesDir = null)
        {
            ApiBaseUrl = apiBaseUrl.EndsWith("/") ? apiBaseUrl : apiBaseUrl + "/";

            if (filesDir != null)
                Android.App.Application.FilesDir = filesDir;

            return Looper.MainLooper.Invoke(() =>
            {
                var activity = new MainActivity();
                activity.OnCreate(null);
                return activity.App;
            });
        }

        static async Task Main(string[] args)
        {
            var apiBaseUrl = args.Length > 0 ? args[0] : Environment.GetEnvironmentVariable("MIVOVAN_API_BASE_URL") ?? DefaultApiBaseUrl;
            // The phone's position, "lat,lon"; without it the phone has none.
            Plugin.Geolocator.GeolocatorImplementation.SetPosition(Environment.GetEnvironmentVariable("MIVOVAN_POSITION"));

            await StartAsync(apiBaseUrl, args.Length > 1 ? args[1] : null);
            Console.WriteLine("[phone] running against " + ApiBaseUrl + "; Ctrl+C stops it");
            await Task.Delay(Timeout.Infinite);
        }
    }
}
