/*
 * Visit records publish upstream only. A payload passes validation only if some local Appointment
 * has the global id given in fields.appointment.
 */
using Ixnovik.Databases;
using Ixnovik.Databases.Models;
using Newtonsoft.Json.Linq;
using System.Threading.Tasks;
using System.Linq;

namespace Ixnovik.Sync.Models
{
    public class VisitRemoteModel : RemoteModel<Visit>
    {
        public VisitRemoteModel(string remoteSourceName) : base(remoteSourceName, PublishDirection.Upstream) { }

        public override async Task<bool> ValidatePayload(JObject item)
        {
            int count = 0;
            using (var conn = IxnovikDatabase.GetAsyncConnection())
            {
                // The int cast throws when fields or fields.appointment is missing or null.
                int appointmentGlobalId = (int)item["fields"]["appointment"];
                count = await conn.Table<Appointment>()
                    .Where(appointment =>
                        appointment.GlobalId == appointmentGlobalId)
                    .CountAsync();
            }
            // Any positive count passes, so several local rows sharing that global id still
            // validate.
            return count > 0;
        }
    }
}
