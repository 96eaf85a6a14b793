/*
 * Describes a message that only goes upstream. Nothing is downloaded for it at initial sync, each
 * entry is published with the set message type, and no reply is awaited.
 */
namespace Ixnovik.Sync.Models {
    using Databases;
    using Databases.Models;
    using Newtonsoft.Json.Linq;
    using SQLite;

    public class AppointmentConfirmationEmailRemoteModel : RemoteModel<AppointmentConfirmationEmail> {

        public AppointmentConfirmationEmailRemoteModel () :
              base ("-", PublishDirection.Upstream) {
            MessageType = "SEND_APPOINTMENT_CONFIRMATION_EMAIL";
            SkipInitialSync = true;
            ExpectsPublishResponse = false;
        }
    }
}
