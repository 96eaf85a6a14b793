/*
 * Stores a named, dated holiday and finds the non-deleted holiday on a given calendar day, read
 * through the local async database connection.
 */
using System;
using System.Threading.Tasks;
using Ixnovik.Extensions;
using Microsoft.AppCenter.Crashes;
using Newtonsoft.Json;
using SQLite;

namespace Ixnovik.Databases.Models
{
    public class AccountHoliday : AccountRelatedModel
    {
        protected override string RemoteAppName => "common";

        public string Name { get; set; }

        public DateTime Date { get; set; }

        public static Task<AccountHoliday> GetHoliday(DateTime timestamp)
        {
            // Drops the time of day, so only holidays whose stored Date has no time part will
            // match.
            var date = timestamp.Date;

            using var conn = IxnovikDatabase.GetAsyncConnection();
            return conn.Table<AccountHoliday>().Where(a => a.Date == date && a.WasDeleted == false)
                .FirstOrDefaultAsync();
        }
    }
}
