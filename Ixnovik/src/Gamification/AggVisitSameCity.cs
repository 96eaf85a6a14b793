/*
 * Publishes how many of the current user's visits match the city of this visit's address, using
 * Visit.CityVisitsCount. The visit's appointment must belong to the user, the visit must have an
 * AddressId, and the loaded address must have a non-empty City. Otherwise nothing is published.
 */
using System.Threading.Tasks;
using Ixnovik;
using Ixnovik.Databases;
using Ixnovik.Databases.Models;
using Ixnovik.Databases.Models.Messages;
using Ixnovik.Gamification.Aggregations;

namespace Ixnovik.Gamification
{
    internal class AggVisitSameCity : AggregationBase
    {
        public override string Code
        {
            get
            {
                return "visit_same_city";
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
                System.DateTime? endTime = visit.EndTime;
                // Passes when EndTime is null or set to anything but default(DateTime). The inner
                // HasValue repeats the outer test.
                if (endTime.HasValue ? endTime.HasValue && endTime.GetValueOrDefault() != default(System.DateTime) : true)
                {
                    // personId is reused from here on to hold the visit's AddressId.
                    personId = visit.AddressId;
                    if (personId.HasValue)
                    {
                        personId = visit.AddressId;
                        Address address = await Db.Get<Address>(new int?(personId.Value));
                        // A null or empty City stops here, so CityVisitsCount is never asked to
                        // match a blank city.
                        if (!string.IsNullOrEmpty(address.City))
                        {
                            int matchCitiesCount = await Visit.CityVisitsCount(user, address);
                            Publish(new AggregationResultMessage(this, matchCitiesCount));
                        }
                    }
                }
            }
        }
    }
}
