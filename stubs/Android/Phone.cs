// The phone stand-in: it does Android's part for an app assembly (creates its [Application], runs the activities in
// Android's lifecycle order, delivers intents, broadcasts and activity results) and plays the phone's own apps that
// the code starts: the camera (writes a blank picture where the intent asks), the dialer (a call that the screen's
// "hangup" ends) and the system screens (noted on the screen).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using System.Xml.Linq;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Provider;
using Android.Runtime;
using DroidTelephony = Android.Telephony.TelephonyManager;

namespace PhoneStandIn
{
    public static class Phone
    {
        static readonly List<Activity> stack = new List<Activity>();
        static readonly List<(BroadcastReceiver receiver, IntentFilter filter)> receivers = new List<(BroadcastReceiver, IntentFilter)>();
        static readonly List<Intent> startedIntents = new List<Intent>();
        static readonly List<string> notes = new List<string>();
        static readonly List<Exception> errors = new List<Exception>();

        public static string PackageName { get; private set; } = "app";
        /// <summary>The app's data folder: IXNOVIK_DATA_DIR, else $HOME/.ixnovik (as the Xamarin.Essentials stand-in).</summary>
        public static string DataDir => Environment.GetEnvironmentVariable("IXNOVIK_DATA_DIR") is string dir && dir.Length > 0
            ? dir : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".ixnovik");
        public static Activity CurrentActivity => stack.Count == 0 ? null : stack[^1];
        public static IReadOnlyList<Activity> Activities => stack.ToList();
        /// <summary>Every intent the app started, in order.</summary>
        public static IReadOnlyList<Intent> StartedIntents => startedIntents;
        /// <summary>What the phone showed besides the app (system screens, calls); the screen prints new ones.</summary>
        public static IReadOnlyList<string> Notes => notes;
        /// <summary>Exceptions that reached the UI thread's loop (on a phone, the app would stop).</summary>
        public static IReadOnlyList<Exception> Errors => errors;
        public static string CallNumber { get; private set; }
        /// <summary>Android's developer option "Don't keep activities" (IXNOVIK_DONT_KEEP_ACTIVITIES=1): an activity that
        /// another one covers is destroyed, and made again, with its saved state, when it comes back to the front.</summary>
        public static bool DontKeepActivities { get; set; } = Environment.GetEnvironmentVariable("IXNOVIK_DONT_KEEP_ACTIVITIES") == "1";
        static readonly HashSet<Activity> destroyed = new HashSet<Activity>();
        public static bool Closed { get; private set; }

