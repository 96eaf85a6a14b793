/*
 * Keeps the signed-in user's credentials, ids, sync flags and device details in the default
 * Xamarin.Essentials Preferences store, with each property reading or writing one key.
 * UpdateUserInfo writes the ids and credentials from a User, then GetData uses those ids to load
 * the matching User and Account rows from the local database into cached properties, so the ids
 * must be stored before that load. Clear wipes the default store except for the APN token and
 * deletes the database file. Device details are kept as one joined string so that a change in app
 * or OS version can be detected and flagged.
 */
using System;
using Ixnovik.Databases;
using Ixnovik.Databases.Models;
using Ixnovik.Helpers;
using SQLite;
using Xamarin.Essentials;

namespace Ixnovik
{
    public static class AppConfig
    {
        /// <summary>
        /// Key names in the default store; renaming one makes values saved under the old name
        /// unreachable.
        /// </summary>
        private const string
            PINCODE = "pincode",
            ACCOUNT_ID = "account_id",
            EMAIL = "email",
            USER_ID = "user_id",
            APIKEY = "api_key",
            USERNAME = "api_username",
            FIRST_NAME = "first_name",
            LAST_NAME = "last_name",
            VERSION = "version",
            GIMME_BREAK = "gimme_break",
            DEVICE_ID = "device_id",
            MOBILE_ID = "mobile_id",
            CLIENT_ID = "client_id",
            DEVICE_INFO = "device_info",
            DEVICE_INFO_UPDATED = "device_info_updated",
            DEVICE_INFO_LAST_SYNC = "device_info_last_sync",
            APN_DEVICE_TOKEN = "apn_device_token",
            FIRST_SYNC = "first_sync",
            MIGRATING = "migrating",
            INITIAL_SYNC_COMPLETE = "initial_sync_complete",
            BUNDLE_SYNC_COMPLETE = "bundle_sync_complete",
            DATABASE_RESET_REQUIRED = "database_reset_required",
            SESSION_IS_CLEAN = "session_is_clean",
            CONNECTION_STATUS = "connection_status",
            FEED_MINE_ONLY = "feed_mine_only",
            LOGIN_WITH_FINGERPRINT = "login_with_fingerprint",
            APP_BUILD = "ixnovik_app_build",
            DATABASE_VERSION = "database_version",
            NEW_VERSION_NUMBER = "new_version_number",
            NEW_VERSION_TITLE = "new_version_title",
            NEW_VERSION_MESSAGE = "new_version_message",
            NEW_VERSION_URL = "new_version_url",
            SHOW_REMOTE_SIGN_OUT_MESSAGE = "show_remote_sign_out_message",
            SHOW_END_APPOINTMENT_MESSAGE = "show_end_appointment_message",
            NEXT_KEEPALIVE_PURGE_TIME = "next_keepalive_purge_time";

        public static bool BundleSyncComplete
        {
            get { return Preferences.Get(BUNDLE_SYNC_COMPLETE, false); }
            set { Preferences.Set(BUNDLE_SYNC_COMPLETE, value); }
        }

        public static bool InitialSyncComplete
        {
            get { return Preferences.Get(INITIAL_SYNC_COMPLETE, false); }
            set
            {
                Preferences.Set(INITIAL_SYNC_COMPLETE, value);
                // Setting the flag to true also sets DatabaseResetRequired to true, while setting
                // it to false leaves DatabaseResetRequired as it was.
                if (value)
                {
                    DatabaseResetRequired = value;
                }
            }
        }

        public static bool DatabaseResetRequired
        {
            get => Preferences.Get(DATABASE_RESET_REQUIRED, false);
            set => Preferences.Set(DATABASE_RESET_REQUIRED, value);
        }

        public static bool IsFirstSync
        {
            get { return Preferences.Get(FIRST_SYNC, false); }
            set { Preferences.Set(FIRST_SYNC, value); }
        }
        public static bool IsMigrating
        {
            get { return Preferences.Get(MIGRATING, false); }
            set { Preferences.Set(MIGRATING, value); }
        }

