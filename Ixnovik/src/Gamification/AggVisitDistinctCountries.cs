/*
 * Publishes Visit.DistinctCountriesCount for the current user, minus one, when a Visit that has an
 * EndTime arrives for one of the user's appointments. Example: a count of 3 publishes 2.
 */
using System.Threading.Tasks;
using Ixnovik;
using Ixnovik.Databases;
using Ixnovik.Databases.Models;
using Ixnovik.Databases.Models.Messages;
using Ixnovik.Gamification.Aggregations;

namespace Ixnovik.Gamification
{
    internal class AggVisitDistinctCountries : AggregationBase
    {
        public override string Code
        {
            get
            {
                return "visit_distinct_countries";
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
            User user = AppConfig.User;
            Appointment appointment = await Db.Get<Appointment>(visit.AppointmentId);
            int? personId = appointment.PersonId;
            int id = user.Id;
            if (personId.GetValueOrDefault() == id && personId.HasValue)
            {
                // Only visits with an EndTime trigger the recount; a visit still in progress is
                // ignored.
                if (visit.EndTime.HasValue)
                {
                    int result = await Visit.DistinctCountriesCount(user);
                    Publish(new AggregationResultMessage(this, result - 1));
                }
            }
        }
    }
}
