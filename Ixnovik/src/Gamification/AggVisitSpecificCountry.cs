/*
 * Publishes the country of a finished visit's address as a string result, for visits on the
 * current user's appointments. The published value is the address's Country itself, not a count or
 * a comparison.
 */
using System.Threading.Tasks;
using Ixnovik;
using Ixnovik.Databases;
using Ixnovik.Databases.Models;
using Ixnovik.Databases.Models.Messages;
using Ixnovik.Gamification.Aggregations;

namespace Ixnovik.Gamification
{
    internal class AggVisitSpecificCountry : AggregationBase
    {
        public override string Code
        {
            get
            {
                return "visit_specific_country";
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
                // A visit with no EndTime or no AddressId, or whose address has a null or empty
                // Country, publishes nothing.
                if (visit.EndTime.HasValue)
                {
                    // personId is reused from here on to hold the visit's AddressId.
                    personId = visit.AddressId;
                    if (personId.HasValue)
                    {
                        personId = visit.AddressId;
                        Address address = await Db.Get<Address>(new int?(personId.Value));
                        if (!string.IsNullOrEmpty(address.Country))
                        {
                            Publish(new AggregationResultMessage(this, address.Country));
                        }
                    }
                }
            }
        }
    }
}
