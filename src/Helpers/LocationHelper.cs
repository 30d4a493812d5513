using System;
using System.Threading.Tasks;
using MivoVan.Models;

namespace MivoVan.Helpers
{
    /// <summary>
    /// The device's position, for the home grid (sent to the server before users are loaded) and
    /// for the location picker. No position source is wired into the app yet, so no position is
    /// known: GetCurrentLocation gives null and SendCurrentLocation false, which the callers treat
    /// as "location unavailable".
    /// </summary>
    public class LocationHelper
    {
        public Task<bool> SendCurrentLocation() => Task.FromResult(false);

        public Task<Location> GetCurrentLocation(int timeoutMs) => Task.FromResult<Location>(null);
    }
}
