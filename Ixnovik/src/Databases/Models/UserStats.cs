/*
 * Stores per-user activity counters for the sales_fencing remote app, tied to a local User row
 * through UserId, and reads them back with GetForUser.
 */
using System;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Ixnovik.Extensions;
using Newtonsoft.Json;
using SQLiteNetExtensions.Attributes;

namespace Ixnovik.Databases.Models
{
    public class UserStats : AccountRelatedModel
    {
        protected override string RemoteAppName => "sales_fencing";

        // The remote user identifier for the tracking info.
        [JsonProperty("user")]
        public int? GlobalUserId { get; set; }

        // The local user identifier for the tracking info.
        [ForeignKey(typeof(User))]
        public int? UserId { get; set; }

        // The local user object for the tracking info.
        [ManyToOne("UserId")]
        [JsonIgnore]
        public User User { get; set; }

        public int VisitsCount { get; set; }

        public int VisitsDuration { get; set; }

        public int SuggestedVisitsCount { get; set; }

        public int AcceptedProposalsCount { get; set; }

        public int CreatedCompaniesCount { get; set; }
        
        public int CompletedGoalsCount { get; set; }

        /// <summary>
        /// Returns the first non-deleted stats row whose UserId equals the user's local Id, or null
        /// when none exists; the user must not be null.
        /// </summary>
        public static async Task<UserStats> GetForUser(User user)
        {
            // Awaiting inside the using keeps the connection undisposed until the query completes.
            using (var connection = IxnovikDatabase.GetAsyncConnection())
                return await connection.Table<UserStats>().Where(stats => stats.UserId == user.Id && stats.WasDeleted == false).FirstOrDefaultAsync();
        }
    }
}
