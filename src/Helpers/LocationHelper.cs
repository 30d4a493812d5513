using System;
using System.Threading.Tasks;
using MivoVan.Models;
using MivoVan.Services;
using Plugin.Geolocator;
using Xamarin.Forms;

namespace MivoVan.Helpers
{
    /// <summary>
    /// The device's position, for the home grid (sent to the server before users are loaded) and
    /// for the location picker. When the phone gives no position, GetCurrentLocation gives null and
    /// SendCurrentLocation false, which the callers treat as "location unavailable".
    /// </summary>
    public class LocationHelper
    {
        private const int LocationTimeout = 20000;

        /// <summary>
        /// True when the position was found and the server took it.
        /// </summary>
        public async Task<bool> SendCurrentLocation()
        {
            App.NLogLogger.Info("Entering: LocationHelper => SendCurrentLocation");

            var location = await GetCurrentLocation(LocationTimeout);
            if (location == null)
            {
                App.NLogLogger.Info("Exiting: LocationHelper => SendCurrentLocation, no position");
                return false;
            }

            var accessToken = DependencyService.Get<ICredentialsService>().AccessToken;
            var response = await DependencyService.Get<MivoVanApiProxyProfile>().UpdateLocationAsync(accessToken, location);

            App.NLogLogger.Info("Exiting: LocationHelper => SendCurrentLocation");
            return response.IsSuccess;
        }

        public async Task<Location> GetCurrentLocation(int timeoutMs)
        {
            var position = await CrossGeolocator.Current.GetPositionAsync(TimeSpan.FromMilliseconds(timeoutMs));

            return position == null ? null : new Location(position.Latitude, position.Longitude);
        }
    }
}
