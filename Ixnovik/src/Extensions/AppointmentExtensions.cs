/*
 * Extension methods on Appointment that choose display colours from its Status and scheduled
 * start, post a local notification for status changes through Shiny's notification manager, and
 * run the automatic start and end sequences. GetColor and GetTextColor first await GetDetails and
 * only then read Status. AutoStart and AutoEnd each call GetDetails, then Start or End, then the
 * matching visit location step, and finish with SendNotification, which reads whatever Status is
 * in place at that point.
 */
using System;
using System.Threading.Tasks;
using Ixnovik.Constants;
using Ixnovik.Databases.Models;
using Ixnovik.Localization;
using Ixnovik.Services;
using Shiny;
using Shiny.Notifications;
using Xamarin.Forms;

namespace Ixnovik.Extensions {
    public static class AppointmentExtensions {
        public static async Task<Color> GetColor(this Appointment appointment) {
            await appointment.GetDetails();
            if (appointment.Status == "T") {
                var now = DateTime.Now;
                var scheduling = appointment.BeginningScheduling;

                if (scheduling == null) return Colors.AppointmentInTime;

                // For status "T" a beginning earlier than now gives the late colour, a beginning
                // on a later calendar date gives the future colour, and a later time today gives
                // in-time. E.g. now 10:00: beginning 09:30 today is late, 11:00 today is in-time,
                // tomorrow is future.
                int nowLteScheduling = DateTime.Compare(scheduling.Beginning, now);
                int schedulingDate = DateTime.Compare(scheduling.Beginning.Date, now.Date);

                if (nowLteScheduling < 0) return Colors.AppointmentLate;
                else if (schedulingDate > 0) return Colors.AppointmenFuture;
                else return Colors.AppointmentInTime;
            }

            if (appointment.Status == "P" || appointment.Status == "R")
                return Colors.AppointmentInProgress;
            if (appointment.Status == "D") return Colors.AppointmenSyncing;

            // Statuses other than T, P, R and D use the in-time colour.
            return Colors.AppointmentInTime;
        }

        public static async Task<Color> GetTextColor(this Appointment appointment) {
            await appointment.GetDetails();
            if (appointment.Status == "D") {
                return Color.DimGray;
            }
            else {
                return Color.White;
            }
        }

        public static async Task SendNotification(this Appointment appointment) {
            var manager = ShinyHost.Resolve<INotificationManager>();
            // Both strings stay empty for statuses other than P, R and D, and those empty strings
            // are still passed to Send.
            string title = string.Empty;
            string message = string.Empty;

            if (appointment.Status == "P") {
                title = AppResources.AppointmentStartedTitle;
                // With a null Visit, the ?. operator yields null, and string.Format renders that
                // argument as empty text.
                message = string.Format(AppResources.AppointmentStarted, appointment.Name, appointment.Visit?.StartTime);
            }
            else if (appointment.Status == "R" || appointment.Status == "D") {
                title = AppResources.AppointmentEndedTitle;
                message = string.Format(AppResources.AppointmentEnded, appointment.Name, appointment.Visit?.EndTime);
            }

            // Access is requested on every call, before each send.
            await manager.RequestAccess();
            await manager.Send(title, message);
        }

        public static async Task AutoStart(this Appointment item) {
            await item.GetDetails();
            await item.Start(null, null, false);

            Services.Visit.StartLocation(item.Visit);

            // Only AutoStart updates the geofence, and it does so after Start and StartLocation
            // have run.
            await Geofence.Instance.UpdateGeofence(item);
            await item.SendNotification();
        }

        public static async Task AutoEnd(this Appointment item) {
            await item.GetDetails();
            await item.End(null, null, false);
            Services.Visit.EndLocation(item.Visit);

            await item.SendNotification();
        }
    }
}
