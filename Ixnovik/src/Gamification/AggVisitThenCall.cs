/*
 * Measures how long after the user's previous visit to a company a phone call on that company's
 * appointment started, when both happened today. A PhoneCall message loads its appointment with
 * GetWithChildren and checks that it belongs to the current user. It then asks
 * Visit.GetPreviousVisit for the user's visit to appointment.Company and publishes the gap from
 * visit start to call start as a TimeSpan.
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
    internal class AggVisitThenCall : AggregationBase
    {
        public override string Code
        {
            get
            {
                return "visit_then_call";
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
            Appointment appointment = await Db.GetWithChildren<Appointment>(phoneCall.AppointmentId);

            int? personId = appointment.PersonId;
            int id = user.Id;
            if (personId.GetValueOrDefault() == id && personId.HasValue)
            {
                DateTime? startTime = phoneCall.StartTime;
                // startTime is reused for StartTime, then EndTime, then StartTime again; the call
                // needs both times set to go on.
                if (startTime.HasValue)
                {
                    startTime = phoneCall.EndTime;
                    if (startTime.HasValue)
                    {
                        startTime = phoneCall.StartTime;
                        DateTime today = DateTime.Today;
                        // The comparison with today's midnight is strict, so a call started
                        // exactly at 00:00 is skipped.
                        if (startTime.HasValue ? (startTime.GetValueOrDefault() > today) : false)
                        {
                            Visit visit = await Visit.GetPreviousVisit(user, appointment.Company);
                            if(visit != null)
                            {
                                startTime = visit.StartTime;
                                today = DateTime.Today;
                                // The previous visit must also have started after today's
                                // midnight; older visits or visits with no StartTime publish
                                // nothing.
                                if (startTime.HasValue ? (startTime.GetValueOrDefault() > today) : false)
                                {
                                    startTime = phoneCall.StartTime;
                                    DateTime startValue = startTime.Value;
                                    DateTime? visitStartTime = visit.StartTime;
                                    // Example: a visit started at 10:00 and a call started at
                                    // 14:30 give 04:30:00. A call that started before the visit
                                    // gives a negative span.
                                    TimeSpan result = startValue - visitStartTime.Value;
                                    Publish(new AggregationResultMessage(this, result));
                                }
                            }
                        }
                    }
                }
            }
        }
    }
}
