// Stand-in for Shiny.Jobs (package not served here): jobs run in this process on a timer. A registered job runs at
// once, then again every PeriodicTime while Repeat is set; registering the same identifier again replaces it.
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Shiny.Jobs
{
    public interface IJob
    {
        Task Run(JobInfo jobInfo, CancellationToken cancelToken);
    }

    public enum InternetAccess
    {
        None,
        Any,
        Unmetered
    }

    public class JobInfo
    {
        public JobInfo(Type jobType, string identifier, bool runOnForeground)
        {
            Type = jobType;
            Identifier = identifier;
            RunOnForeground = runOnForeground;
        }

        public Type Type { get; }
        public string Identifier { get; }
        public bool RunOnForeground { get; }
        /// <summary>
        /// BatteryNotLow, DeviceCharging and RequiredInternetAccess are stored but never read in
        /// this stub, so a job runs whatever the battery, charger or network state; Shiny passes
        /// them to the platform scheduler as conditions for a run.
        /// </summary>
        public bool BatteryNotLow { get; set; }
        public bool DeviceCharging { get; set; }
        public InternetAccess RequiredInternetAccess { get; set; }
        public bool Repeat { get; set; } = true;
        public TimeSpan? PeriodicTime { get; set; }
        public DateTime? LastRunUtc { get; set; }
        public IDictionary<string, object> Parameters { get; } = new Dictionary<string, object>();

        public void SetParameter(string key, object value) => Parameters[key] = value;
    }

    public interface IJobManager
    {
        Task Register(JobInfo jobInfo);
        Task Cancel(string identifier);
    }

    internal class JobManager : IJobManager
    {
        private class Registration
        {
            public JobInfo Info;
            public readonly CancellationTokenSource Cancel = new CancellationTokenSource();
            public bool IsRunning;
        }

        /// <summary>
        /// Registrations live only in this dictionary and are lost when the process ends, unlike
        /// Shiny, which keeps registered jobs in its own store.
        /// </summary>
        private readonly Dictionary<string, Registration> jobs = new Dictionary<string, Registration>();

        public Task Register(JobInfo jobInfo)
        {
            var registration = new Registration { Info = jobInfo };
            TimeSpan firstDelay = TimeSpan.Zero;
            lock (jobs)
            {
                // A job that registers itself again from its own run starts its new schedule one period later.
                if (jobs.TryGetValue(jobInfo.Identifier, out var old))
                {
                    if (old.IsRunning)
                    {
                        firstDelay = jobInfo.PeriodicTime ?? TimeSpan.Zero;
                    }
                    else
                    {
                        old.Cancel.Cancel();
                    }
                }
                jobs[jobInfo.Identifier] = registration;
            }
            _ = RunSchedule(registration, firstDelay);
            return Task.CompletedTask;
        }

        public Task Cancel(string identifier)
        {
            lock (jobs)
            {
                if (jobs.TryGetValue(identifier, out var registration))
                {
                    jobs.Remove(identifier);
                    registration.Cancel.Cancel();
                }
            }
            return Task.CompletedTask;
        }

        private bool IsCurrent(Registration registration)
        {
            lock (jobs)
            {
                return jobs.TryGetValue(registration.Info.Identifier, out var current) && current == registration;
            }
        }

        private async Task RunSchedule(Registration registration, TimeSpan delay)
        {
            var info = registration.Info;
            var token = registration.Cancel.Token;
            try
            {
                while (true)
                {
                    await Task.Delay(delay, token).ConfigureAwait(false);
                    registration.IsRunning = true;
                    try
                    {
                        var job = (IJob)Activator.CreateInstance(info.Type);
                        await job.Run(info, token).ConfigureAwait(false);
                    }
                    catch (Exception e) when (!(e is OperationCanceledException))
                    {
                        Console.WriteLine($"Shiny.Jobs: {info.Identifier} failed: {e}");
                    }
                    finally
                    {
                        registration.IsRunning = false;
                        info.LastRunUtc = DateTime.UtcNow;
                    }
                    if (!info.Repeat || info.PeriodicTime == null || !IsCurrent(registration))
                    {
                        break;
                    }
                    delay = info.PeriodicTime.Value;
                }
                lock (jobs)
                {
                    if (jobs.TryGetValue(info.Identifier, out var current) && current == registration)
                    {
                        jobs.Remove(info.Identifier);
                    }
                }
            }
            catch (OperationCanceledException)
            {
                // cancelled or replaced
            }
        }
    }
}
