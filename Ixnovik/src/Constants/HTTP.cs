/*
 * Collects the server address, relative request paths and transfer status values for HTTP traffic;
 * the paths start with '/' and, apart from the messaging ones, also end with it.
 */
namespace Ixnovik.Constants
{
    public abstract class HTTP
    {
        public const string REMOTE_DOMAIN = "https://valmevex.ixnovik.example";

        public const string MOBILE_LOGIN = "/mobile/login/";
        public const string MOBILE_DEVICE_REGISTER = "/mobile/device/register/";
        public const string MOBILE_USER_PICTURE = "/mobile/user_picture/";
        public const string MOBILE_REGISTER_CLIENT = "/mobile/register/";
        public const string MOBILE_POST_DATABASE = "/mobile/receive_database/";
        public const string MOBILE_POST_SETTINGS = "/mobile/receive_settings/";

        public const string MOBILE_BUNDLE_REQUEST = "/mobile/download/bundle/";
        public const string MOBILE_JOURNAL_REQUEST = "/mobile/download/journal/";

        public const string FEED_URL = "/feed/list/";
        public const string MOBILE_SYNC_STATUS = "/mobile/sync/status/";
        public const string MOBILE_SERVER_TIME = "/mobile/server_time/";

        /// <summary>
        /// The {0} slot must be filled, as with string.Format, before the path is used.
        /// </summary>
        public const string MESSAGING_CHANNEL_MESSAGES = "/messaging/api/channel/{0}/message";
        public const string MESSAGING_CHANNEL_USER = "/messaging/api/chatuser/{0}";

        /// <summary>
        /// Download and upload each have four states; Cancelled and Finished share names but belong
        /// to separate enum types.
        /// </summary>
        public enum DownloadStatus
        {
            Requesting,
            Downloading,
            Cancelled,
            Finished,
        }

        public enum UploadStatus
        {
            PendingUpload,
            Uploading,
            Cancelled,
            Finished,
        }
    }
}
