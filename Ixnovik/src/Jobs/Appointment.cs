/*
 * Background job that first waits one period, then reschedules itself every 16 minutes while any
 * appointment is in progress. Once none is, it stops repeating. If its parameters carry an Id, it
 * then loads that appointment and auto-starts it when the status is "T".
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Ixnovik.Databases;
using Ixnovik.Extensions;
using DB = Ixnovik.Databases.Models;

using Shiny.Jobs;

namespace Ixnovik.Jobs
{
    public class Appointment : IJob
    {
        public DB.Appointment Item { get; private set; }

        async Task IJob.Run(JobInfo jobInfo, CancellationToken cancelToken)
        {
            // PeriodicTime must be set; .Value throws when it is null.
            await Task.Delay(jobInfo.PeriodicTime.Value);
            if (await DB.Appointment.HasInProgress())
            {
                jobInfo.PeriodicTime = TimeSpan.FromMinutes(16);
            }
            else
            {
                jobInfo.Repeat = false;
                var key = "Id";
                // Without an Id the job simply ends, with repeating already turned off.
                if (!jobInfo.Parameters.ContainsKey(key)) return;

                var id = Convert.ToInt32(jobInfo.Parameters[key]);
                using (var conn = IxnovikDatabase.GetAsyncConnection())
                {
                    Item = await conn.Find<DB.Appointment>(id);
                    // A missing appointment, or one with any status other than "T", is left
                    // untouched.
                    if (Item == null || Item.Status != "T") return;
                    await Item.AutoStart();
                }
            }
        }
    }
}
