/*
 * Holds settings pushed from the server, stored as strings in a named Preferences store and read
 * back as integers with built-in defaults. The store's name also serves as the key of the Received
 * flag.
 */
using Xamarin.Essentials;

namespace Ixnovik
{
    /// <summary>
    /// Every setting here lives in the "ixnovik.remote" named store, so clearing the default store
    /// keeps it.
    /// </summary>
    public static class RemoteConfig
    {
        private const string SETTINGS_RECEIVED_FROM_SERVER = "ixnovik.remote";

        public static bool Received
        {
            get => Preferences.Get(SETTINGS_RECEIVED_FROM_SERVER, false, SETTINGS_RECEIVED_FROM_SERVER);
            set => Preferences.Set(SETTINGS_RECEIVED_FROM_SERVER, value, SETTINGS_RECEIVED_FROM_SERVER);
        }

        public static int AppointmentAutoStartDistance
        {
            get => ForceToInt("appointment_auto_start_distance", 100);
            set => ChangeSetting("appointment_auto_start_distance", value);
        }
        public static int AppointmentAutoStopDistance
        {
            get => ForceToInt("appointment_auto_stop_distance", 2000);
            set => ChangeSetting("appointment_auto_stop_distance", value);
        }
        public static int EnterOfficeDistance
        {
            get => ForceToInt("enter_office_distance", 100);
            set => ChangeSetting("enter_office_distance", value);
        }
        public static int QuitOfficeDistance
        {
            get => ForceToInt("quit_office_distance", 100);
            set => ChangeSetting("quit_office_distance", value);
        }
        public static int KeepAliveDefaultPeriod
        {
            get => ForceToInt("keepalive_default_period", 15);
            set => ChangeSetting("keepalive_default_period", value);
        }
        public static int KeepAliveShortPeriod
        {
            get => ForceToInt("keepalive_short_period", 5);
            set => ChangeSetting("keepalive_short_period", value);
        }
        public static int KeepAliveLongPeriod
        {
            get => ForceToInt("keepalive_long_period", 120);
            set => ChangeSetting("keepalive_long_period", value);
        }

        public static void ChangeSetting(string key, object value)
        {
            // Every value is saved through ToString, so ints are kept as text; a null value throws
            // before anything is stored.
            Preferences.Set(key, value.ToString(), SETTINGS_RECEIVED_FROM_SERVER);
        }

        internal static int ForceToInt(string key, int defaultValue)
        {
            // The default is passed in as text as well, so with nothing stored "100" parses back
            // to 100. When a stored string is not a valid int, TryParse fails and the result is 0,
            // not the default: "abc" yields 0, while "250" yields 250.
            int.TryParse(Preferences.Get(key, defaultValue.ToString(), SETTINGS_RECEIVED_FROM_SERVER), out int value);
            return value;
        }
    }
}
