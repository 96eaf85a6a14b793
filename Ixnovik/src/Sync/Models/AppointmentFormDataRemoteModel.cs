/*
 * Accepts incoming appointment form data only when the appointment it points to through
 * fields.appointment is already stored locally. Appointments therefore have to be saved before
 * their form data, or the form data is dropped.
 */
namespace Ixnovik.Sync.Models {
    using System.Linq;
    using System.Threading.Tasks;
    using Databases;
    using Databases.Models;
    using Newtonsoft.Json.Linq;
    using SQLite;

    public class AppointmentFormDataRemoteModel : RemoteModel<Databases.Models.AppointmentFormData> {

        public AppointmentFormDataRemoteModel (string remoteSourceName) : base (remoteSourceName) {

        }

        public override async Task<bool> ValidatePayload (JObject item) {
            int appointmentTableRecordsCountWhereGlobalIdIsTheSameAsAppointment = 0;
            using (IxnovikDatabase conn = IxnovikDatabase.GetAsyncConnection ()) {
                // The cast throws if fields or appointment is absent or not numeric, so validation
                // fails with an exception rather than returning false.
                int appointmentGlobalId = (int)item ["fields"] ["appointment"];
                appointmentTableRecordsCountWhereGlobalIdIsTheSameAsAppointment = await conn.Table<Databases.Models.Appointment> ().Where (appointment => appointment.GlobalId == appointmentGlobalId).CountAsync ();
            }

            return appointmentTableRecordsCountWhereGlobalIdIsTheSameAsAppointment > 0;
        }
    }
}
