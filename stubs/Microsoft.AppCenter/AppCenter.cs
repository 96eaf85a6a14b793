// Stand-in for Microsoft.AppCenter (crash reports, analytics and in-app updates): a service that can't be had here.
// It keeps nothing and sends nothing; it writes what it was given to the debug output.
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace Microsoft.AppCenter
{
    public static class AppCenter
    {
        public static void SetUserId(string userId) => Debug.WriteLine("AppCenter: user " + userId);
    }
}

namespace Microsoft.AppCenter.Analytics
{
    public static class Analytics
    {
        public static void TrackEvent(string name, IDictionary<string, string> properties = null) =>
            Debug.WriteLine("AppCenter.Analytics: " + name);
    }
}

namespace Microsoft.AppCenter.Crashes
{
    public static class Crashes
    {
        public static void TrackError(Exception exception, IDictionary<string, string> properties = null) =>
            Debug.WriteLine("AppCenter.Crashes: " + exception);
    }
}

namespace Microsoft.AppCenter.Distribute
{
    public enum UpdateAction { Update, Postpone }

    public class ReleaseDetails
    {
        public string ShortVersion { get; set; }
        public int Version { get; set; }
        public bool MandatoryUpdate { get; set; }
    }

    public static class Distribute
    {
        public static void NotifyUpdateAction(UpdateAction action) => Debug.WriteLine("AppCenter.Distribute: " + action);
    }
}
