/*
 * Lets the user choose a map point, either by tapping or by searching a typed name, and returns
 * that point and its address when the page closes. InitializeMapCommand must run first with the
 * map control, because PinToMap and the tap handler use _map. It takes a start position from
 * App.LastLocation, then the device location, then fixed defaults, pins that position and
 * subscribes to taps. Each tap or search moves the single pin and updates _selectedLocation and
 * LocationName. CloseExec stores the choice in App.LastLocation, pops the page and publishes two
 * "ReceiveLocation" messages.
 */
using System;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Maps;

using System.Linq;
using Acr.UserDialogs;
using MivoVan.Helpers;
using MivoVan.Models;
using MivoVan.Services;
using MivoVan.UserControls;
using Location = MivoVan.Models.Location;
using System.Threading.Tasks;

namespace MivoVan.ViewModels
{
    public class LocationPickViewModel : BaseViewModel
    {
        private const double DefaultLat = 47.99027218;
        private const double DefaultLong = 13.1815269;
        /// <summary>
        /// Passed to GetCurrentLocation when no earlier location is known.
        /// </summary>
        private const int LocationTimeout = 20000;

        /// <summary>
        /// Starts from the last chosen location, or from the default coordinates if there is none,
        /// so closing before any tap still returns a location.
        /// </summary>
        private Location _selectedLocation = App.LastLocation ?? new Location(DefaultLat, DefaultLong);
        /// <summary>
        /// Null until InitializeMapExec receives the map.
        /// </summary>
        private ExtMap _map;
        private string _locationName;

        public string LocationName
        {
            get { return _locationName; }
            set
            {
                if (_locationName == value) return;
                _locationName = value;
                OnPropertyChanged(nameof(LocationName));
            }
        }

        public ICommand CloseCommand => new Command(CloseExec);

        public ICommand InitializeMapCommand
        {
            get
            {
                return new Command<object>(async param =>
                {
                    await InitializeMapExec(param);
                });
            }
        }

        private async void CloseExec()
        {
            CommandInvokedLog(nameof(LocationPickViewModel), "CloseCommand");
            // Stored so that the next time this page opens, it starts at this point.
            App.LastLocation = _selectedLocation;
            await PopAsync();
            // Both messages share the name but carry different argument types, the Location and
            // then the address string. MessagingCenter matches each one to subscribers by that
            // type.
            MessagingCenter.Send(this, "ReceiveLocation", _selectedLocation);
            MessagingCenter.Send(this, "ReceiveLocation", _locationName);
        }

        private async Task InitializeMapExec(object param)
        {
            CommandInvokedLog(nameof(LocationPickViewModel), "InitializeMapCommand");
            // Any parameter that is not an ExtMap makes the command do nothing.
            if (param is ExtMap map)
            {
                _map = map;
            }
            else
            {
                return;
            }

            await ShowBussyIndicatorAsync(async () =>
            {
                // The device location is queried only when no earlier location exists.
                if (App.LastLocation == null)
                {
                    var locationHelper = new LocationHelper();
                    Location lastLocation = null;

                    // Any failure, including a timeout, is swallowed, so App.LastLocation stays
                    // null and the defaults below are used.
                    try
                    {
                        lastLocation = await locationHelper.GetCurrentLocation(LocationTimeout);
                    }
                    catch (Exception)
                    {
                    }

                    App.LastLocation = lastLocation;
                }

                // For example, if the device lookup failed, the pin goes to
                // DefaultLat/DefaultLong.
                PinToMap(new Position(App.LastLocation?.Latitude ?? DefaultLat, App.LastLocation?.Longitude ?? DefaultLong));

                _map.Tapped += OnMapTap;
            });
            // Runs after the busy block finishes and names the starting point through reverse
            // geocoding.
            await FindLocationByLatLng(App.LastLocation?.Latitude ?? DefaultLat, App.LastLocation?.Longitude ?? DefaultLong);
        }

        private void PinToMap(Position position)
        {
            // The old pin is cleared first, so the map holds at most one pin.
            _map.Pins.Clear();
            // Address takes LocationName as it is at this moment, which is why the tap handler
            // fetches the name before pinning.
            _map.Pins.Add(new Pin { Position = position, Label = "Selected Location", Address = LocationName });

            _selectedLocation = new Location(position.Latitude, position.Longitude);

            _map.MoveToRegion(MapSpan.FromCenterAndRadius(position, Distance.FromMiles(1)));
        }

        private async void OnMapTap(object sender, MapTapEventArgs e)
        {
            // The reverse lookup runs first, so the new pin shows the new address.
            await FindLocationByLatLng(e.Position.Latitude, e.Position.Longitude);
            PinToMap(e.Position);
        }

        public ICommand FindLocationByNameCommand => new Commands.AsyncCommand(FindLocationByNameExec);

        private async Task FindLocationByNameExec(object arg)
        {
            CommandInvokedLog(nameof(LocationPickViewModel), "FindLocationByNameCommand");

            await ShowBussyIndicatorAsync(async () =>
            {
                var googleMapsService = new GoogleMapsService();
                // Forward-geocodes whatever text is in LocationName.
                var googleResponse = await googleMapsService.GetGeocodeAsync(LocationName);

                if (googleResponse.IsSuccess)
                {
                    // Only the first result is used. A successful response with no results changes
                    // nothing and shows no message.
                    var item = googleResponse.GeocodeDto.results.FirstOrDefault();

                    if (item != null)
                    {
                        // The typed text is replaced with the formatted address.
                        LocationName = item.formatted_address;
                        PinToMap(new Position(item.geometry.location.lat, item.geometry.location.lng));
                    }
                }
                else
                {
                    await ShowMessageDialog(AppResources.GetString("Appname") ?? "", "Location not found.", "OK");
                }
            });
        }

        private async Task FindLocationByLatLng(double latitiude, double longitude)
        {
            await ShowBussyIndicatorAsync(async () =>
            {
                var googleMapsService = new GoogleMapsService();
                var googleResponse = await googleMapsService.GetReverseGeocodeAsync(latitiude, longitude);

                if (googleResponse.IsSuccess)
                {
                    var item = googleResponse.GeocodeDto.results.FirstOrDefault();

                    if (item != null)
                    {
                        // If the lookup fails, the name stays as it was, and on a tap the pin
                        // still moves.
                        LocationName = item.formatted_address;
                    }
                }
                else
                {
                    await ShowMessageDialog(AppResources.GetString("Appname") ?? "", "Location not found.", "OK");
                }
            });
        }
    }
}
