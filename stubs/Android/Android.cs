// Stand-in for Mono.Android's application model (Android.App, Android.Content, Android.OS and the small namespaces
// beside them). Activities, intents, broadcasts and system services are run by PhoneStandIn.Phone, the phone here.
using System;
using System.Collections.Generic;
using System.IO;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using PhoneStandIn;

namespace Android.Runtime
{
    public interface IJavaObject { IntPtr Handle { get; } }
    public enum JniHandleOwnership { DoNotTransfer = 0, TransferLocalRef = 1, TransferGlobalRef = 2 }

    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
    public sealed class GeneratedEnumAttribute : Attribute { }

    /// <summary>Resource ids are the constants of the app's Resource class; nothing to update here.</summary>
    public static class ResourceIdManager { public static void UpdateIdValues() { } }
}

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ApplicationAttribute : Attribute
    {
        public bool Debuggable { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Theme { get; set; }
        public bool MainLauncher { get; set; }
        public bool NoHistory { get; set; }
        public LaunchMode LaunchMode { get; set; }
        public ConfigChanges ConfigurationChanges { get; set; }
    }

    public enum Result { Canceled = 0, Ok = -1, FirstUser = 1 }

    public class Application : Context
    {
        public Application() { }
        public Application(IntPtr javaReference, JniHandleOwnership transfer) { }

        /// <summary>The application context, set when the phone creates the application.</summary>
        public static Context Context { get; internal set; }

        public virtual void OnCreate() { }
        public virtual void OnTrimMemory([GeneratedEnum] TrimMemory level) { }
    }

    /// <summary>An activity; the phone calls its lifecycle methods on the UI thread in Android's order.</summary>
    public class Activity : Context
    {
        public Activity() { }
        public Activity(IntPtr javaReference, JniHandleOwnership transfer) { }

        public Intent Intent { get; set; }
        public bool IsFinishing { get; internal set; }

        protected virtual void OnCreate(Bundle savedInstanceState) { }
        protected virtual void OnStart() { }
        protected virtual void OnRestart() { }
        protected virtual void OnResume() { }
        protected virtual void OnPause() { }
        protected virtual void OnStop() { }
        protected virtual void OnDestroy() { }
        protected virtual void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data) { }
        public virtual void OnBackPressed() => Finish();
        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults) { }

        public void StartActivity(Type type) => StartActivity(new Intent(this, type));
        public virtual void StartActivityForResult(Intent intent, int requestCode) => Phone.StartActivity(this, intent, requestCode);
        public virtual void Finish() => Phone.Finish(this);

        internal void Lifecycle(string step, Bundle bundle = null)
        {
            switch (step)
            {
                case "create": OnCreate(bundle); break;
                case "start": OnStart(); break;
                case "restart": OnRestart(); break;
                case "resume": OnResume(); break;
                case "pause": OnPause(); break;
                case "stop": OnStop(); break;
                case "destroy": OnDestroy(); break;
            }
        }

        internal void DeliverResult(int requestCode, Result resultCode, Intent data) => OnActivityResult(requestCode, resultCode, data);
    }

    /// <summary>Memory figures of this machine (/proc/meminfo).</summary>
    public class ActivityManager : Java.Lang.Object
    {
        public void GetMemoryInfo(MemoryInfo outInfo)
        {
            long Kb(string key)
            {
                foreach (var line in File.ReadLines("/proc/meminfo"))
                    if (line.StartsWith(key + ":"))
                        return long.Parse(line.Substring(key.Length + 1).Trim().Split(' ')[0]) * 1024;
                return 0;
            }
            outInfo.TotalMem = Kb("MemTotal");
            outInfo.AvailMem = Kb("MemAvailable");
            // The threshold here is fixed at one sixteenth of total memory, so LowMemory follows
            // that ratio. On Android both come from the system's own low-memory figures.
            outInfo.Threshold = outInfo.TotalMem / 16;
            outInfo.LowMemory = outInfo.AvailMem <= outInfo.Threshold;
        }

        public class MemoryInfo : Java.Lang.Object
        {
            public long AvailMem { get; set; }
            public bool LowMemory { get; set; }
            public long Threshold { get; set; }
            public long TotalMem { get; set; }
        }
    }
}

