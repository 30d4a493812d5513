// Stand-in of Xamarin.Forms.Maps: package not served here. Nothing is drawn: the map holds its pins and the
// region it shows.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Xamarin.Forms.Maps
{
    public enum MapType
    {
        Street,
        Satellite,
        Hybrid,
    }

    public struct Position
    {
        public Position(double latitude, double longitude)
        {
            Latitude = Math.Min(Math.Max(latitude, -90), 90);
            // Longitude is stored as given. Xamarin.Forms.Maps also clamps it to the range -180 to
            // 180.
            Longitude = longitude;
        }

        public double Latitude { get; }
        public double Longitude { get; }

        public override string ToString() => $"{Latitude}, {Longitude}";
    }

    public struct Distance
    {
        const double MetersPerMile = 1609.344;

        Distance(double meters) => Meters = meters;

        public double Meters { get; }
        public double Miles => Meters / MetersPerMile;

        public static Distance FromMiles(double miles) => new Distance(miles * MetersPerMile);
    }

    public sealed class MapSpan
    {
        const double MetersPerDegreeLatitude = 111_320;

        MapSpan(Position center, Distance radius)
        {
            Center = center;
            Radius = radius;
            LatitudeDegrees = Math.Min(2 * radius.Meters / MetersPerDegreeLatitude, 180);
            LongitudeDegrees = Math.Min(LatitudeDegrees / Math.Max(Math.Cos(center.Latitude * Math.PI / 180), 1e-6), 360);
        }

        public Position Center { get; }
        public Distance Radius { get; }
        public double LatitudeDegrees { get; }
        public double LongitudeDegrees { get; }

        public static MapSpan FromCenterAndRadius(Position center, Distance radius) => new MapSpan(center, radius);
    }

    public class Pin
    {
        public Position Position { get; set; }
        public string Label { get; set; }
        public string Address { get; set; }
    }

    public class Map : View
    {
        public MapType MapType { get; set; }

        public IList<Pin> Pins { get; } = new ObservableCollection<Pin>();

        /// <summary>The region last moved to (null until then).</summary>
        public MapSpan VisibleRegion { get; private set; }

        /// <summary>
        /// This stub sets VisibleRegion at once. In Xamarin.Forms.Maps the platform renderer
        /// updates it after the map has moved.
        /// </summary>
        public void MoveToRegion(MapSpan mapSpan) => VisibleRegion = mapSpan ?? throw new ArgumentNullException(nameof(mapSpan));
    }
}
