// Stand-ins for the Android halves of outside packages; each part below says what it stands in for.
using System;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;

// Xamarin.Essentials (Android): the current activity is the phone's activity on top; the device stand-in
// (stubs/Xamarin.Essentials) grants permissions at once, so no request waits for a result.
namespace Xamarin.Essentials
{
    public static class Platform
    {
        public static Activity CurrentActivity => PhoneStandIn.Phone.CurrentActivity;
        public static void Init(Activity activity, Bundle bundle) { }
        public static void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults) { }
    }
}

// Shiny (Android): the application hands its startup to the Shiny stand-in's host.
namespace Shiny
{
    public static class ShinyAndroidExtensions
    {
        public static void ShinyOnCreate(this Application application, ShinyStartup startup) => ShinyHost.Init(startup);
    }
}

// Intercom.Forms (Android): the support chat service can't be had; initializing it only notes the app id.
namespace Intercom.Forms
{
    public static class IntercomService
    {
        public static void Initialize(Application application, string apiKey, string appId) => System.Diagnostics.Debug.WriteLine("Intercom: initialized for app " + appId);
    }
}

// Bugfender.Sdk (Android): the remote log service can't be had; log lines go to the debug output.
namespace Bugfender.Sdk
{
    public class BugfenderBinding
    {
        public static BugfenderBinding Instance { get; } = new BugfenderBinding();
        string session;

        public void ActivateLogger(string appKey, bool forceNewSession)
        {
            if (session == null || forceNewSession) session = Guid.NewGuid().ToString("N");
        }

        public void EnableUIEventLogging(Application application) { }
        public void SetDeviceString(string key, string value) => Log("device", key + "=" + value);
        public void Debug(string message) => Log("D", message);
        public void Debug(string tag, string message) => Log("D/" + tag, message);
        public void Info(string message) => Log("I", message);
        public void Info(string tag, string message) => Log("I/" + tag, message);

        void Log(string level, string message)
        {
            if (session != null) System.Diagnostics.Debug.WriteLine($"Bugfender {level}: {message}");
        }
    }
}

// Rg.Plugins.Popup (Android): popups are Xamarin.Forms modal pages in the shared stand-in; nothing to set up.
namespace Rg.Plugins.Popup
{
    public static class Popup
    {
        public static void Init(Context context) { }
    }
}

// Xamarin.Forms.Maps (Android): the map view stand-in keeps its pins and region; no maps service to set up.
namespace Xamarin
{
    public static class FormsMaps
    {
        public static void Init(Activity activity, Bundle bundle) { }
    }
}
