/*
 * Persists a visit as a SQLite row linked to an appointment, an address and a form, and exposes
 * its JSON payload and recorded start and end positions. Instance methods load related rows or
 * write single columns straight to the Visit table, and the coordinate writes then call Sync.
 * Static methods run raw SQL over the Visit, Appointment and Address tables to count or fetch one
 * person's visits that have both a start and an end time.
 */
using Ixnovik.Serializers.Converters;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Linq;
using SQLite;
using System.Threading.Tasks;
using SQLiteNetExtensions.Attributes;

namespace Ixnovik.Databases.Models
{
    public class Visit : AccountRelatedModel
    {
        protected override string RemoteAppName { get => "calendr"; }

        #region Relationships

        /// <summary>
        /// The JSON "appointment" value fills this id, while AppointmentId is the local foreign key
        /// that the Appointment relationship resolves through; the same pairing holds for address
        /// and form.
        /// </summary>
        [JsonProperty("appointment")]
        public int? GlobalAppointmentId { get; set; }

        [ForeignKey(typeof(Appointment))]
        public int? AppointmentId { get; set; }

        [OneToOne("AppointmentId"), JsonIgnore]
        public Appointment Appointment { get; set; }

        [JsonProperty("address")]
        public int? GlobalAddressId { get; set; }

        [ForeignKey(typeof(Address))]
        public int? AddressId { get; set; }

        [ManyToOne("AddressId"), JsonIgnore]
        public Address Address { get; set; }

        [JsonProperty("form")]
        public int? GlobalFormId { get; set; }

        [ForeignKey(typeof(CustomForm))]
        public int? FormId { get; set; }

        [ManyToOne("FormId"), JsonIgnore]
        public CustomForm Form { get; set; }
        #endregion

        public string Briefing { get; set; }

        [Indexed]
        public DateTime? SchedulingStart { get; set; }

        [Indexed]
        public DateTime? SchedulingEnd { get; set; }

        [Indexed]
        public DateTime? StartTime { get; set; }
        public double? StartLatitude { get; set; }
        public double? StartLongitude { get; set; }
        public double? StartAccuracy { get; set; }
        public bool StartLocationEnabled { get; set; }
        public bool ManuallyStarted { get; set; }

        [Indexed]
        public DateTime? EndTime { get; set; }
        public double? EndLatitude { get; set; }
        public double? EndLongitude { get; set; }
        public double? EndAccuracy { get; set; }
        public bool EndLocationEnabled { get; set; }
        public bool? ManuallyStopped { get; set; }

        public int Rating { get; set; }

        [JsonConverter(typeof(S3UrlConverter))]
        public string Attachment { get; set; }

        /// <summary>
        /// Raw JSON text kept in the column; read it through JsonData.
        /// </summary>
        [JsonConverter(typeof(JsonValueConverter), "WriteDefaultObject")]
        [JsonIgnore]
        public string Data { get; set; }

        [JsonIgnore]
        public JObject JsonData
        {
            get
            {
                // Any parse failure, including null or malformed Data, yields an empty JObject, so
                // callers never get null or an exception here.
                try
                {
                    return JObject.Parse(Data);
                }
                catch (Exception)
                {
                    return new JObject();
                }
            }
        }

        /// <summary>
        /// True when any one of the three values is set, for example a fix that holds only an
        /// accuracy.
        /// </summary>
        [Ignore, JsonIgnore]
        public bool HasStartLocation => StartLatitude != null || StartLongitude != null || StartAccuracy != null;

        [Ignore, JsonIgnore]
        public bool HasEndLocation => EndLatitude != null || EndLongitude != null || EndAccuracy != null;

        public async Task GetDetails()
        {
            // Each relationship is loaded only when still null, so repeated calls do not reload
            // it.
            if (Appointment == null)
                await Db.GetChild<Visit>(this, "Appointment");

            if (Address == null)
                await Db.GetChild<Visit>(this, "Address");

            // This runs after the Address load above, because Locations can only be fetched once
            // Address is present.
            if (Address != null && Address.Locations == null)
                await Db.GetChild<Address>(Address, "Locations");
        }

        public async Task SaveRating()
        {
            // An UPDATE by Id needs an existing row, so an unsaved visit is rejected rather than
            // silently matching nothing.
            if (IsCreating)
                throw new InvalidOperationException("Rating can be saved only for visits that are already on db.");

            // Only the Rating column is written, and unlike the coordinate updates no Sync
            // follows.
            using (var conn = IxnovikDatabase.GetAsyncConnection())
                await conn.Execute("UPDATE Visit SET Rating = ? WHERE Id = ?",
                                    Rating, Id);
        }

        public override async Task Save(bool sync = true, bool syncCreate = false)
        {
            // Null or empty Data is stored as "{}" so the saved row always holds a JSON object.
            if (string.IsNullOrEmpty(Data))
                Data = "{}";

            await base.Save(sync, syncCreate);
        }

        public async Task UpdateStartCoordinates()
        {
            // Writes only the three start columns by Id, leaving the rest of the row untouched,
            // then calls Sync.
            using (var conn = IxnovikDatabase.GetAsyncConnection())
                await conn.Execute("UPDATE Visit SET StartLatitude = ?, StartLongitude = ?, StartAccuracy = ? WHERE Id = ?",
                                    StartLatitude, StartLongitude, StartAccuracy, Id);

            await Sync();
        }

