/*
 * Publishes how many calls the current user has today whenever a PhoneCall arrives with both start
 * and end times set for one of the user's appointments. The count comes from
 * PhoneCall.CountByUserInDay, not from this message, so each qualifying call republishes the whole
 * day's total.
 */
using System;
using System.Threading.Tasks;
using Ixnovik;
using Ixnovik.Databases.Models;
using Ixnovik.Databases.Models.Messages;
using Ixnovik.Gamification.Aggregations;

namespace Ixnovik.Gamification
{
    internal class AggPhoneCallsInDay : AggregationBase
    {
        public override string Code
        {
            get
            {
                return "phone_call_in_day";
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
            Appointment appointment = await Databases.Db.Get<Appointment>(phoneCall.AppointmentId);
            int? personId = appointment.PersonId;
            if (personId.GetValueOrDefault() == user.Id && personId.HasValue)
            {
                if (phoneCall.StartTime.HasValue && phoneCall.EndTime.HasValue)
                {
                    // DateTime.Today is the local date at midnight, with no time part.
                    int result = await PhoneCall.CountByUserInDay(user, DateTime.Today);
                    Publish(new AggregationResultMessage(this, result));
                }
            }
        }
    }
}
