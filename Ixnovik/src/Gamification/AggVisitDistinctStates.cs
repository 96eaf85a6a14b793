/*
 * Publishes Visit.DistinctStatesCount for the current user, minus one, when a Visit that has an
 * EndTime arrives for one of the user's appointments. Example: a count of 5 publishes 4.
 */
using System.Threading.Tasks;
using Ixnovik;
using Ixnovik.Databases;
using Ixnovik.Databases.Models;
using Ixnovik.Databases.Models.Messages;
using Ixnovik.Gamification.Aggregations;

namespace Ixnovik.Gamification
{
    internal class AggVisitDistinctStates : AggregationBase
    {
        public override string Code
        {
            get
            {
                return "visit_distinct_states";
            }
        }

        protected override System.Type AggregationType
        {
            get
            {
                return typeof(Visit);
            }
        }

        protected override async Task Handle(string database, Model message)
        {
            Visit visit = message.Item as Visit;
            User user = Ixnovik.AppConfig.User;
            Appointment appointment = await Db.Get<Appointment>(visit.AppointmentId);
            int? personId = appointment.PersonId;
            int id = user.Id;
            if (personId.GetValueOrDefault() == id && personId.HasValue)
            {
                // Only visits with an EndTime trigger the recount; a visit still in progress is
                // ignored.
                if (visit.EndTime.HasValue)
                {
                    int result = await Visit.DistinctStatesCount(user);
                    Publish(new AggregationResultMessage(this, result - 1));
                }
            }
        }
    }
}
