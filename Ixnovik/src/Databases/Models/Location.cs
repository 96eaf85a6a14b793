/*
 * Models a geographic point linked to an address. It is stored as a text point in the form
 * SRID=4326;POINT (longitude latitude) and exposed as nullable latitude and longitude values kept
 * in step with that text. Setting Point parses both coordinates into cached fields, and setting
 * either coordinate rebuilds the text. The class also loads its address, converts to a Shiny
 * position and computes great-circle distances in meters.
 */
using System;
using System.Collections;
using System.Globalization;
using System.Threading.Tasks;
using Ixnovik.ViewModels;
using Newtonsoft.Json;
using Shiny.Locations;
using SQLiteNetExtensions.Attributes;

namespace Ixnovik.Databases.Models {
    public class Location : DjangoBaseModel {
        private const int EARTH_RADIUS = 6371; // Radius of the earth in kilometers

        protected override string RemoteAppName { get { return "geolocation"; } }

        [JsonProperty("address")]
        public int? GlobalAddressId { get; set; }
        [ForeignKey(typeof(Address))]
        public int? AddressId { get; set; }
        [ManyToOne("AddressId")]
        [JsonIgnore]
        public Address Address { get; set; }

        private string point;
        public string Point {
            get {
                return point;
            }
            // Parses at once so the cached coordinates never lag behind a new point. A null or
            // empty point caches 0 for both coordinates rather than null.
            set {
                point = value;
                latitude = GetLatitudeFromPoint();
                longitude = GetLongitudeFromPoint();
            }
        }

        [JsonIgnore]
        public override DateTime ModificationTimestamp { get; set; }

        private double? latitude;
        [SQLite.Ignore, JsonIgnore]
        public double? Latitude {
            get {
                if (!latitude.HasValue)
                    latitude = GetLatitudeFromPoint();
                return latitude;
            }
            // SetPoint reads both properties, so the other coordinate is first parsed from the
            // current point, and with no point yet it becomes 0. For example, setting only
            // Latitude to 41.3 yields SRID=4326;POINT (0 41.3).
            set {
                latitude = value;
                SetPoint();
            }
        }

        private double? longitude;
        [SQLite.Ignore, JsonIgnore]
        public double? Longitude {
            get {
                if (!longitude.HasValue)
                    longitude = GetLongitudeFromPoint();
                return longitude;
            }
            set {
                longitude = value;
                SetPoint();
            }
        }

        [JsonIgnore]
        public bool HasCoordinates { get { return Latitude != null && Longitude != null; } }

        /// <summary>
        /// Kept in memory only: it is neither stored in SQLite nor serialized.
        /// </summary>
        [SQLite.Ignore, JsonIgnore]
        public double Accuracy { get; set; }

        public async Task GetDetails() {
            if (IsCreating)
                return;

            if (Address == null)
                await Db.GetChild<Location>(this, "Address");
        }

        /// <summary>
        /// Takes the text after the first (, drops the final character, splits on whitespace and
        /// reads index 1. For SRID=4326;POINT (2.5 41.3) that gives 41.3. Parsing with en-US
        /// matches the invariant-culture formatting used in SetPoint.
        /// </summary>
        private double GetLatitudeFromPoint() {
            if (!String.IsNullOrEmpty(point)) {
                var aux = point.Substring(point.IndexOf("(") + 1);
                aux = aux.Substring(0, aux.Length - 1);
                return Double.Parse(aux.Split()[1].ToString(), CultureInfo.GetCultureInfo("en-US"));
            }
            return 0;
        }

        /// <summary>
        /// Uses the same parsing but reads index 0, which is the longitude 2.5 in that example.
        /// </summary>
        private double GetLongitudeFromPoint() {
            if (!String.IsNullOrEmpty(point)) {
                var aux = point.Substring(point.IndexOf("(") + 1);
                aux = aux.Substring(0, aux.Length - 1);
                return Double.Parse(aux.Split()[0].ToString(), CultureInfo.GetCultureInfo("en-US"));
            }
            return 0;
        }

        private void SetPoint() {
            string latitude = Latitude?.ToString(CultureInfo.InvariantCulture);
            string longitude = Longitude?.ToString(CultureInfo.InvariantCulture);
            point = "SRID=4326;POINT (" + longitude + " " + latitude + ")";
        }

        public Position ToShinyPosition() {
            return new Position(Latitude.GetValueOrDefault(), Longitude.GetValueOrDefault());
        }

        public double DistanceTo(Location destination) {

            // Null coordinates count as 0 degrees here; degrees are converted to radians.
            double lat1 = (Math.PI * Latitude.GetValueOrDefault()) / 180;
            double long1 = (Math.PI * Longitude.GetValueOrDefault()) / 180;

            double lat2 = (Math.PI * destination.Latitude.GetValueOrDefault()) / 180;
            double long2 = (Math.PI * destination.Longitude.GetValueOrDefault()) / 180;

            // Spherical law of cosines
            double cosine = Math.Cos(lat1) * Math.Cos(lat2) * Math.Cos(long1) * Math.Cos(long2) + Math.Cos(lat1) * Math.Sin(long1) * Math.Cos(lat2) * Math.Sin(long2) + Math.Sin(lat1) * Math.Sin(lat2);
            // Clamping stops rounding errors from pushing the cosine past 1 or -1, where Acos
            // would return NaN. For example, points at (0, 0) and (0, 1) give cosine cos(1°), an
            // angle of 0.01745 rad, about 111.19 km, so 111195 meters.
            double result = Math.Acos(Math.Max(-1, Math.Min(1, cosine)));
            // Mapping to kilometers
            result = EARTH_RADIUS * result;

            // Mapping to meters
            return result * 1000;
        }

        public static async Task<IEnumerable> All() {
            using (var conn = IxnovikDatabase.GetAsyncConnection())
                return await conn.Table<Location>().OrderBy(item => item.ModificationTimestamp).ToListAsync();
        }
    }
}
