// Stand-in for Xamarin.Essentials location services (GPS and reverse geocoding). The device is where the environment
// variable IXNOVIK_POSITION ("lat,lon"), or else the file "position" in the data folder, says it is; with neither,
// it has no fix. Reverse geocoding looks the position up in places.json in the data folder (a JSON array of
// placemarks with their Location), and distances are computed for real.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace Xamarin.Essentials
{
    public enum DistanceUnits { Kilometers, Miles }

    public enum GeolocationAccuracy { Default, Lowest, Low, Medium, High, Best }

    public class Location
    {
        private const double EarthRadiusKm = 6371;
        private const double KmPerMile = 1.609344;

        public Location() { }

        public Location(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
            Timestamp = DateTimeOffset.UtcNow;
        }

        public double Latitude { get; set; }
        public double Longitude { get; set; }
        /// <summary>Metres.</summary>
        public double? Accuracy { get; set; }
        /// <summary>Metres per second.</summary>
        public double? Speed { get; set; }
        public DateTimeOffset Timestamp { get; set; }

        /// <summary>Great-circle (haversine) distance.</summary>
        public double CalculateDistance(Location destination, DistanceUnits units)
        {
            double Rad(double degrees) => degrees * Math.PI / 180;
            var dLat = Rad(destination.Latitude - Latitude);
            var dLon = Rad(destination.Longitude - Longitude);
            var a = Math.Pow(Math.Sin(dLat / 2), 2) +
                    Math.Cos(Rad(Latitude)) * Math.Cos(Rad(destination.Latitude)) * Math.Pow(Math.Sin(dLon / 2), 2);
            var km = 2 * EarthRadiusKm * Math.Asin(Math.Min(1, Math.Sqrt(a)));
            return units == DistanceUnits.Miles ? km / KmPerMile : km;
        }

        public override string ToString() =>
            string.Format(CultureInfo.InvariantCulture, "Latitude: {0}, Longitude: {1}", Latitude, Longitude);
    }

    public class GeolocationRequest
    {
        public GeolocationRequest() { }

        public GeolocationRequest(GeolocationAccuracy accuracy, TimeSpan timeout)
        {
            DesiredAccuracy = accuracy;
            Timeout = timeout;
        }

        public TimeSpan Timeout { get; set; }
        public GeolocationAccuracy DesiredAccuracy { get; set; } = GeolocationAccuracy.Default;
    }

    public static class Geolocation
    {
        /// <summary>A set position is exact: accuracy 0 m. Null when no position is set.</summary>
        public static Task<Location> GetLastKnownLocationAsync()
        {
            var text = Environment.GetEnvironmentVariable("IXNOVIK_POSITION");
            var file = DataFolder.File("position");
            if (string.IsNullOrWhiteSpace(text) && File.Exists(file))
                text = File.ReadAllText(file);
            if (string.IsNullOrWhiteSpace(text))
                return Task.FromResult<Location>(null);

            var parts = text.Split(',');
            var location = new Location(double.Parse(parts[0], CultureInfo.InvariantCulture),
                                        double.Parse(parts[1], CultureInfo.InvariantCulture)) { Accuracy = 0 };
            return Task.FromResult(location);
        }

        public static Task<Location> GetLocationAsync(GeolocationRequest request) => GetLastKnownLocationAsync();

        public static Task<Location> GetLocationAsync(GeolocationRequest request, CancellationToken cancelToken) =>
            GetLastKnownLocationAsync();
    }

    public class Placemark
    {
        public Location Location { get; set; }
        public string CountryCode { get; set; }
        public string AdminArea { get; set; }
        public string SubAdminArea { get; set; }
        public string Locality { get; set; }
        public string Thoroughfare { get; set; }
        public string SubThoroughfare { get; set; }
        public string PostalCode { get; set; }
    }

    public static class Geocoding
    {
        private const double RadiusKm = 1;
        // places.json has the members' own names, whatever JsonConvert.DefaultSettings the app sets.
        private static readonly JsonSerializerSettings PlacesJson =
            new JsonSerializerSettings { ContractResolver = new Newtonsoft.Json.Serialization.DefaultContractResolver() };

        /// <summary>
        /// The places of places.json within 1 km, nearest first; with none there, a placemark that holds only the
        /// location itself.
        /// </summary>
        public static Task<IEnumerable<Placemark>> GetPlacemarksAsync(Location location)
        {
            if (location == null)
                throw new ArgumentNullException(nameof(location));

            var file = DataFolder.File("places.json");
            var places = File.Exists(file)
                ? JsonConvert.DeserializeObject<List<Placemark>>(File.ReadAllText(file), PlacesJson)
                : new List<Placemark>();
            var near = places.Where(p => p.Location != null)
                             .Select(p => new { Place = p, Km = location.CalculateDistance(p.Location, DistanceUnits.Kilometers) })
                             .Where(p => p.Km <= RadiusKm)
                             .OrderBy(p => p.Km)
                             .Select(p => p.Place)
                             .ToList();
            if (near.Count == 0)
                near.Add(new Placemark { Location = location });
            return Task.FromResult<IEnumerable<Placemark>>(near);
        }
    }
}
