/*
 * Accepts incoming custom form data only when some locally stored appointment form data has a
 * GlobalFormDataId equal to the payload pk. Records are kept only if they are stored in this
 * order: appointment, then appointment form data, then custom form data.
 */
namespace Ixnovik.Sync.Models {

    using System.Threading.Tasks;
    using Databases;
    using Databases.Models;
    using Newtonsoft.Json.Linq;
    using SQLite;

    public class CustomFormDataRemoteModel : RemoteModel<Databases.Models.CustomFormData> {

        public CustomFormDataRemoteModel (string remoteSourceName) : base (remoteSourceName) {

        }

        public override async Task<bool> ValidatePayload (JObject item) {
            int appointmentTableRecordsCountWhereGlobalFormDataIdIsTheSameAsCustomFormDataGlobalId = 0;
            using (IxnovikDatabase conn = IxnovikDatabase.GetAsyncConnection ()) {
                // The cast throws when pk is missing or not numeric.
                int customFormDataGlobalId = (int)item ["pk"];
                appointmentTableRecordsCountWhereGlobalFormDataIdIsTheSameAsCustomFormDataGlobalId = await conn.Table<Databases.Models.AppointmentFormData> ().Where (appointmentFormData => appointmentFormData.GlobalFormDataId == customFormDataGlobalId).CountAsync ();
            }

            return appointmentTableRecordsCountWhereGlobalFormDataIdIsTheSameAsCustomFormDataGlobalId > 0;
        }
    }
}
