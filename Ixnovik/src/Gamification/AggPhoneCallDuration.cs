/*
 * Computes how long a finished phone call lasted and publishes it, for calls on appointments
 * assigned to the current user. Handle receives a stored PhoneCall message and loads the call's
 * appointment. It checks the appointment's person against AppConfig.User, then publishes EndTime
 * minus StartTime as a TimeSpan.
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
    internal class AggPhoneCallDuration : AggregationBase
    {
        public override string Code
        {
            get
            {
                return "phone_call_duration";
            }
        }

        protected override Type AggregationType
        {
            get
            {
                return typeof(PhoneCall);
            }
        }

        protected override async Task Handle(string database, Model message)
        {
            User user = AppConfig.User;
            PhoneCall phoneCall = message.Item as PhoneCall;
            Appointment appointment = await Db.Get<Appointment>(phoneCall.AppointmentId);
            int? personId = appointment.PersonId;
            // Both GetValueOrDefault and HasValue are tested, so an appointment with no person
            // never matches, even when the user id is 0.
            if (personId.GetValueOrDefault() == user.Id && personId.HasValue)
            {
                DateTime? startTime = phoneCall.StartTime;
                DateTime minValue = DateTime.MinValue;
                // The != default(bool) part only restates the comparison: both times must be set
                // and later than DateTime.MinValue. Example: a call from 09:00 to 09:12 publishes
                // 00:12:00.
                if ((startTime.HasValue ? (startTime.GetValueOrDefault() > minValue != default(bool)) : false)
                    && phoneCall.EndTime.HasValue && phoneCall.EndTime.GetValueOrDefault() > minValue)
                {
                    DateTime value;
                    DateTime? endTime = phoneCall.EndTime;
                    value = endTime.Value;
                    DateTime? nullable3 = phoneCall.StartTime;
                    TimeSpan result = value - nullable3.Value;
                    Publish(new AggregationResultMessage(this, result));
                }
            }
        }
    }
}
