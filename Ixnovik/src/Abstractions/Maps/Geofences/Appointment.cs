using Ixnovik.Databases;
using Ixnovik.Helpers;
using Ixnovik.Extensions;
using Shiny;
using Shiny.Locations;
using System;
using System.Threading.Tasks;
using Shiny.Jobs;
using Shiny.Notifications;
using Ixnovik.Localization;

namespace Ixnovik.Abstractions.Maps.Geofences
{
    public class Appointment : Base
    {
        public Databases.Models.Appointment Item { get; protected set; }

        /// <summary>
        /// Used when rebuilding from a region, and Item gets only its Id until LoadData runs.
        /// </summary>
        public Appointment(object id, GeofenceRegion region) : base(region.Identifier, region.Center, region.Radius)
        {
            this.Item = new Databases.Models.Appointment { Id = Convert.ToInt32(id) };
        }

        public Appointment(Databases.Models.Appointment appointment) : base(
               MakeIdentifier(appointment),
               appointment.Location?.ToShinyPosition(),
               GetGeofenceRadius(appointment)
        ) {
            this.Init(appointment);
        }

        public Appointment(Databases.Models.Appointment appointment, Xamarin.Essentials.Location location) : base(
               MakeIdentifier(appointment),
               location.ToShinyPosition(),
               GetGeofenceRadius(appointment)
        ) {
            this.Init(appointment);
        }

        private void Init(Databases.Models.Appointment appointment)
        {
            this.Item = appointment;

            if (this.Item.Status == Constants.AppointmentStatus.TODO)
            {
                this.NotifyOnExit = false;
            } else {
                this.NotifyOnEntry = false;
            }

            this.SingleUse = true;
        }

        /// <summary>
        /// The method is async void, so errors are caught here and sent to ExceptionTracker. While
        /// a migration runs, the event only shows a warning.
        /// </summary>
        public async override void OnStatusChanged(GeofenceState state)
        {
            try
            {
                if (AppConfig.IsMigrating)
                {
                    Alert.ShowAlert(AppResources.DialogTitleWarning, AppResources.MigrationRunning);
                    return;
                }

                await this.LoadData();

                if (state == GeofenceState.Entered)
                {
                    await this.Start();
                }
                else if (state == GeofenceState.Exited)
                {
                    await this.End();
                }
            }
            catch (Exception exception)
            {
                ExceptionTracker.Track(exception);
            }
        }

        /// <summary>
        /// The Item built from the identifier has only an Id, so the full record and its details
        /// must be read before Start or End looks at the status.
        /// </summary>
        private async Task LoadData()
        {
            using (IxnovikDatabase conn = IxnovikDatabase.GetAsyncConnection())
            {
                this.Item = await conn.Find<Databases.Models.Appointment>(this.Item.Id);

                await this.Item.GetDetails();
            }
        }

        private async Task Start()
        {
            if (AppConfig.IsMigrating)
            {
                Alert.ShowAlert(AppResources.DialogTitleWarning, AppResources.MigrationRunning);
                return;
            }

            // While another appointment is in progress, this one is not started; a job is
            // scheduled for it instead.
            if (await Databases.Models.Appointment.HasInProgress())
            {
                await this.ScheduleJob();
                return;
            }

            await this.Item.RefreshFromDb();
            await this.Item.GetDetails();

            if (this.Item.Status != Constants.AppointmentStatus.TODO)
            {
                return;
            }

            // If the appointment is not on time, a job is scheduled in place of the automatic
            // start.
            if (this.Item.IsOnTime())
            {
                await this.Item.AutoStart();
            }
            else
            {
                await this.ScheduleJob();
            }
        }

        private async Task End()
        {
            // The visit is ended automatically only if the account has automatic checkout on and
            // the appointment is still in progress. Monitoring for this geofence stops in all
            // cases.
            if (AppConfig.CurrentAccount.AutomaticCheckout)
            {
                await this.Item.RefreshFromDb();

                if (this.Item.Status == Constants.AppointmentStatus.IN_PROGRESS)
                {
                    await this.Item.AutoEnd();
                }
            }

            await Services.Geofence.Instance.StopMonitoring(this);
        }

        private async Task ScheduleJob()
        {
            // Time left until the scheduled beginning, compared in UTC. A beginning 30 minutes
            // away gives 30 minutes; a past beginning gives a negative value.
            var timeDiff = this.Item.BeginningScheduling.Beginning.ToUniversalTime() - DateTime.UtcNow;

            // The job takes the geofence identifier, so it is tied to this appointment.
            var job = new JobInfo(typeof(Jobs.Appointment), this.Identifier, false);

            // PeriodicTime is set only when the beginning is still ahead; otherwise the job keeps
            // its default.
            if (timeDiff.TotalSeconds > 0)
            {
                job.PeriodicTime = timeDiff;
            }

            // The appointment id is passed as "Id" so the job can find this appointment.
            job.SetParameter("Id", this.Item.Id);

            await ShinyHost.Resolve<IJobManager>().Register(job);
        }

        /// <summary>
        /// Gives the type's full name plus the id, such as
        /// "Ixnovik.Abstractions.Maps.Geofences.Appointment.42". TriggerGeofence splits it back on
        /// the last dot, so the id must contain no dot.
        /// </summary>
        static string MakeIdentifier(Databases.Models.Appointment appointment)
        {
            return string.Format("{0}.{1}", typeof(Ixnovik.Abstractions.Maps.Geofences.Appointment).FullName, appointment.Id);
        }

        static Shiny.Distance GetGeofenceRadius(Databases.Models.Appointment appointment)
        {
            return Shiny.Distance.FromMeters(appointment.Status == Constants.AppointmentStatus.TODO
                                       ? RemoteConfig.AppointmentAutoStartDistance
                                       : RemoteConfig.AppointmentAutoStopDistance
                                      );
        }
    }
}
