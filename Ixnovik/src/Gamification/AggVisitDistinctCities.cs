/*
 * Publishes the number of distinct cities the current user has visited, minus one, when a Visit
 * message arrives for one of the user's appointments. Unlike the sibling visit aggregations, it
 * checks the visit, the user and the loaded appointment for null first. It reports each missing
 * one to ExceptionTracker and returns instead of going on.
 */
using System.Threading.Tasks;
using Ixnovik;
using Ixnovik.Databases;
using Ixnovik.Databases.Models;
using Ixnovik.Databases.Models.Messages;
using Ixnovik.Gamification.Aggregations;
using Ixnovik.Helpers;

namespace Ixnovik.Gamification
{
    internal class AggVisitDistinctCities : AggregationBase
    {
        public override string Code
        {
            get
            {
                return "visit_distinct_cities";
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

            if (visit == null)
            {
                ExceptionTracker.Track(new System.NullReferenceException("visit should not be null"));
                return;
            }

            if (user == null)
            {
                ExceptionTracker.Track(new System.NullReferenceException("user should not be null"));
                return;
            }

            Appointment appointment = await Db.Get<Appointment>(visit.AppointmentId);
            
            if (appointment == null)
            {
                ExceptionTracker.Track(new System.NullReferenceException("appointment should not be null"));
                return;
            }

            int? personId = appointment.PersonId;
            int id = user.Id;
            System.DateTime? endTime = visit.EndTime;
            // The end-time test passes when EndTime is null or holds anything other than
            // default(DateTime), so visits without an end time also trigger a recount.
            if (personId.GetValueOrDefault() == id && personId.HasValue
                && (endTime.HasValue ? endTime.GetValueOrDefault() != default(System.DateTime) : true))
            {
                int result = await Visit.DistinctCitiesCount(user);
                // The published value is the count less one: a DistinctCitiesCount of 4 publishes
                // 3.
                Publish(new AggregationResultMessage(this, result - 1));
            }
        }
    }
}
