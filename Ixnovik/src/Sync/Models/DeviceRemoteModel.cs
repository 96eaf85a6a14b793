/*
 * Syncs devices. Only the property name device_id is reported as needing serialization; every
 * other name returns false.
 */
namespace Ixnovik.Sync.Models {
    using Databases.Models;

    public class DeviceRemoteModel : RemoteModel<Device> {

        public DeviceRemoteModel (string remoteSourceName) : base (remoteSourceName) {

        }

        public override bool PropertySerializationRequired (string propertyName) {
            if (propertyName == "device_id")
                return true;
            return false;
        }
    }
}
