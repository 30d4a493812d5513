/*
 * Exposes configuration values through static properties, reading most of them from a platform
 * IAppConfig that is resolved once when the class is first used.
 */
using Xamarin.Forms;

namespace MivoVan
{
    static class AppConfig
    {
        internal static string ApiBaseUrl => _instance.ApiBaseUrl;
        internal static string HockeyAppId => _instance.HockeyAppId;
        internal static string AdmobAppId => _instance.AdmobAppId;
        internal static string AdmobAdId => _instance.AdmobAdId;
        internal static string GoogleMapsBaseUrl => _instance.GoogleMapsBaseUrl;
        internal static string GoogleMapsApiKey => "YOUR_GOOGLE_MAPS_API_KEY";

        /// <summary>
        /// DependencyService.Get returns null when no implementation is registered, so any property
        /// that reads _instance would then throw.
        /// </summary>
        private static readonly IAppConfig _instance = Xamarin.Forms.DependencyService.Get<IAppConfig>(Xamarin.Forms.DependencyFetchTarget.GlobalInstance);
    }
}