        /// <summary>Starts the app of <paramref name="app"/> as Android does and returns its screen once it is idle.</summary>
        public static async Task<Screen> Start(Assembly app)
        {
            var logcat = new Logcat(Path.Combine(Folder(".").Path, "logcat.txt"));
            Console.SetOut(logcat);
            Console.SetError(logcat);
            UiThread.Start();
            PackageName = ReadPackageName(app) ?? app.GetName().Name.ToLowerInvariant();
            await UiThread.Run(() =>
            {
                var types = app.GetTypes();
                var appType = types.First(t => t.IsDefined(typeof(ApplicationAttribute)) && typeof(Application).IsAssignableFrom(t));
                var application = (Application)Activator.CreateInstance(appType, IntPtr.Zero, JniHandleOwnership.DoNotTransfer);
                Application.Context = application;
                application.OnCreate();
                var launcher = types.First(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
                StartActivity(application, new Intent(application, launcher) { Action = "android.intent.action.MAIN" }, -1);
            });
            await UiThread.WhenIdle();
            return Screen.Current;
        }

        /// <summary>The package name from an AndroidManifest.xml embedded in the app assembly.</summary>
        static string ReadPackageName(Assembly app)
        {
            var name = app.GetManifestResourceNames().FirstOrDefault(n => n.EndsWith("AndroidManifest.xml"));
            if (name == null) return null;
            using var stream = app.GetManifestResourceStream(name);
            return XDocument.Load(stream).Root?.Attribute("package")?.Value;
        }

        public static Java.IO.File Folder(string name)
        {
            var dir = new Java.IO.File(Path.Combine(DataDir, name));
            dir.Mkdirs();
            return dir;
        }

        internal static void Note(string text) { lock (notes) notes.Add(text); }

        internal static void Crashed(Exception e)
        {
            lock (errors) errors.Add(e);
            Note("the app threw: " + e);
        }

        internal static Java.Lang.Object GetSystemService(string name) => name switch
        {
            Context.ActivityService => new ActivityManager(),
            Context.LocationService => new Android.Locations.LocationManager(),
            _ => null,
        };

        internal static string Resolve(Intent intent) =>
            intent.Component != null ? (typeof(Activity).IsAssignableFrom(intent.Component) ? intent.Component.FullName : null)
            : intent.Action;

        internal static void StartActivity(Context from, Intent intent, int requestCode)
        {
            if (intent.Component != null && !typeof(Activity).IsAssignableFrom(intent.Component))
                throw new InvalidOperationException("Unable to find explicit activity class " + intent.Component.FullName);
            lock (startedIntents) startedIntents.Add(intent);
            var caller = from as Activity;
            if (intent.Component != null)
                UiThread.Post(() => Launch(intent));
            else if (intent.Action == MediaStore.ActionImageCapture)
                UiThread.Post(() => TakePicture(intent, caller, requestCode));
            else if (intent.Action == Intent.ActionCall)
                UiThread.Post(() => Call(intent.Data?.ToString().Substring(4)));
            else
                Note("opened " + intent);
        }

        static void Launch(Intent intent)
        {
            var top = CurrentActivity;
            var attribute = intent.Component.GetCustomAttribute<ActivityAttribute>();
            if (top != null && top.GetType() == intent.Component && attribute?.LaunchMode == Android.Content.PM.LaunchMode.SingleTop)
                return;
            var activity = (Activity)Activator.CreateInstance(intent.Component);
            activity.Intent = intent;
            top?.Lifecycle("pause");
            stack.Add(activity);
            activity.Lifecycle("create");
            activity.Lifecycle("start");
            activity.Lifecycle("resume");
            if (top == null) return;
            if (top.GetType().GetCustomAttribute<ActivityAttribute>()?.NoHistory == true)
                Remove(top);
            else
                top.Lifecycle("stop");
            if (DontKeepActivities && stack.Contains(top) && destroyed.Add(top)) top.Lifecycle("destroy");
        }

        internal static void Finish(Activity activity)
        {
            if (activity.IsFinishing) return;
            activity.IsFinishing = true;
            UiThread.Post(() =>
            {
                int index = stack.IndexOf(activity);
                if (index < 0) return;
                bool wasTop = index == stack.Count - 1;
                if (wasTop) activity.Lifecycle("pause");
                stack.RemoveAt(index);
                var top = CurrentActivity;
                if (wasTop && top != null && destroyed.Remove(top))
                {
                    var again = (Activity)Activator.CreateInstance(top.GetType());
                    again.Intent = top.Intent;
                    stack[stack.Count - 1] = top = again;
                    again.Lifecycle("create", new Android.OS.Bundle());
                    again.Lifecycle("start");
                }
                else if (wasTop && top != null)
                {
                    top.Lifecycle("restart");
                    top.Lifecycle("start");
                }
                if (wasTop) top?.Lifecycle("resume");
                activity.Lifecycle("stop");
                activity.Lifecycle("destroy");
                if (stack.Count == 0) { Closed = true; Note("the app's last activity finished"); }
            });
        }

        static void Remove(Activity activity)
        {
            stack.Remove(activity);
            activity.IsFinishing = true;
            activity.Lifecycle("stop");
            activity.Lifecycle("destroy");
        }

        /// <summary>The camera app: the caller pauses, a blank 1600x1200 picture is written where EXTRA_OUTPUT points
        /// and the caller gets Result.Ok.</summary>
        static void TakePicture(Intent intent, Activity caller, int requestCode)
        {
            Note("camera: took a picture");
            caller?.Lifecycle("pause");
            if (intent.GetParcelableExtra(MediaStore.ExtraOutput) is Android.Net.Uri output)
            {
                using var stream = File.Create(PathOf(output));
                using var picture = Bitmap.CreateBitmap(1600, 1200, Bitmap.Config.Argb8888);
                picture.Compress(Bitmap.CompressFormat.Jpeg, 90, stream);
            }
            if (caller == null) return;
            if (requestCode >= 0) caller.DeliverResult(requestCode, Result.Ok, null);
            caller.Lifecycle("resume");
        }

        /// <summary>The file behind a file:// or FileProvider content:// URI.</summary>
        static string PathOf(Android.Net.Uri uri)
        {
            var text = uri.ToString();
            if (text.StartsWith("file://")) return text.Substring(7);
            int root = text.IndexOf("/root/", "content://".Length, StringComparison.Ordinal);
            return text.Substring(root + 5);
        }

        /// <summary>The dialer: the app goes to the background while the call is on, as on a phone.</summary>
        static void Call(string number)
        {
            CallNumber = number;
            Note($"calling {number} (type \"hangup\" to end the call)");
            Broadcast(new Intent(Intent.ActionNewOutgoingCall).PutExtra("android.intent.extra.PHONE_NUMBER", number));
            Broadcast(new Intent(DroidTelephony.ActionPhoneStateChanged).PutExtra(DroidTelephony.ExtraState, DroidTelephony.ExtraStateOffhook));
            CurrentActivity?.Lifecycle("pause");
            CurrentActivity?.Lifecycle("stop");
        }

        internal static void HangUp()
        {
            if (CallNumber == null) return;
            Note($"call with {CallNumber} ended");
            CallNumber = null;
            Broadcast(new Intent(DroidTelephony.ActionPhoneStateChanged).PutExtra(DroidTelephony.ExtraState, DroidTelephony.ExtraStateIdle));
            CurrentActivity?.Lifecycle("restart");
            CurrentActivity?.Lifecycle("start");
            CurrentActivity?.Lifecycle("resume");
        }

        /// <summary>The home button and back to the app: the activity on top stops and then comes back.</summary>
        internal static void Background(bool leave)
        {
            var top = CurrentActivity;
            if (top == null) return;
            foreach (var step in leave ? new[] { "pause", "stop" } : new[] { "restart", "start", "resume" })
                top.Lifecycle(step);
        }

        internal static void RegisterReceiver(BroadcastReceiver receiver, IntentFilter filter)
        {
            lock (receivers) receivers.Add((receiver, filter));
        }

        internal static void UnregisterReceiver(BroadcastReceiver receiver)
        {
            lock (receivers)
                if (receivers.RemoveAll(r => r.receiver == receiver) == 0)
                    throw new ArgumentException("Receiver not registered: " + receiver);
        }

        static void Broadcast(Intent intent)
        {
            List<BroadcastReceiver> matching;
            lock (receivers) matching = receivers.Where(r => r.filter.Actions.Contains(intent.Action)).Select(r => r.receiver).ToList();
            foreach (var receiver in matching) receiver.OnReceive(Application.Context, intent);
        }
    }

    /// <summary>Android's log: what the app writes to standard output and error goes to logcat.txt in the data
    /// folder. Lines that stand-ins of the device show the user ("[launcher] ...", "Notification: ...") are also
    /// shown on the screen.</summary>
    sealed class Logcat : TextWriter
    {
        readonly StreamWriter file;
        readonly StringBuilder line = new StringBuilder();
        public Logcat(string path) { file = new StreamWriter(path, append: true) { AutoFlush = true }; }
        public override Encoding Encoding => Encoding.UTF8;

        public override void Write(char value)
        {
            lock (line)
            {
                if (value != '\n') { line.Append(value); return; }
                var text = line.ToString().TrimEnd('\r');
                line.Clear();
                file.WriteLine(text);
                if (text.StartsWith("[") || text.StartsWith("Notification:")) Phone.Note(text);
            }
        }
    }
}