namespace Android.Content
{
    public enum TrimMemory { Complete = 80, Moderate = 60, Background = 40, UiHidden = 20, RunningCritical = 15, RunningLow = 10, RunningModerate = 5 }

    [Flags]
    public enum ActivityFlags { GrantReadUriPermission = 1, GrantWriteUriPermission = 2, NewTask = 0x10000000, ClearTop = 0x4000000 }

    public abstract class Context : Java.Lang.Object
    {
        public const string ActivityService = "activity";
        public const string LocationService = "location";

        public Context ApplicationContext => Android.App.Application.Context ?? this;
        public string PackageName => Phone.PackageName;
        public PackageManager PackageManager { get; } = new PackageManager();
        public Android.Content.Res.Resources Resources { get; } = new Android.Content.Res.Resources();
        public Java.IO.File ExternalCacheDir => Phone.Folder("external-cache");

        public Java.Lang.Object GetSystemService(string name) => Phone.GetSystemService(name);
        public virtual void StartActivity(Intent intent) => Phone.StartActivity(this, intent, -1);
        /// <summary>
        /// Always returns null here. Android returns the current sticky broadcast matching the
        /// filter, if there is one.
        /// </summary>
        public Intent RegisterReceiver(BroadcastReceiver receiver, IntentFilter filter) { Phone.RegisterReceiver(receiver, filter); return null; }
        public void UnregisterReceiver(BroadcastReceiver receiver) => Phone.UnregisterReceiver(receiver);
    }

    public class Intent : Java.Lang.Object, IParcelable
    {
        public const string ActionCall = "android.intent.action.CALL";
        public const string ActionNewOutgoingCall = "android.intent.action.NEW_OUTGOING_CALL";

        public Intent() { }
        public Intent(string action) { Action = action; }
        public Intent(Context packageContext, Type type) { Component = type; }

        public string Action { get; set; }
        public Android.Net.Uri Data { get; private set; }
        public ActivityFlags Flags { get; private set; }
        /// <summary>The activity class this intent names (an explicit intent).</summary>
        public Type Component { get; }
        public Bundle Extras { get; private set; }

        public Intent SetData(Android.Net.Uri data) { Data = data; return this; }
        public Intent AddFlags(ActivityFlags flags) { Flags |= flags; return this; }
        Intent Put(string name, object value) { (Extras ??= new Bundle()).Put(name, value); return this; }
        public Intent PutExtra(string name, string value) => Put(name, value);
        public Intent PutExtra(string name, int value) => Put(name, value);
        public Intent PutExtra(string name, IParcelable value) => Put(name, value);
        public string GetStringExtra(string name) => Extras?.GetString(name);
        public int GetIntExtra(string name, int defaultValue) => Extras?.Get(name) is int i ? i : defaultValue;
        public Java.Lang.Object GetParcelableExtra(string name) => Extras?.Get(name) as Java.Lang.Object;

        /// <summary>The component that would handle this intent, or null when nothing on the phone does.</summary>
        public ComponentName ResolveActivity(PackageManager pm) => Phone.Resolve(this) is string name ? new ComponentName(name) : null;

        public override string ToString() => $"Intent {{ {Action ?? Component?.FullName}{(Data == null ? "" : " " + Data)} }}";
    }

    public class ComponentName : Java.Lang.Object
    {
        public ComponentName(string className) { ClassName = className; }
        public string ClassName { get; }
    }

    public class IntentFilter : Java.Lang.Object
    {
        internal readonly List<string> Actions = new List<string>();
        public IntentFilter() { }
        public IntentFilter(string action) { AddAction(action); }
        public void AddAction(string action) => Actions.Add(action);
    }

    public abstract class BroadcastReceiver : Java.Lang.Object
    {
        public abstract void OnReceive(Context context, Intent intent);
    }
}

