/*
 * Publishes the number of done visits for the current user when one of that user's appointments
 * arrives with status "D". The total adds UserStats.VisitsCount to
 * Appointment.DoneAppointmentsCount: for example, 40 from the stats and 3 from the database
 * publish 43.
 */
using System.Threading.Tasks;
using Ixnovik;
using Ixnovik.Databases.Models;
using Ixnovik.Databases.Models.Messages;

namespace Ixnovik.Gamification.Aggregations
{
    internal class AggCountVisitsDone : AggregationBase
    {
        public override string Code
        {
            get
            {
                return "done_visits_count";
            }
        }

        protected override System.Type AggregationType
        {
            get
            {
                return typeof(Appointment);
            }
        }

        protected override async Task Handle(string database, Model message)
        {
            User user = AppConfig.User;
            Appointment appointment = message.Item as Appointment;
            int? personId = appointment.PersonId;
            int id = user.Id;
            // A null PersonId never matches, even when the user id is 0.
            if (personId.GetValueOrDefault() == id && personId.HasValue && appointment.Status == "D")
            {
                var userStats = await UserStats.GetForUser(user);
                int result = userStats.VisitsCount;

                int databaseCount = await Appointment.DoneAppointmentsCount(user);
                result += databaseCount;

                Publish(new AggregationResultMessage(this, result));
            }
        }
    }
}