        public static string DeviceInfo
        {
            get => Preferences.Get(DEVICE_INFO, null);
            set => Preferences.Set(DEVICE_INFO, value);
        }

        public static bool DeviceInfoUpdated
        {
            get => Preferences.Get(DEVICE_INFO_UPDATED, false);
            set => Preferences.Set(DEVICE_INFO_UPDATED, value);
        }

        public static DateTime DeviceInfoLastSync
        {
            // With nothing stored the result is new DateTime(), which equals DateTime.MinValue.
            get => Preferences.Get(DEVICE_INFO_LAST_SYNC, new DateTime());
            set => Preferences.Set(DEVICE_INFO_LAST_SYNC, value);
        }

        public static int GlobalAccountId
        {
            get { return Preferences.Get(ACCOUNT_ID, 0); }
            set { Preferences.Set(ACCOUNT_ID, value); }
        }
        public static int GlobalUserId
        {
            get { return Preferences.Get(USER_ID, 0); }
            set { Preferences.Set(USER_ID, value); }
        }


        public static string DeviceId
        {
            get { return Preferences.Get(DEVICE_ID, null); }
            set { Preferences.Set(DEVICE_ID, value); }
        }

        public static int DeviceObjectId
        {
            get { return Preferences.Get(MOBILE_ID, 0); }
            set { Preferences.Set(MOBILE_ID, value); }
        }

        public static string ApiUsername
        {
            get { return Preferences.Get(USERNAME, null); }
            set { Preferences.Set(USERNAME, value); }
        }
        public static string ApiKey
        {
            get { return Preferences.Get(APIKEY, null); }
            set { Preferences.Set(APIKEY, value); }
        }

        public static string ApiUserToken
        {
            get
            {
                // Joins username and key as "user:key" and Base64-encodes the UTF-8 bytes,
                // matching the HTTP Basic credential format; username a and key b give "a:b",
                // which encodes to "YTpi". A null part formats as empty, so with nothing stored
                // the token encodes just ":".
                string authToken = string.Format("{0}:{1}", ApiUsername, ApiKey);
                return Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(authToken));
            }
        }
        public static string PinCode
        {
            get => Preferences.Get(PINCODE, null);
            set => Preferences.Set(PINCODE, value);
        }
        public static string Version
        {
            get => Preferences.Get(VERSION, null);
            set => Preferences.Set(VERSION, value);
        }
        public static int DatabaseVersion
        {
            get => Preferences.Get(DATABASE_VERSION, 0);
            set => Preferences.Set(DATABASE_VERSION, value);
        }

        public static TimeSpan KeepAliveInterval
        {
            // Reads "keepalive_default_period" from the default store, not the named store used by
            // RemoteConfig.KeepAliveDefaultPeriod, and falls back to 15 minutes. The setter
            // truncates to whole minutes, so 90 seconds is saved as 1 and 30 seconds as 0.
            get => TimeSpan.FromMinutes(Preferences.Get("keepalive_default_period", 15));
            set => Preferences.Set("keepalive_default_period", (int)value.TotalMinutes);
        }
        /// <summary>
        /// True only when both global ids are non-zero and username, key and device id are all
        /// non-empty; any one missing counts as logged out.
        /// </summary>
        public static bool IsLoggedIn => GlobalUserId != 0 && GlobalAccountId != 0
            && !string.IsNullOrEmpty(ApiUsername) && !string.IsNullOrEmpty(ApiKey)
                && !string.IsNullOrEmpty(DeviceId);
        public static bool LoginWithFingerprint
        {
            get => Preferences.Get(LOGIN_WITH_FINGERPRINT, false);
            set => Preferences.Set(LOGIN_WITH_FINGERPRINT, value);
        }

        /// <summary>
        /// Cached rows filled by GetData; each is null until it runs, or when its lookup fails.
        /// </summary>
        public static User User { get; private set; }
        public static Account CurrentAccount { get; private set; }

