/*
 * Background job that keeps the sync connection alive. It wakes the KeepAlive task, runs the MQTT
 * sync client for up to 28 seconds, and then stops the client if the app is not in the foreground.
 * Each run recomputes the keep-alive interval from today's working hours, appointments and remote
 * config, clamps it to at least 15 minutes, and re-registers the job when the interval changed.
 * The first registration on iOS also starts a foreground timer that repeats the keep-alive every
 * 15 minutes. Run subscribes to the singleton client's status events and unsubscribes again in
 * finally.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Ixnovik.Databases;
using Ixnovik.Databases.Models;
using Ixnovik.Sync;
using Shiny;
using Shiny.Jobs;
using Xamarin.Forms;
using Device = Xamarin.Forms.Device;

namespace Ixnovik.Services
{
    /// <summary>
    /// Periodic job that is supose to run at background to keep the app connection active
    /// also care for secutiry to the task been canceled before a timeout
    /// </summary>
    public class PeriodicJob : IJob
    {
        /// <summary>
        /// Floor for any job period; it is also the default first period and the interval of the
        /// iOS timer.
        /// </summary>
        private readonly static TimeSpan MinJobPeriod = TimeSpan.FromMinutes(15);
        /// <summary>
        /// Subtracted from the due time, so a run that fires up to 5 minutes early is still
        /// allowed.
        /// </summary>
        private readonly static TimeSpan RunGraceTime = TimeSpan.FromMinutes(5);
        private readonly static TimeSpan ExecutionTimeLimit = TimeSpan.FromSeconds(28);

        private const string JobIdentifier = "IxnovikPeriodicJob";
        private int ExchangedMessagesCount { get; set; }
        private MqttSyncClient SyncClient { get; set; }

        public static async Task ScheduleJob(TimeSpan? period = null)
        {
            // Only a call without a period counts as the first registration; re-registrations from
            // Run pass a period and skip the iOS timer.
            bool isFirstRegistration = !period.HasValue;
            JobInfo jobInfo = new JobInfo(typeof(PeriodicJob), JobIdentifier, false)
            {
                BatteryNotLow = false,
                DeviceCharging = false,
                RequiredInternetAccess = InternetAccess.Any,
                Repeat = true,
                PeriodicTime = ClampJobPeriod(period ?? MinJobPeriod)
            };
            await ShinyHost.Resolve<IJobManager>().Register(jobInfo);

            if (isFirstRegistration && Device.RuntimePlatform == Device.iOS)
            {
                StartIosForegroundTask();
            }
        }

        private static void StartIosForegroundTask()
        {
            KeepAlive.Instance.RunOnce();
            // Returning false from the callback stops the timer; returning true keeps it repeating
            // every 15 minutes.
            Device.StartTimer(MinJobPeriod, () =>
            {
                if (!AppConfig.BundleSyncComplete || !AppConfig.CheckDb())
                {
                    return false;
                }
                // In the background the timer stays alive but skips the keep-alive until the app
                // returns to the foreground.
                if (!App.IsInForeground)
                {
                    return true;
                }

                KeepAlive.Instance.RunOnce();
                return true;
            });
        }

        private static TimeSpan ClampJobPeriod(TimeSpan period)
        {
            if (period < MinJobPeriod)
            {
                return MinJobPeriod;
            }
            return period;
        }

        public static async Task CancelJob()
        {
            await ShinyHost.Resolve<IJobManager>().Cancel(JobIdentifier);
        }

        public async Task Run(JobInfo jobInfo, CancellationToken cancelToken)
        {
            Account account = AppConfig.CurrentAccount;
            if (account == null)
            {
                return;
            }

            SyncClient = MqttSyncClient.Instance;

            try
            {
                TimeSpan keepAlivePeriod = await GetKeepAlivePeriod(account);
                // Example: a computed 10 minutes becomes 15, while 40 stays 40.
                keepAlivePeriod = ClampJobPeriod(keepAlivePeriod);

                // Checked against the existing registration's last run before any re-registration.
                bool runJob = CanRunJob(jobInfo, keepAlivePeriod);
                if (jobInfo.PeriodicTime != keepAlivePeriod)
                {
                    await ScheduleJob(keepAlivePeriod);
                }

                if (runJob && !cancelToken.IsCancellationRequested)
                {
                    KeepAlive.Instance.RunOnce();
                    SyncClient.RunOnBackground();

                    SyncClient.StatusChanged += SyncClientStatusChanged;

                    // wait until tasks ends or request timeout
                    await Task.Delay(ExecutionTimeLimit, cancelToken).ConfigureAwait(false);
                    // Reached only when the full 28-second wait finished without cancellation, and
                    // a soft stop is used here.
                    if (!App.IsInForeground)
                    {
                        MqttSyncClient.Instance.SoftStop();
                    }
                }
            }
            catch (TaskCanceledException)
            {
                // timeout of task ended
                if (!App.IsInForeground)
                {
                    // Cancellation during the wait ends here and uses Stop rather than SoftStop,
                    // again only when the app is in the background.
                    MqttSyncClient.Instance.Stop();
                }
            }
            catch (Exception ex)
            {
                Helpers.ExceptionTracker.Track(ex);
            }
            finally
            {
                // Also runs when the job was skipped; removing a handler that was never added has
                // no effect.
                SyncClient.StatusChanged -= SyncClientStatusChanged;
            }
        }

        private void SyncClientStatusChanged(object sender, SyncStatusEventArgs e)
        {
            if (e.MessagesReceived > 0)
            {
                ExchangedMessagesCount += e.MessagesReceived;
            }

            if (e.MessagesSent > 0)
            {
                ExchangedMessagesCount += e.MessagesSent;
            }
        }

        private bool CanRunJob(JobInfo jobInfo, TimeSpan keepalivePeriod)
        {
            // Lifted DateTime arithmetic: if LastRunUtc is null the result is null and the job
            // runs. Example: last run 10:00 UTC with a 15-minute period is allowed from 10:10.
            DateTime? nextAllowedRun = jobInfo.LastRunUtc + keepalivePeriod - RunGraceTime;

            if (nextAllowedRun == null || DateTime.UtcNow >= nextAllowedRun)
            {
                return true;
            }

            return false;
        }

        private async Task<TimeSpan> GetKeepAlivePeriod(Account account)
        {
            AccountWorkingDay dayItem = await AccountWorkingDay.GetForToday();

            if (dayItem == null)
            {
                // No working-day record for today means the long period.
                return TimeSpan.FromMinutes(RemoteConfig.KeepAliveLongPeriod);
            }

            // Inside working hours, or with a current appointment, the short period is used when
            // the account estimates distance, and the default period otherwise.
            bool isUpcomingVisit = dayItem.IsInWorkingHour(DateTime.Now);

            if (!isUpcomingVisit)
            {
                Appointment appointment = await Appointment.GetCurrentAppointment();
                isUpcomingVisit = appointment != null;
            }

            if (isUpcomingVisit)
            {
                if (account.EstimateDistance)
                {
                    return TimeSpan.FromMinutes(RemoteConfig.KeepAliveShortPeriod);
                }

                return TimeSpan.FromMinutes(RemoteConfig.KeepAliveDefaultPeriod);
            }

            TimeSpan longPeriod = TimeSpan.FromMinutes(RemoteConfig.KeepAliveLongPeriod);
            // Example: long period 60 minutes, now 08:20, work starts 09:00; 09:20 falls in
            // working hours, so 40 minutes is returned and the next run lands at the start. Run
            // then raises any result under 15 minutes to 15.
            if (dayItem.IsBeforeWorkingHour(DateTime.Now) && dayItem.IsInWorkingHour(DateTime.Now + longPeriod))
            {
                return dayItem.GetTodayStartDateTime() - DateTime.Now;
            }

            return longPeriod;
        }
    }
}
