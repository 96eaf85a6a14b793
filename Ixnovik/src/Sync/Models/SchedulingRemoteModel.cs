/*
 * Scheduling records publish upstream only. A payload is accepted only when the appointment it
 * references already exists locally, matched by the appointment's global id.
 */
using Ixnovik.Databases;
using Ixnovik.Databases.Models;
using Newtonsoft.Json.Linq;
using System.Threading.Tasks;
using System.Linq;

namespace Ixnovik.Sync.Models
{
    public class SchedulingRemoteModel : RemoteModel<Scheduling>
    {
        public SchedulingRemoteModel(string remoteSourceName) : base(remoteSourceName, PublishDirection.Upstream) { }

        public override async Task<bool> ValidatePayload(JObject item)
        {
            int count = 0;
            using (var conn = IxnovikDatabase.GetAsyncConnection())
            {
                // A payload without fields.appointment, or with a null value there, makes the int
                // cast throw instead of returning false.
                int appointmentGlobalId = (int)item["fields"]["appointment"];
                count = await conn.Table<Appointment>()
                    .Where(appointment =>
                        appointment.GlobalId == appointmentGlobalId)
                    .CountAsync();
            }
            return count > 0;
        }
    }
}
