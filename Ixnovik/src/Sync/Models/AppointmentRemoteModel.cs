/*
 * Syncs appointments, which this device also publishes upstream, and filters incoming ones by
 * whether the logged-in user is their person or the appointment is already stored locally.
 */
namespace Ixnovik.Sync.Models {
    using System.Linq;
    using System.Threading.Tasks;
    using Databases;
    using Databases.Models;
    using Newtonsoft.Json.Linq;
    using SQLite;

    public class AppointmentRemoteModel : RemoteModel<Databases.Models.Appointment> {

        public AppointmentRemoteModel (string remoteSourceName) : base (remoteSourceName, PublishDirection.Upstream) {

        }

        public override async Task<bool> ValidatePayload (JObject item) {
            // For example, with logged-in user 12, a payload whose person is 12 passes at once. A
            // payload whose person is 40 passes only if an appointment with its pk is already in
            // the table.
            int userAccountId = AppConfig.GlobalUserId;
            int appointmentPersonGlobalId = (int)item ["fields"] ["person"];
            int appointmentTableRecordsCountWhereGlobalIdIsTheSameAsAppointment = 0;
            using (IxnovikDatabase conn = IxnovikDatabase.GetAsyncConnection ()) {
                // Counting rows with this global id tells whether the appointment already exists
                // on the device.
                int appointmentGlobalId = (int)item ["pk"];
                appointmentTableRecordsCountWhereGlobalIdIsTheSameAsAppointment = await conn.Table<Databases.Models.Appointment> ().Where (appointment => appointment.GlobalId == appointmentGlobalId).CountAsync ();
            }

            // if user logged belongs to appointment OR this is a new appointment since this user is creating
            return (userAccountId == appointmentPersonGlobalId) || (appointmentTableRecordsCountWhereGlobalIdIsTheSameAsAppointment > 0);
        }
    }
}
