/*
 * Records that a user unlocked an achievement, with the time it happened. The static members read
 * from SQLite joined with the Achievement table: they count a user's undeleted unlocks and sum
 * their points, and a shared SQL string lists the unlocks for display.
 */
using System;
using System.Threading.Tasks;
using SQLiteNetExtensions.Attributes;
using Newtonsoft.Json;

namespace Ixnovik.Databases.Models
{
    public class UnlockedAchievement : AccountRelatedModel
    {
        protected override string RemoteAppName => "gamification";

        [JsonProperty("user")]
        public int? GlobalUserId { get; set; }
            
        [ForeignKey(typeof(User))]
        public int? UserId { get; set; }
        
        [ManyToOne("UserId"), JsonIgnore]
        public User User { get; set; }
        
        [JsonProperty("achievement")]
        public int? GlobalAchievementId { get; set; }
            
        [ForeignKey(typeof(Achievement))]
        public int? AchievementId { get; set; }
        
        [ManyToOne("AchievementId"), JsonIgnore]
        public Achievement Achievement { get; set; }
        
        public DateTime UnlockTimestamp { get; set; }


        /// <summary>
        /// The single ? is bound to the local user Id; rows are returned newest first, and both the
        /// unlock and the achievement must be undeleted.
        /// </summary>
        public static readonly string UnlockedAchievementsListQuery = @"
            SELECT A.Badge, A.Title, A.Message, A.Points, U.UnlockTimestamp
            FROM UnlockedAchievement U, Achievement A
            WHERE U.AchievementId = A.Id
            AND U.UserId = ?
            AND U.WasDeleted = 0
            AND A.WasDeleted = 0
            ORDER BY U.UnlockTimestamp DESC
        ";
        
        /// <summary>
        /// Counts undeleted unlock rows for the user by local Id without looking at the Achievement
        /// table.
        /// </summary>
        public static Task<int> Count(User user)
        {
            using (var connection = IxnovikDatabase.GetAsyncConnection()) {
                return connection.Table<UnlockedAchievement>()
                    .Where(achievements => achievements.WasDeleted == false && achievements.UserId == user.Id)
                    .CountAsync();
            }
        }

        
        public static Task<int> TotalUnlockedPoints(User user)
        {
            using (var connection = IxnovikDatabase.GetAsyncConnection())
            {
                // COALESCE turns the NULL that SUM gives over no rows into 0, so a user with no
                // unlocks gets 0 rather than a null result.
                return connection.ExecuteScalar<int>(@"
                    SELECT COALESCE(SUM(a.Points), 0)
                    FROM UnlockedAchievement u, Achievement a
                    WHERE u.WasDeleted = 0
                    AND a.WasDeleted = 0
                    and u.AchievementId = a.Id
                    AND u.UserId = ?
                    ", user.Id);
            }
        }
    }
}
