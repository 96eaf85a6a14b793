using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Ixnovik.Abstractions.Maps.Geofences;
using Ixnovik.Helpers;
using Shiny.Locations;
using Xamarin.Essentials;

namespace Ixnovik.Services
{
    /// <summary>
    /// Watches the appointment regions: it reads the device position every half minute (and takes
    /// every position other tasks get) and fires the region's entry or exit when it crosses the
    /// region's edge. A region whose state is still unknown fires entry if the first position is
    /// inside it. Single-use regions are dropped once they fire.
    /// </summary>
    public class Geofence
    {
        private static readonly TimeSpan CheckPeriod = TimeSpan.FromSeconds(30);

        private static Geofence instance;
        public static Geofence Instance => instance ?? (instance = new Geofence());

        private readonly Dictionary<string, Base> regions = new Dictionary<string, Base>();
        /// <summary>
        /// Whether the device was inside each region at the last check; no entry means unknown.
        /// </summary>
        private readonly Dictionary<string, bool> inside = new Dictionary<string, bool>();
        private Timer timer;

        /// <summary>
        /// Monitors today's open appointments that have a located address.
        /// </summary>
        public async Task MonitorAppointments()
        {
            IEnumerable appointments = await Databases.Models.Appointment.ForGeofence();
            foreach (Databases.Models.Appointment appointment in appointments)
            {
                await StartMonitoring(appointment);
            }
        }

        public async Task StartMonitoring(Databases.Models.Appointment appointment)
        {
            await appointment.GetDetails();
            if (appointment.Location?.Latitude == null || appointment.Location.Longitude == null)
            {
                return;
            }

            Add(new Abstractions.Maps.Geofences.Appointment(appointment), null);
            await CheckRegions();
        }

        public Task StopMonitoring(Databases.Models.Appointment appointment)
        {
            Remove(new Abstractions.Maps.Geofences.Appointment(appointment).Identifier);
            return Task.CompletedTask;
        }

        public Task StopMonitoring(Abstractions.Maps.Geofences.Appointment region)
        {
            Remove(region.Identifier);
            return Task.CompletedTask;
        }

        /// <summary>
        /// Replaces the appointment's region with one for its current status: entry while to do,
        /// exit while in progress, none otherwise.
        /// </summary>
        public async Task UpdateGeofence(Databases.Models.Appointment appointment)
        {
            await StopMonitoring(appointment);
            if (appointment.Status == Constants.AppointmentStatus.TODO || appointment.Status == Constants.AppointmentStatus.IN_PROGRESS)
            {
                await StartMonitoring(appointment);
            }
        }

        /// <summary>
        /// Exit region around where the visit started; the device is inside it now.
        /// </summary>
        public Task SetCheckoutRegion(Databases.Models.Appointment appointment, Xamarin.Essentials.Location location)
        {
            Add(new Abstractions.Maps.Geofences.Appointment(appointment, location), true);
            return Task.CompletedTask;
        }

        /// <summary>
        /// Checks every region against the given position, or against a fresh one.
        /// </summary>
        public async Task CheckRegions(Xamarin.Essentials.Location position = null)
        {
            try
            {
                position = position ?? await Geolocation.GetLocationAsync(new GeolocationRequest(GeolocationAccuracy.High, TimeSpan.FromSeconds(15)));
            }
            catch (Exception ex)
            {
                ExceptionTracker.Track(ex);
            }
            if (position == null)
            {
                return;
            }

            var events = new List<Tuple<GeofenceState, Base>>();
            lock (regions)
            {
                foreach (var region in regions.Values.ToList())
                {
                    var center = new Xamarin.Essentials.Location(region.Center.Latitude, region.Center.Longitude);
                    bool isInside = position.CalculateDistance(center, DistanceUnits.Kilometers) * 1000 <= region.Radius.TotalMeters;
                    bool known = inside.TryGetValue(region.Identifier, out bool wasInside);
                    inside[region.Identifier] = isInside;

                    GeofenceState state;
                    if (isInside && (!known || !wasInside) && region.NotifyOnEntry) state = GeofenceState.Entered;
                    else if (!isInside && known && wasInside && region.NotifyOnExit) state = GeofenceState.Exited;
                    else continue;

                    events.Add(Tuple.Create(state, region));
                    if (region.SingleUse)
                    {
                        RemoveLocked(region.Identifier);
                    }
                }
            }

            foreach (var e in events)
            {
                try
                {
                    await Base.TriggerGeofence(e.Item1, e.Item2);
                }
                catch (Exception ex)
                {
                    ExceptionTracker.Track(ex);
                }
            }
        }

        private void Add(Base region, bool? isInside)
        {
            lock (regions)
            {
                regions[region.Identifier] = region;
                inside.Remove(region.Identifier);
                if (isInside.HasValue)
                {
                    inside[region.Identifier] = isInside.Value;
                }
                timer = timer ?? new Timer(async _ => await CheckRegions(), null, CheckPeriod, CheckPeriod);
            }
        }

        private void Remove(string identifier)
        {
            lock (regions)
            {
                RemoveLocked(identifier);
            }
        }

        private void RemoveLocked(string identifier)
        {
            regions.Remove(identifier);
            inside.Remove(identifier);
            if (regions.Count == 0)
            {
                timer?.Dispose();
                timer = null;
            }
        }
    }
}
