/*
 * Spherical-earth helpers that take degrees: one gives the distance in metres between two points,
 * the other their great-circle midpoint.
 */
using System;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Ixnovik.Helpers
{
    public static class Location
    {
        /// <summary>
        /// Mean earth radius in kilometres; DistanceTo multiplies by 1000 to return metres.
        /// </summary>
        private const int EARTH_RADIUS = 6371;

        /// <summary>
        /// Gets the distance in meters using the spherical law of cosines
        /// </summary>
        public static double DistanceTo(double originLatitude, double destLatitude, double originLongitude, double destLongitude)
        {
            // The arguments come as both latitudes and then both longitudes, unlike the lat/lon
            // pairs GetCenter takes.
            double radOriginLatitude = Math.PI * originLatitude / 180;
            double radOriginLongitude = Math.PI * originLongitude / 180;

            double radDestinationLatitude = Math.PI * destLatitude / 180;
            double radDestinationLongitude = Math.PI * destLongitude / 180;

            // The expanded cosine sum equals cos(lat1)cos(lat2)cos(dLon) + sin(lat1)sin(lat2);
            // rounding can push it slightly past 1 for near-equal points, so it is clamped to
            // [-1, 1] before Acos.
            double angleFromCoordinate = Math.Acos(Math.Min(1.0, Math.Max(-1.0,
                Math.Cos(radOriginLatitude) * Math.Cos(radDestinationLatitude) *
                Math.Cos(radOriginLongitude) * Math.Cos(radDestinationLongitude) +
                Math.Cos(radOriginLatitude) * Math.Sin(radOriginLongitude) *
                Math.Cos(radDestinationLatitude) * Math.Sin(radDestinationLongitude) +
                Math.Sin(radOriginLatitude) * Math.Sin(radDestinationLatitude)
            )));

            // For two points one degree of latitude apart on one meridian, the angle is about
            // 0.017453 rad, so 6371 × 0.017453 × 1000 ≈ 111195 m.
            return EARTH_RADIUS * angleFromCoordinate * 1000;
        }

        /// <summary>
        /// Returns {latitude, longitude} in degrees. For example, (0, 0) and (0, 90) give x = 0, y
        /// = 1, lat3 = 0 and lon3 = atan2(1, 1) = 45°.
        /// </summary>
        public static double[] GetCenter(double lat1, double lon1, double lat2, double lon2)
        {
            // The longitude difference is taken in degrees before lon1 is overwritten with radians
            // below.
            var dLon = DegreeToRadian(lon2 - lon1);

            // convert to radians
            lat1 = DegreeToRadian(lat1);
            lat2 = DegreeToRadian(lat2);
            lon1 = DegreeToRadian(lon1);

            var x = Math.Cos(lat2) * Math.Cos(dLon);
            var y = Math.Cos(lat2) * Math.Sin(dLon);

            var lat3 = Math.Atan2(Math.Sin(lat1) + Math.Sin(lat2), Math.Sqrt((Math.Cos(lat1) + x) * (Math.Cos(lat1) + x) + y * y));
            var lon3 = lon1 + Math.Atan2(y, Math.Cos(lat1) + x);

            var center = new double[] { RadianToDegree(lat3), RadianToDegree(lon3) };

            return center;
        }

        private static double DegreeToRadian(double angle) => Math.PI * angle / 180.0;

        private static double RadianToDegree(double angle) => angle * (180.0 / Math.PI);
    }
}
