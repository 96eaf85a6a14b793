/*
 * Holds an achievement's title, message, badge, predicate and points, and lists the achievements a
 * user has not unlocked. GetLocked builds the query with SqlKata, compiles it for SQLite, and runs
 * the raw SQL with its bindings through the async connection.
 */
using System.Collections;
using System.Linq;
using System.Threading.Tasks;
using SqlKata;
using SqlKata.Compilers;
using SQLite;
using Command = SQLite.SQLiteCommand;

namespace Ixnovik.Databases.Models
{
    public class Achievement : AccountRelatedModel
    {
        protected override string RemoteAppName => "gamification";
        
        public string AggregationCode { get; set; }

        public string Title { get; set; }

        public string Message { get; set; }

        public string Badge { get; set; }

        public string Predicate { get; set; }

        public int Points { get; set; }

        public static async Task<IEnumerable> GetLocked(User user)
        {
            using var connection = IxnovikDatabase.GetAsyncConnection();
            
            // Selects the ids of this user's non-deleted unlocks, so an achievement whose unlock
            // row is marked deleted counts as locked.
            var subquery = BaseModel.ToQuery<UnlockedAchievement>()
                .Select("UnlockedAchievement.AchievementId")
                .Where("UnlockedAchievement.UserId", "=", user.Id)
                .Where("UnlockedAchievement.WasDeleted", "=", false);

            var query = BaseModel.ToQuery<Achievement>()
                .Select("Achievement.*")
                .WhereNotIn("Id", subquery)
                .Where("WasDeleted", "=", false);

            var compiler = new SqliteCompiler();
            var sqlResult = compiler.Compile(query);

            // Bindings go in as query parameters that fill the placeholders in RawSql; they are
            // not pasted into the SQL text.
            return await connection.Query<Achievement>(sqlResult.RawSql, sqlResult.Bindings.ToArray());
        }
    }
}
