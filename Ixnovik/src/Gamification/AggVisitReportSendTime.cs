/*
 * Measures the delay between the end of a visit and the last modification of its appointment, and
 * publishes it as a TimeSpan. It applies only to the current user's appointments with status "D".
 * The visit's start must be after DateTime.MinValue and its end after its start.
 */
using System;
using System.Threading.Tasks;
using Ixnovik;
using Ixnovik.Databases;
using Ixnovik.Databases.Models;
using Ixnovik.Databases.Models.Messages;
using Ixnovik.Gamification.Aggregations;

namespace Ixnovik.Gamification
{
    internal class AggVisitReportSendTime : AggregationBase
    {
        public override string Code
        {
            get
            {
                return "report_send_interval";
            }
        }

        protected override Type AggregationType
        {
            get
            {
                return typeof(Visit);
            }
        }

        protected override async Task Handle(string database, Model message)
        {
            User user = AppConfig.User;
            Visit visit = message.Item as Visit;
            Appointment appointment = await Db.GetWithChildren<Appointment>(visit.AppointmentId);

            int? personId = appointment.PersonId;
            int id = user.Id;

            if ((personId.GetValueOrDefault() == id && personId.HasValue)
                && appointment.Status == "D")
            {
                DateTime? startTime = visit.StartTime;
                DateTime minValue = DateTime.MinValue;
                // The != default(bool) part only restates the comparison. The second group
                // requires both times to be set and EndTime to be strictly later than StartTime.
                if ((startTime.HasValue ? (startTime.GetValueOrDefault() > minValue != default(bool)) : false)
                    && (visit.EndTime.HasValue && visit.StartTime.HasValue && visit.EndTime.GetValueOrDefault() > visit.StartTime.GetValueOrDefault()))
                {
                    // minValue is reused from here on to hold the appointment's
                    // ModificationTimestamp.
                    minValue = appointment.ModificationTimestamp;
                    // Only a modification strictly after the visit's end is published. Example: a
                    // visit ending 15:00 with the appointment modified at 17:30 gives 02:30:00; a
                    // modification at 14:00 publishes nothing.
                    if (visit.EndTime.HasValue ? (minValue > visit.EndTime.GetValueOrDefault()) : false)
                    {
                        DateTime modificationTimestamp = appointment.ModificationTimestamp;
                        DateTime timestamp = visit.EndTime.Value;
                        TimeSpan result = modificationTimestamp - timestamp;
                        Publish(new AggregationResultMessage(this, result));
                    }
                }
            }
        }
    }
}