        public async Task UpdateEndCoordinates()
        {
            // Same as the start update but for the end columns.
            using (var conn = IxnovikDatabase.GetAsyncConnection())
                await conn.Execute("UPDATE Visit SET EndLatitude = ?, EndLongitude = ?, EndAccuracy = ? WHERE Id = ?",
                                    EndLatitude, EndLongitude, EndAccuracy, Id);

            await Sync();
        }

        /// <summary>
        /// Counts a user's distinct cities among completed, non-deleted visits, keyed on trimmed,
        /// lowercased country, state and city; rows missing any of the three are skipped. Example:
        /// " Paris " and "paris" in the same state and country count once, while the same city name
        /// in two states counts twice.
        /// </summary>
        public static Task<int> DistinctCitiesCount(User user)
        {
            using (var conn = IxnovikDatabase.GetAsyncConnection())
                return conn.ExecuteScalar<int>(@"
					SELECT COUNT(DISTINCT lower(trim(addr.Country) || ',' || trim(addr.State) || ',' || trim(addr.City)))
					FROM Visit vis, Appointment app, Address addr
					WHERE vis.AppointmentId = app.Id
					AND addr.Id = vis.AddressId
					AND vis.AddressId IS NOT NULL
					AND vis.WasDeleted = 0 AND app.WasDeleted = 0
					AND app.PersonId = ?
					AND vis.StartTime is not null AND vis.EndTime is not null
					AND (addr.City IS NOT NULL AND addr.City != '')
					AND (addr.State IS NOT NULL AND addr.State != '')
					AND (addr.Country IS NOT NULL AND addr.Country != '');
					",
					user.Id);
        }

        /// <summary>
        /// Like the city count but keyed on country and state only.
        /// </summary>
        public static Task<int> DistinctStatesCount(User user)
        {
            using (var conn = IxnovikDatabase.GetAsyncConnection())
                return conn.ExecuteScalar<int>(@"
					SELECT COUNT(DISTINCT lower(trim(addr.Country) || ',' || trim(addr.State)))
					FROM Visit vis, Appointment app, Address addr
					WHERE vis.AppointmentId = app.Id
					AND addr.Id = vis.AddressId
					AND vis.AddressId IS NOT NULL
					AND vis.WasDeleted = 0 AND app.WasDeleted = 0
					AND app.PersonId = ?
					AND vis.StartTime is not null
					AND vis.EndTime is not null
					AND addr.State IS NOT NULL AND addr.State != ''
					AND addr.Country IS NOT NULL AND addr.Country != ''
					",
					user.Id);
        }

        /// <summary>
        /// Like the city count but keyed on country only.
        /// </summary>
        public static Task<int> DistinctCountriesCount(User user)
        {
            using (var conn = IxnovikDatabase.GetAsyncConnection())
                return conn.ExecuteScalar<int>(@"
					SELECT COUNT(DISTINCT lower(trim(addr.Country)))
					FROM Visit vis, Appointment app, Address addr
					WHERE vis.AppointmentId = app.Id
					AND addr.Id = vis.AddressId
					AND vis.AddressId IS NOT NULL
					AND vis.WasDeleted = 0 AND app.WasDeleted = 0
					AND app.PersonId = ?
					AND vis.StartTime is not null
					AND vis.EndTime is not null
					AND (addr.Country IS NOT NULL AND addr.Country != '')
					",
					user.Id);
        }

        /// <summary>
        /// Counts distinct addresses, not visits, whose normalized city, state and country match
        /// the given address. The address's City, State and Country must be non-null, since they
        /// are trimmed and lowercased before the query runs. Comparing times with != also drops
        /// NULL times, because NULL compares as unknown in SQL.
        /// </summary>
        public static Task<int> CityVisitsCount(User user, Address address)
        {
            using (var conn = IxnovikDatabase.GetAsyncConnection())
                return conn.ExecuteScalar<int>(@"
					SELECT COUNT(DISTINCT addr.Id)
					FROM Visit vis, Appointment app, Address addr
					WHERE vis.AppointmentId = app.Id
					AND addr.Id = vis.AddressId
					AND vis.AddressId IS NOT NULL
					AND vis.WasDeleted = 0 AND app.WasDeleted = 0
					AND app.PersonId = ?
					AND vis.StartTime != ?
					AND vis.EndTime != ?
					AND lower(trim(addr.City)) = ?
					AND lower(trim(addr.State)) = ?
					AND lower(trim(addr.Country)) = ?
					",
					user.Id, default(DateTime), default(DateTime), address.City.Trim().ToLower(), address.State.Trim().ToLower(), address.Country.Trim().ToLower());
        }

        /// <summary>
        /// Returns the visit with the latest StartTime among those for this person and company that
        /// have both times set, or null when there is none.
        /// </summary>
        public static async Task<Visit> GetPreviousVisit(User user, Company company)
        {
            using (var connection = IxnovikDatabase.GetAsyncConnection())
                return (await connection.Query<Visit>(@"
					SELECT V.*
					FROM Visit V

					INNER JOIN Appointment A
					ON V.AppointmentId = A.Id
					
					WHERE A.PersonId = ?
					AND A.CompanyId = ?
					AND V.StartTime is not null
					AND V.EndTime is not null
					
					ORDER BY V.StartTime DESC
					LIMIT 1
				",
                user.Id, company.Id)).Cast<Visit>().FirstOrDefault();
        }
    }
}
