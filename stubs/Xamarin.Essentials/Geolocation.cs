// Stand-in for Xamarin.Essentials Geolocation: the fix is the settings DRAVOTO_LATITUDE and DRAVOTO_LONGITUDE (default -33.8568, 151.2153).
using System.Threading.Tasks;

namespace Xamarin.Essentials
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

    public static class Geolocation
    {
        /// <summary>
        /// Answers at once from the settings and never gives null or throws, unlike
        /// Xamarin.Essentials.
        /// </summary>
        public static Task<Location> GetLocationAsync() => Task.FromResult(new Location(
            DeviceSettings.Number("DRAVOTO_LATITUDE", -33.8568),
            DeviceSettings.Number("DRAVOTO_LONGITUDE", 151.2153)));
    }
}
