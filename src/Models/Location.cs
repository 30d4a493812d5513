/*
 * Holds a geographic point as latitude and longitude, both required at construction and changeable
 * afterwards.
 */
namespace MivoVan.Models
{
    public class Location
    {
        public Location(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }
        public double Latitude { get; set; }
        public double Longitude { get; set; }
    }
}
