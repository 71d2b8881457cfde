// Stand-in for Xamarin.Forms.Maps: a plain map view that holds the region it shows (there is no renderer to draw tiles).
namespace Xamarin.Forms.Maps
{
    public readonly struct Position
    {
        public Position(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        public double Latitude { get; }

        public double Longitude { get; }
    }

    /// <summary>A region: its centre and how many degrees it spans each way.</summary>
    public class MapSpan
    {
        public MapSpan(Position center, double latitudeDegrees, double longitudeDegrees)
        {
            Center = center;
            LatitudeDegrees = latitudeDegrees;
            LongitudeDegrees = longitudeDegrees;
        }

        public Position Center { get; }

        public double LatitudeDegrees { get; }

        public double LongitudeDegrees { get; }
    }

    public class Map : View
    {
        public Map(MapSpan region) => VisibleRegion = region;

        public MapSpan VisibleRegion { get; }
    }
}
