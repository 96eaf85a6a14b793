/*
 * Records device status snapshots (position, battery, memory, queue sizes and tracking flags) as
 * SQLite rows that are also serialized to JSON. GetLast reads the latest snapshot by
 * ModificationTimestamp. DeleteOldEntries purges old snapshots but keeps those still referenced by
 * the publishing queue.
 */
using System;
using System.Threading.Tasks;
using Ixnovik.Serializers.Converters;
using Newtonsoft.Json;
using SQLiteNetExtensions.Attributes;

namespace Ixnovik.Databases.Models {
    public class KeepAliveInfo : AccountRelatedModel {
        protected override string RemoteAppName { get { return "sales_fencing"; } }

        public DateTime Timing { get; set; }
        /// <summary>
        /// The user's server-side id under the JSON key user. UserId below is the local foreign key
        /// used to load User.
        /// </summary>
        [JsonProperty("user")]
        public int? GlobalUserId { get; set; }
        [ForeignKey(typeof(User))]
        public int? UserId { get; set; }
        [ManyToOne("UserId")]
        [JsonIgnore]
        public User User { get; set; }

        [JsonConverter(typeof(TimeSpanConverter))]
        public long? TimingTime { get; set; }
        public double? Latitude { get; set; }
        public double? Longitude { get; set; }
        public double? Accuracy { get; set; }
        public double? Speed { get; set; }
        public int BatteryLevel { get; set; }
        public long AvailableMemory { get; set; }
        public long TotalMemory { get; set; }
        public long IxnovikAppAvailableMemory { get; set; }
        public long LowMemoryThreshold { get; set; }
        public bool IsMemoryLow { get; set; }
        public long OutgoingQueueCount { get; set; }
        public string FirstOutgoingQueueTransactionUuid { get; set; }
        public DateTime? FirstOutgoingQueueCreationDate { get; set; }
        public long IncomingQueueCount { get; set; }
        public int? FirstIncomingQueueId { get; set; }
        public DateTime? FirstIncomingQueueCreationDate { get; set; }
        public bool IsTracking { get; set; }
        public bool LocationEnabled { get; set; }

        /// <summary>
        /// Neither stored nor serialized. It reads true when any of the four location fields is
        /// non-null. Assigning false clears all four, while assigning true changes nothing.
        /// </summary>
        [SQLite.Ignore, JsonIgnore]
        public bool HasLocation
        {
            get { return Accuracy != null || Latitude != null || Longitude != null || Speed != null; }
            set {
                if (!value) {
                    Accuracy = null;
                    Speed = null;
                    Latitude = null;
                    Longitude = null;
                }
            }
        }

        public KeepAliveInfo() {
            // Defaults to the current UTC time when a snapshot is built.
            Timing = DateTime.UtcNow;
        }

        public static async Task<KeepAliveInfo> GetLast() {
            using (var conn = IxnovikDatabase.GetAsyncConnection())
                return await conn.Table<KeepAliveInfo>().OrderByDescending(f => f.ModificationTimestamp).FirstOrDefaultAsync();
        }

        /// <summary>
        /// Rows older than the bound cutoff are deleted unless their Id appears as the ObjectId of
        /// a PublishingMessagesQueue row whose class is KeepAliveInfo, so snapshots still
        /// referenced there survive the purge.
        /// </summary>
        private static string PurgeQuery = @"
			DELETE FROM KeepAliveInfo
			WHERE ModificationTimestamp < ?
			AND Id NOT IN (
				select ObjectId from PublishingMessagesQueue
				where ObjectClassName = 'KeepAliveInfo'
			)
		";

        /// <summary>
        /// dateTime binds to the single ? placeholder and acts as a strict bound, so rows whose
        /// ModificationTimestamp equals it are kept.
        /// </summary>
        public static async Task DeleteOldEntries(DateTime dateTime) {
            using (var conn = IxnovikDatabase.GetAsyncConnection())
                await conn.Execute(PurgeQuery, new object[] { dateTime });
        }
    }
}
