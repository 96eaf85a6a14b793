using System;
using System.Threading.Tasks;
using Newtonsoft.Json;
using SQLiteNetExtensions.Attributes;

namespace Ixnovik.Databases.Models
{
    /// <summary>
    /// One user's progress on one goal, sent by the server; progress values are percentages
    /// (0 to 100).
    /// </summary>
    public class GoalAttributionStats : AccountRelatedModel
    {
        protected override string RemoteAppName => "goals";

        [JsonProperty("user")]
        public int? GlobalUserId { get; set; }

        [ForeignKey(typeof(User))]
        public int? UserId { get; set; }

        [ManyToOne("UserId")]
        [JsonIgnore]
        public User User { get; set; }

        [JsonProperty("goal")]
        public int GoalId { get; set; }

        public string GoalName { get; set; }

        public DateTime StartDate { get; set; }

        public DateTime DueDate { get; set; }

        public DateTime? UserCompletionDate { get; set; }

        public double UserProgress { get; set; }

        public double GroupAverageProgress { get; set; }

        public int UserCompletionStreak { get; set; }

        /// <summary>
        /// Goals the user completed by their due date.
        /// </summary>
        public static Task<int> CompletedCount(User user)
        {
            using (var connection = IxnovikDatabase.GetAsyncConnection())
                return connection.ExecuteScalar<int>(
                    "SELECT COUNT(*) FROM GoalAttributionStats WHERE UserId = ? AND WasDeleted = 0 AND UserCompletionDate IS NOT NULL AND UserCompletionDate <= DueDate",
                    user.Id);
        }

        /// <summary>
        /// Goals the user completed late, or left unfinished past their due date.
        /// </summary>
        public static Task<int> FailedCount(User user)
        {
            using (var connection = IxnovikDatabase.GetAsyncConnection())
                return connection.ExecuteScalar<int>(
                    "SELECT COUNT(*) FROM GoalAttributionStats WHERE UserId = ? AND WasDeleted = 0 AND (UserCompletionDate > DueDate OR (UserCompletionDate IS NULL AND DueDate < ?))",
                    user.Id, DateTime.Today);
        }
    }
}
