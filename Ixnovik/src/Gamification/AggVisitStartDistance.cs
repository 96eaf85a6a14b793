/*
 * Publishes the distance between the point where a visit was started and the last stored location
 * of the visit's address, divided by 1000. It applies only while the visit is running. The
 * appointment must belong to the current user, and the visit needs a start location, a StartTime
 * and no EndTime.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Ixnovik;
using Ixnovik.Databases;
using Ixnovik.Databases.Models;
using Ixnovik.Databases.Models.Messages;
using Ixnovik.Gamification.Aggregations;

namespace Ixnovik.Gamification
{
    internal class AggVisitStartDistance : AggregationBase
    {
        public override string Code
        {
            get
            {
                return "visit_start_distance";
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
            Visit visit = message.Item as Visit;
            User user = AppConfig.User;
            Appointment appointment = await Db.Get<Appointment>(visit.AppointmentId);
            int? personId = appointment.PersonId;
            int id = user.Id;
            if ((personId.GetValueOrDefault() == id && personId.HasValue) && visit.HasStartLocation)
            {
                if (visit.StartTime.HasValue)
                {
                    // A visit that already has an EndTime is skipped, so only visits in progress
                    // produce a distance.
                    if (!visit.EndTime.HasValue)
                    {
                        Address address = await Db.GetWithChildren<Address>(visit.AddressId);
                        // An address with an empty Locations list publishes nothing.
                        if (address.Locations.Count > 0)
                        {
                            // Last<Location> takes the final entry in the list's current order.
                            Location lastLocation = address.Locations.Last<Location>();
                            // The start point is built from StartLatitude, StartLongitude and
                            // StartAccuracy. DistanceTo's result is divided by 1000, so 2500
                            // becomes 2.5.
                            double result = new Location()
                            {
                                Latitude = visit.StartLatitude.Value,
                                Longitude = visit.StartLongitude.Value,
                                Accuracy = visit.StartAccuracy.Value
                            }.DistanceTo(lastLocation) / 1000;
                            Publish(new AggregationResultMessage(this, result));
                        }
                    }
                }
            }
        }
    }
}
