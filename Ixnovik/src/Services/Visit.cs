/*
 * Captures a high-accuracy position at the start or end of a visit, stores it on the visit record,
 * and then asks the sync client to publish right away. StartLocation and EndLocation each build a
 * one-shot instance and hand it to the base RunOnce. DoWork requests a position through
 * GetLocation, and ProcessLocation writes a received position into the record. After a start fix,
 * an account with automatic checkout gets a checkout geofence around that position.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Ixnovik.Databases;
using Ixnovik.Databases.Models;
using Ixnovik.Helpers;
using Ixnovik.Localization;
using Ixnovik.Sync;
using SQLite;

namespace Ixnovik.Services
{
    /// <summary>
    /// Location taking care of visits
    /// It has a different timeout from main KeepAlive task
    /// </summary>
    public class Visit : Location
    {
        private readonly Databases.Models.Visit Item;
        /// <summary>
        /// False selects the start coordinates and true the end coordinates.
        /// </summary>
        private readonly bool HasEnded;

        protected override GeolocationRequest GeolocationOptions => new GeolocationRequest
        {
            Timeout = TimeSpan.FromSeconds(30),
            DesiredAccuracy = GeolocationAccuracy.High
        };

        public Visit(Databases.Models.Visit visit, bool hasEnded)
        {
            Item = visit;
            HasEnded = hasEnded;
        }

        public static void StartLocation(Databases.Models.Visit visit)
        {
            Visit v = new Visit(visit, false);
            v.RunOnce();
        }

        public static void EndLocation(Databases.Models.Visit visit)
        {
            Visit v = new Visit(visit, true);
            v.RunOnce();
        }

        protected override async Task<bool> DoWork()
        {
            await GetLocation();
            // Returns false to the base class after requesting the location.
            return false;
        }

        protected override async Task HandleUnauthorized()
        {
            //This location doesn't require handling unauthorized requests
        }

        protected override async Task OnTimeout()
        {
            //This location doesn't require handling timeouts
        }

        protected override async Task ProcessLocation(Xamarin.Essentials.Location position)
        {
            try
            {
                if (!HasEnded)
                {
                    Item.StartLocationEnabled = true;
                    Item.StartLatitude = position.Latitude;
                    Item.StartLongitude = position.Longitude;
                    Item.StartAccuracy = position.Accuracy;
                    await Item.UpdateStartCoordinates();
                }
                else
                {
                    Item.EndLocationEnabled = true;
                    Item.EndLatitude = position.Latitude;
                    Item.EndLongitude = position.Longitude;
                    Item.EndAccuracy = position.Accuracy;
                    await Item.UpdateEndCoordinates();
                }

                // Runs after the coordinates are saved, for both start and end.
                MqttSyncClient.Instance.PublishNow();

                if (!HasEnded)
                {
                    // Only a visit start sets a checkout geofence.
                    await SetCheckoutGeofence(position);
                }
            }
            catch (SQLiteException ex)
            {
                // Database failures are recorded with the bundle sync flag and not rethrown;
                // exceptions of other types propagate.
                ExceptionTracker.Track(ex, new Dictionary<string, string>
                {
                    ["VisitEndReport"] = AppConfig.BundleSyncComplete.ToString()
                });
            }
            catch (InvalidOperationException ex)
            {
                // bundle sync incomplete
                ExceptionTracker.Track(ex, new Dictionary<string, string>
                {
                    ["bundle_sync_complete"] = AppConfig.BundleSyncComplete.ToString(),
                });
            }
        }

        private async Task SetCheckoutGeofence(Xamarin.Essentials.Location position)
        {
            // While a migration runs, the user is warned and no geofence is set.
            if (AppConfig.IsMigrating)
            {
                Helpers.Alert.ShowAlert(AppResources.DialogTitleWarning, AppResources.MigrationRunning);
                return;
            }

            if (AppConfig.CurrentAccount.AutomaticCheckout)
            {
                // The appointment is loaded by the visit's AppointmentId and its details are
                // fetched before the region is built around the start position.
                Appointment currentAppointment = await Db.Get<Appointment>(Item.AppointmentId);
                await currentAppointment.GetDetails();

                await Geofence.Instance.SetCheckoutRegion(currentAppointment, position);
            }
        }
    }
}