        public static string ApnDeviceToken
        {
            get => Preferences.Get(APN_DEVICE_TOKEN, string.Empty);
            set => Preferences.Set(APN_DEVICE_TOKEN, value);
        }
        public static void SaveInitialSettings(User user)
        {
            // Runs UpdateUserInfo first, so the cached rows are loaded before Version is reset to
            // empty and IsFirstSync is raised.
            UpdateUserInfo(user);
            Version = string.Empty;
            IsFirstSync = true;
        }
        public static void UpdateUserInfo(User user)
        {
            // Null global ids are stored as 0, which makes IsLoggedIn false.
            GlobalUserId = user.GlobalId.GetValueOrDefault();
            ApiUsername = user.Username;
            ApiKey = user.Key;
            PinCode = user.PinCode;
            GlobalAccountId = user.GlobalAccountId.GetValueOrDefault();
            // Must come after the ids are written because GetData looks rows up by GlobalUserId
            // and GlobalAccountId; it blocks the caller until both lookups finish.
            GetData();
        }
        /// <summary>
        /// Declared async void, so callers cannot await it: the preferences are cleared before it
        /// returns, but the file deletion may finish later, and an exception from it does not reach
        /// the caller.
        /// </summary>
        public static async void Clear()
        {
            // The APN token is read before the clear and written back after it, so it is the only
            // default-store value that survives.
            var apnDeviceToken = ApnDeviceToken;
            Preferences.Clear();
            ApnDeviceToken = apnDeviceToken;
            await Db.DeleteFile();
        }
        public static bool CheckDb()
        {
            try
            {
                // True only once GetData has loaded both the user and the current account.
                return User != null && CurrentAccount != null;
            }
            catch (AggregateException e)
            {
                if (e.InnerException is SQLiteException)
                {
                    return false;
                }
                throw;
            }
        }
        public static async System.Threading.Tasks.Task<User> GetUser()
        {
            // Each lookup opens its own connection and disposes it when done; any exception during
            // the lookup yields null instead of propagating.
            using (var conn = IxnovikDatabase.GetAsyncConnection())
            {
                try
                {
                    return await conn.GetByGlobalId<User>(GlobalUserId);
                }
                catch (Exception)
                {
                    return null;
                }
            }
        }
        public static async System.Threading.Tasks.Task<Account> GetCurrentAccount()
        {
            using (var conn = IxnovikDatabase.GetAsyncConnection())
            {
                try
                {
                    return await conn.GetByGlobalId<Account>(GlobalAccountId);
                }
                catch (Exception)
                {
                    return null;
                }
            }
        }
        public static void GetData()
        {
            // Both lookups run synchronously in turn, user first; a failed lookup leaves its
            // property null, which makes CheckDb return false.
            User = AsyncHelper.RunSync(() => GetUser());
            CurrentAccount = AsyncHelper.RunSync(() => GetCurrentAccount());
        }

        public static void CheckDeviceInfoUpdate()
        {
            // On first run DeviceInfo is still null, so the strings differ and the flag is raised;
            // nothing here clears it, ClearDeviceInfoUpdated does.
            if (GetCurrentDeviceInfo() != DeviceInfo)
            {
                DeviceInfoUpdated = true;
            }
        }

        public static void ClearDeviceInfoUpdated()
        {
            // Storing the current string means the next CheckDeviceInfoUpdate sees no difference
            // until the app or OS version changes.
            DeviceInfo = GetCurrentDeviceInfo();
            DeviceInfoUpdated = false;
        }

        private static string GetCurrentDeviceInfo()
        {
            // Produces app version, build, platform and OS version joined by "|", for example
            // "2.3|41|Android|11".
            var strings = new string[] {
                AppInfo.VersionString,
                AppInfo.BuildString,
                Xamarin.Essentials.DeviceInfo.Platform.ToString(),
                Xamarin.Essentials.DeviceInfo.VersionString
            };
            return string.Join("|", strings);
        }
    }
}
