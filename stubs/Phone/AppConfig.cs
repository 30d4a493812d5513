// This host's IAppConfig: the server the app talks to, which also answers the geocoding calls. No ad or crash-report account exists here.
using MivoVan.Droid;

[assembly: Xamarin.Forms.Dependency(typeof(PhoneAppConfig))]

namespace MivoVan.Droid
{
    public class PhoneAppConfig : IAppConfig
    {
        public string ApiBaseUrl => Phone.ApiBaseUrl;

        public string HockeyAppId => string.Empty;

        public string AdmobAppId => string.Empty;

        public string AdmobAdId => string.Empty;

        /// <summary>The server stand-in answers the geocoding calls too.</summary>
        public string GoogleMapsBaseUrl => Phone.ApiBaseUrl;
    }
}
