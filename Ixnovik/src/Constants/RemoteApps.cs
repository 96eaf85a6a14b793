/*
 * Lowercase identifiers for remote app modules, from calendr and crm through tagging and
 * messaging.
 */
namespace Ixnovik.Constants
{
    /// <summary>
    /// These are const strings, so their values are inlined into calling assemblies at compile
    /// time, and changing one needs those callers rebuilt to take effect.
    /// </summary>
    public static class RemoteApps
    {
        public const string CALENDR = "calendr";
        public const string COMMON = "common";
        public const string CRM = "crm";
        public const string CUSTOMFORMS = "customforms";
        public const string FEED = "feed";
        public const string GAMIFICATION = "gamification";
        public const string GEOLOCATION = "geolocation";
        public const string GOALS = "goals";
        public const string MOBILE = "mobile";
        public const string NOTES = "notes";
        public const string SALES_FENCING = "sales_fencing";
        public const string SUGGESTIONS = "suggestions";
        public const string TAGGING = "tagging";
        public const string MESSAGING = "messaging";
    }
}
