/*
 * Message type names for the MQTT sync protocol. They cover device registration, model save and
 * resync, database requests and reloads, app data reset, device info requests, remote logout, lost
 * message storage, app version, settings changes and device-specific data requests. Each value
 * matches its field name exactly, and because the values are const, they are inlined into callers
 * at compile time.
 */
namespace Ixnovik.Sync
{
    public static class MqttMessageType
    {
        public const string DEVICE_REGISTERED = "DEVICE_REGISTERED";
        public const string MODEL_SAVE = "MODEL_SAVE";
        public const string MODEL_RESYNC = "MODEL_RESYNC";
        public const string COUPLE_DPK = "COUPLE_DPK";
        public const string OUTGOING_MESSAGE_EDIT = "OUTGOING_MESSAGE_EDIT";
        public const string REQUEST_DATABASE = "REQUEST_DATABASE";
        public const string RELOAD_DATABASE = "RELOAD_DATABASE";
        public const string RESET_APP_DATA = "RESET_APP_DATA";
        public const string REQUEST_DEVICE_INFO = "REQUEST_DEVICE_INFO";
        public const string REMOTE_LOGOUT = "REMOTE_LOGOUT";
        public const string STORE_LOST_MESSAGE = "STORE_LOST_MESSAGE";
        public const string APP_VERSION = "APP_VERSION";
        public const string CHANGE_ACCOUNT_SETTINGS = "CHANGE_ACCOUNT_SETTINGS";
        public const string CHANGE_SETTINGS = "CHANGE_SETTINGS";
        
        public const string DEVICE_SPECIFIC_DATA_REQUEST = "DEVICE_SPECIFIC_DATA_REQUEST";
    }
}
