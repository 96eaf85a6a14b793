/*
 * Describes one weekday's working hours, stored as tick counts, and says whether a time falls
 * inside or before them. The static lookups find the non-deleted row whose Day equals the
 * DayOfWeek number of a timestamp. IsInWorkingHour() combines today's lookup with the instance
 * check and treats a missing row as outside working hours.
 */
using System;
using Ixnovik.Serializers.Converters;
using Newtonsoft.Json;
using SQLiteNetExtensions.Attributes;

namespace Ixnovik.Databases.Models
{
    public class AccountWorkingDay : AccountRelatedModel
    {
        protected override string RemoteAppName => "common";

        /// <summary>
        /// Compared with (int)DayOfWeek, so 0 is Sunday and 6 is Saturday.
        /// </summary>
        public int Day { get; set; }

        [JsonConverter(typeof(TimeSpanConverter))]
        public long StartHour { get; set; }

        [JsonConverter(typeof(TimeSpanConverter))]
        public long EndHour { get; set; }

        public bool IsInWorkingHour(DateTime dt)
        {
            // Both bounds are exclusive: with StartHour at 08:00, a time of exactly 08:00 does not
            // count as inside.
            return dt.TimeOfDay > TimeSpan.FromTicks(StartHour) &&
                   dt.TimeOfDay < TimeSpan.FromTicks(EndHour);
        }

        public bool IsBeforeWorkingHour(DateTime dt)
        {
            return dt.TimeOfDay.Ticks < StartHour;
        }

        public DateTime GetTodayStartDateTime()
        {
            var now = DateTime.Now;
            var startSpan = TimeSpan.FromTicks(StartHour);

            // Seconds are dropped, so a start of 08:30:45 gives today at 08:30:00.
            return new DateTime(now.Year, now.Month, now.Day, startSpan.Hours, startSpan.Minutes, 0);
        }

        public static async System.Threading.Tasks.Task<AccountWorkingDay> GetForDay(DateTime timestamp)
        {
            var dow = (int)timestamp.DayOfWeek;
            using var conn = IxnovikDatabase.GetAsyncConnection();
            return await conn.Table<AccountWorkingDay>().Where(a => a.Day == dow && a.WasDeleted == false)
                .FirstOrDefaultAsync();
        }

        public static async System.Threading.Tasks.Task<AccountWorkingDay> GetForToday()
        {
            return await GetForDay(DateTime.Now);
        }

        public static async System.Threading.Tasks.Task<bool> IsInWorkingHour()
        {
            var model = await GetForToday();
            return model != null && model.IsInWorkingHour(DateTime.Now);
        }
    }
}
