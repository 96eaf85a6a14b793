// Stand-in for Shiny.Locations (package not served here): the geofence region, its states and a position. Nothing
// here monitors regions; the app's own geofence service does that.
namespace Shiny.Locations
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

    public enum GeofenceState
    {
        Unknown,
        Entered,
        Exited
    }

    public class GeofenceRegion
    {
        public GeofenceRegion(string identifier, Position center, Distance radius)
        {
            Identifier = identifier;
            Center = center;
            Radius = radius;
        }

        public string Identifier { get; }
        public Position Center { get; }
        public Distance Radius { get; }
        public bool SingleUse { get; set; }
        public bool NotifyOnEntry { get; set; } = true;
        public bool NotifyOnExit { get; set; } = true;
    }
}
