/*
 * Base for geofences that can rebuild themselves from a bare region when it changes state. The
 * region identifier must be a type's full name plus "." and an id. TriggerGeofence creates that
 * type through a constructor that takes (id, region), then calls its OnStatusChanged.
 */
using System.Linq;
using System.Threading.Tasks;
using Shiny;
using Shiny.Locations;

namespace Ixnovik.Abstractions.Maps.Geofences
{
    public abstract class Base : GeofenceRegion
    {
        public abstract void OnStatusChanged(GeofenceState state);

        public Base(string identifier, Position center, Shiny.Distance radius) : base(identifier, center, radius)
        {
        }

        public static async Task TriggerGeofence(GeofenceState newState, GeofenceRegion region)
        {
            // For "A.B.Appointment.42" the id is "42" and the type name is "A.B.Appointment".
            var identifierParts = region.Identifier.Split('.');
            var id = identifierParts.Last();
            var regionType = System.Type.GetType(string.Join(".", identifierParts.Take(identifierParts.Length - 1)));
            // Activator picks the subclass constructor that takes a string id and the region. The
            // id is passed as a string, not a number.
            var geofence = System.Activator.CreateInstance(regionType, id, region) as Base;

            geofence.OnStatusChanged(newState);
        }
    }
}
