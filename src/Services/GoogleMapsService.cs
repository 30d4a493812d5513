using System;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;
using MivoVan.Models.Api;
using MivoVan.Helpers;

namespace MivoVan.Services
{
    /// <summary>
    /// Calls the Geocoding web service (the public one unless IAppConfig names another address);
    /// both public methods go through SafeRunner so callers get a response object rather than a
    /// raw HTTP failure.
    /// </summary>
    public class GoogleMapsService
    {
        static string BaseUrl => AppConfig.GoogleMapsBaseUrl ?? "https://maps.googleapis.com/maps/api/";
        const string GeocodeEndPoint = "geocode/json?";
     
        public async Task<GeocodeResponse> GetGeocodeAsync(string locationName)
        {
            return await SafeRunner.SafeApiRun(() => { return this.GetGeocodeInternalAsync(locationName); }, nameof(GetGeocodeInternalAsync)); 
        }

        public async Task<GeocodeResponse> GetReverseGeocodeAsync(double latitude, double longitude)
        {
            return await SafeRunner.SafeApiRun(() => { return this.GetRevierseGeocodeInternalAsync(latitude, longitude); }, nameof(GetRevierseGeocodeInternalAsync));
        }


        private async Task<GeocodeResponse> GetGeocodeInternalAsync(string locationName)
        {
            GeocodeResponse geocodeResponse; 
            using (var client = new HttpClient())
            {
                // The name is escaped for the query string, inner spaces becoming '+', e.g.
                // " New York " becomes "New+York". A null name throws.
                var location = WebUtility.UrlEncode(locationName.Trim());
                client.BaseAddress = new System.Uri(BaseUrl);
                var json = await client.GetStringAsync(GeocodeEndPoint + "address=" + location + "&key=" + AppConfig.GoogleMapsApiKey);
                var geocodeDto = JsonConvert.DeserializeObject<GeocodeDto>(json);

                geocodeResponse = new GeocodeResponse()
                {
                    GeocodeDto = geocodeDto
                };

                // Only the status "OK" counts as success; any other status, including an empty
                // result, is returned as the error description with the parsed body still
                // attached.
                if (geocodeDto.status.Equals("OK"))
                {
                    geocodeResponse.IsSuccess = true;
                }
                else
                {
                    geocodeResponse.IsSuccess = false;
                    geocodeResponse.ErrorDescription = geocodeDto.status;
                }
            }
            return geocodeResponse;
        }
        private async Task<GeocodeResponse> GetRevierseGeocodeInternalAsync(double latitude, double longitude)
        {
            GeocodeResponse geocodeResponse;
            using (var client = new HttpClient())
            {
                client.BaseAddress = new System.Uri(BaseUrl);
                // The coordinates are formatted with the invariant culture, so a locale using a
                // decimal comma gives the same query.
                var json = await client.GetStringAsync(FormattableString.Invariant($"{GeocodeEndPoint}latlng={latitude},{longitude}&key={AppConfig.GoogleMapsApiKey}"));
                var geocodeDto = JsonConvert.DeserializeObject<GeocodeDto>(json);

                geocodeResponse = new GeocodeResponse()
                {
                    GeocodeDto = geocodeDto
                };

                if (geocodeDto.status.Equals("OK"))
                {
                    geocodeResponse.IsSuccess = true;
                }
                else
                {
                    geocodeResponse.IsSuccess = false;
                    geocodeResponse.ErrorDescription = geocodeDto.status;
                }
            }
            return geocodeResponse;
        }
    }
}
