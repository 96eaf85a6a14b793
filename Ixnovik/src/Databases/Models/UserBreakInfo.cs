using System;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Ixnovik.Extensions;
using Newtonsoft.Json;
using SQLiteNetExtensions.Attributes;

namespace Ixnovik.Databases.Models
{
    /// <summary>
    /// A break recorded for a user, kept on the device and synced under the remote app name. Rows
    /// are never filtered out by removal here, only by the WasDeleted flag.
    /// </summary>
    public class UserBreakInfo : AccountRelatedModel
    {
        protected override string RemoteAppName => "sales_fencing";

        // The time when the break started.
        public DateTime StartTime { get; set; }

        // The time when the break ended.
        public DateTime? EndTime { get; set; }
        
        // The remote user identifier for the break.
        [JsonProperty("user")]
        public int? GlobalUserId { get; set; }
        
        // The local user identifier for the break.
        [ForeignKey(typeof(User))]
        public int? UserId { get; set; }
        
        // The local user object for the break.
        [ManyToOne("UserId")]
        [JsonIgnore]
        public User User { get; set; }
         
        // An explanation for interrupting the break.
        public string Explanation { get; set; }
        
        // Flags whether the break was finished prematurely.
        public bool Interrupted { get; set; }

        // Finds the current break for the authenticated user.
        public static async Task<UserBreakInfo> CurrentBreak()
        {
            return await CurrentBreak(AppConfig.User.Id);
        }

        // Finds the current break for the passed user.
        public static async Task<UserBreakInfo> CurrentBreak(User user)
        {
            return await CurrentBreak(user.Id);
        }
        
        // Finds the current break for the passed user.
        private static Task<UserBreakInfo> CurrentBreak(int? userId)
        {
            // Taken once so both the start and end bounds are checked against the same instant, in
            // local time.
            var currentTimestamp = DateTime.Now;
            using (var connection = IxnovikDatabase.GetAsyncConnection())
                return connection.Table<UserBreakInfo>()
                    .Where(element => element.WasDeleted == false && element.Interrupted == false && element.UserId == userId && currentTimestamp >= element.StartTime && currentTimestamp <= element.EndTime)
                    .OrderByDescending(item => item.Id)
                    .FirstOrDefaultAsync();
        }
        
        // Finds a break of the logged in user, if exists.
        public static async Task<bool> IsOnBreak()
        {
            return await CurrentBreak(AppConfig.User?.Id) != null;
        }

        // Counts the total amount of breaks for the user.
        public static Task<int> CountByUser(User user)
        {
            // Counts past, current and interrupted breaks alike. Only soft-deleted rows are left
            // out. The user must not be null.
            using (var connection = IxnovikDatabase.GetAsyncConnection())
                return connection.Table<UserBreakInfo>()
                    .Where(item => item.WasDeleted == false && item.UserId == user.Id)
                    .CountAsync();
        }
    }
}
