/*
 * Activity identifier strings for app paused, PIN validated and show appointment list.
 */
namespace Ixnovik.Constants
{
    public static class Mobile
    {
        public const string ACTIVITY_APP_PAUSED = "APP_PAUSED";
        public const string ACTIVITY_PIN_VALIDATED = "PIN_VALIDATED";
        public const string ACTIVITY_SHOW_APPOINTMENT_LIST = "SHOW_APPOINTMENT_LIST";
    }
}