namespace Android.Content.PM
{
    public enum LaunchMode { Multiple = 0, SingleTop = 1, SingleTask = 2, SingleInstance = 3 }
    public enum Permission { Denied = -1, Granted = 0 }

    [Flags]
    public enum ConfigChanges { Orientation = 0x80, ScreenSize = 0x400 }

    public class PackageManager : Java.Lang.Object { }
}

namespace Android.Content.Res
{
    public class Resources : Java.Lang.Object
    {
        public Android.Util.DisplayMetrics DisplayMetrics { get; } = new Android.Util.DisplayMetrics();
    }
}

namespace Android.Util
{
    /// <summary>A 360x640 dp screen at density 2.</summary>
    public class DisplayMetrics : Java.Lang.Object
    {
        public float Density { get; set; } = 2;
        public float ScaledDensity { get; set; } = 2;
        public int WidthPixels { get; set; } = 720;
        public int HeightPixels { get; set; } = 1280;
    }
}

namespace Android.OS
{
    public interface IParcelable : IJavaObject { }

    public enum BuildVersionCodes { M = 23, N = 24, Tiramisu = 33 }

    public static class Build
    {
        /// <summary>
        /// Always reports API 33, whatever machine runs it. On a device this is the running Android
        /// version.
        /// </summary>
        public static class VERSION { public static BuildVersionCodes SdkInt => BuildVersionCodes.Tiramisu; }
    }

    public class Bundle : Java.Lang.Object
    {
        readonly Dictionary<string, object> values = new Dictionary<string, object>();
        internal void Put(string key, object value) => values[key] = value;
        internal object Get(string key) => values.TryGetValue(key, out var v) ? v : null;
        public string GetString(string key) => Get(key) as string;
    }

    public static class Process
    {
        public static int MyPid() => Environment.ProcessId;

        /// <summary>Killing this app's own process ends this program at once.</summary>
        public static void KillProcess(int pid)
        {
            // Exits with code 0 here, so exit handlers run. On Android the process is killed with
            // a signal.
            if (pid == MyPid()) Environment.Exit(0);
        }
    }
}

namespace Android.Net
{
    public class Uri : Java.Lang.Object, IParcelable
    {
        readonly string text;
        Uri(string text) { this.text = text; }
        public static Uri Parse(string uriString) => new Uri(uriString);
        /// <summary>
        /// The parts are joined as given. Android's FromParts encodes the scheme-specific part and
        /// the fragment.
        /// </summary>
        public static Uri FromParts(string scheme, string ssp, string fragment) => new Uri(scheme + ":" + ssp + (fragment == null ? "" : "#" + fragment));
        public static Uri FromFile(Java.IO.File file) => new Uri("file://" + file.AbsolutePath);
        /// <summary>
        /// A string without a colon yields the whole text as the scheme here. Android returns null
        /// for such a relative Uri.
        /// </summary>
        public string Scheme => text.Split(':')[0];
        public override string ToString() => text;
    }
}

namespace Android.Locations
{
    /// <summary>Both providers are on; the position itself comes from the Xamarin.Essentials stand-in.</summary>
    public class LocationManager : Java.Lang.Object
    {
        public const string GpsProvider = "gps";
        public const string NetworkProvider = "network";
        public bool IsProviderEnabled(string provider) => provider == GpsProvider || provider == NetworkProvider;
    }
}

namespace Android.Telephony
{
    public class TelephonyManager : Java.Lang.Object
    {
        public const string ActionPhoneStateChanged = "android.intent.action.PHONE_STATE";
        public const string ExtraState = "state";
        public static readonly string ExtraStateRinging = "RINGING";
        public static readonly string ExtraStateOffhook = "OFFHOOK";
        public static readonly string ExtraStateIdle = "IDLE";
    }
}

namespace Android.Provider
{
    public static class MediaStore
    {
        public const string ActionImageCapture = "android.media.action.IMAGE_CAPTURE";
        public const string ExtraOutput = "output";
    }
}

namespace Android.Database
{
    public interface ICursor : IDisposable { }
}
