/*
 * Classifies the distance between two Xamarin.Essentials locations against an accuracy threshold
 * in metres, and converts a location to a Shiny Position.
 */
using Ixnovik.Abstractions.Maps;
using static Ixnovik.Constants.Geolocation;
using Shiny.Locations;
using Xamarin.Essentials;

namespace Ixnovik.Extensions {
    public static class LocationExtensions {

        public static Ixnovik.Abstractions.Maps.Distance DistanceTo(this Location location, Location destination, double accuracy) {
            // A negative accuracy on either fix, or one coarser than the threshold, yields Invalid
            // with distance −1.
            if(location.Accuracy < 0 || destination.Accuracy < 0 || location.Accuracy > accuracy || destination.Accuracy > accuracy) {
                return new Ixnovik.Abstractions.Maps.Distance(Ixnovik.Constants.Geolocation.Distance.Invalid, -1);
            }

            // CalculateDistance returns kilometres, and ×1000 gives metres to compare with
            // accuracy. E.g. with accuracy 50, 30 m is Arriving and 80 m is Far.
            var distance = location.CalculateDistance(destination, DistanceUnits.Kilometers) * 1000;

            return new Ixnovik.Abstractions.Maps.Distance(distance > accuracy ? Ixnovik.Constants.Geolocation.Distance.Far :
                           distance <= accuracy ? Ixnovik.Constants.Geolocation.Distance.Arriving
                                                : Ixnovik.Constants.Geolocation.Distance.Near, distance);
        }

        /// <summary>
        /// Only latitude and longitude are carried over.
        /// </summary>
        public static Position ToShinyPosition(this Location location) => new Position(location.Latitude, location.Longitude);
    }
}
