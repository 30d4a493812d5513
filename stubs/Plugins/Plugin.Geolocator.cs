// Stand-in of Xam.Plugin.Geolocator (Plugin.Geolocator, Plugin.Geolocator.Abstractions): package not served here.
// The phone's position is a setting of this phone: the phone's start sets it from MIVOVAN_POSITION ("lat,lon"),
// a test with GeolocatorImplementation.SetPosition. With none set the phone has no fix and answers no position.
using System;
using System.Globalization;
using System.Threading.Tasks;
using Plugin.Geolocator.Abstractions;

namespace Plugin.Geolocator.Abstractions
{
    public class Position
    {
        public Position(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        public double Latitude { get; }
        public double Longitude { get; }
    }
}

namespace Plugin.Geolocator
{
    public static class CrossGeolocator
    {
        public static GeolocatorImplementation Current { get; } = new GeolocatorImplementation();
    }

    public class GeolocatorImplementation
    {
        static Position _position;

        internal GeolocatorImplementation()
        {
        }

        /// <summary>The phone's position, or null at once when it has none (no fix to wait for).</summary>
        public Task<Position> GetPositionAsync(TimeSpan? timeout = null) => Task.FromResult(_position);

        /// <summary>Puts the phone at the position; null leaves it without one.</summary>
        public static void SetPosition(Position position)
        {
            _position = position;
            Console.WriteLine(position == null ? "[position] none" : $"[position] {position.Latitude.ToString(CultureInfo.InvariantCulture)},{position.Longitude.ToString(CultureInfo.InvariantCulture)}");
        }

        /// <summary>Puts the phone at "lat,lon" (invariant culture); null or blank leaves it without a position.</summary>
        public static void SetPosition(string latLon)
        {
            if (string.IsNullOrWhiteSpace(latLon))
            {
                SetPosition((Position)null);
                return;
            }
            var parts = latLon.Split(',');
            if (parts.Length != 2
                || !double.TryParse(parts[0].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out var latitude)
                || !double.TryParse(parts[1].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out var longitude))
                throw new FormatException("A position is \"latitude,longitude\", e.g. 48.2082,16.3738: " + latLon);
            SetPosition(new Position(latitude, longitude));
        }
    }
}
