// The headless Xamarin.Forms platform of the phone stand-in: the UI thread (Android's main looper), timers, the
// animation ticker, named sizes and system resources, so that pages, bindings and navigation run for real.
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace PhoneStandIn
{
    /// <summary>The app's UI thread: one thread running posted work in order, with a SynchronizationContext
    /// so that awaits made on it come back to it.</summary>
    public static class UiThread
    {
        static readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();
        static Thread thread;
        static int pending;
        static long lastWork;

        /// <summary>Runs when the queue has just emptied (the screen syncs the pages on view).</summary>
        internal static Action Idle;

        public static bool IsCurrent => Thread.CurrentThread == thread;

        internal static void Start()
        {
            if (thread != null) return;
            thread = new Thread(Loop) { IsBackground = true, Name = "main" };
            thread.Start();
        }

        static void Loop()
        {
            SynchronizationContext.SetSynchronizationContext(new Context());
            foreach (var work in queue.GetConsumingEnumerable())
            {
                try { work(); if (queue.Count == 0) Idle?.Invoke(); }
                catch (Exception e) { Phone.Crashed(e); }
                Interlocked.Exchange(ref lastWork, Stopwatch.GetTimestamp());
                Interlocked.Decrement(ref pending);
            }
        }

        public static void Post(Action work)
        {
            Interlocked.Increment(ref pending);
            queue.Add(work);
        }

        public static Task<T> Run<T>(Func<T> work)
        {
            if (IsCurrent) return Task.FromResult(work());
            var done = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
            Post(() => { try { done.SetResult(work()); } catch (Exception e) { done.SetException(e); } });
            return done.Task;
        }

        public static Task Run(Action work) => Run(() => { work(); return true; });

        /// <summary>Completes once no work has run for <paramref name="quiet"/> (or after <paramref name="max"/>).</summary>
        public static async Task WhenIdle(int quiet = 300, int max = 5000)
        {
            var sw = Stopwatch.StartNew();
            while (sw.ElapsedMilliseconds < max)
            {
                if (Volatile.Read(ref pending) == 0 && Stopwatch.GetElapsedTime(Interlocked.Read(ref lastWork)).TotalMilliseconds >= quiet) return;
                await Task.Delay(20);
            }
        }

        sealed class Context : SynchronizationContext
        {
            public override void Post(SendOrPostCallback d, object state) => UiThread.Post(() => d(state));
            public override void Send(SendOrPostCallback d, object state) => Run(() => d(state)).Wait();
            public override SynchronizationContext CreateCopy() => this;
        }
    }

    static class Headless
    {
        internal static void Install()
        {
            Device.PlatformServices = new PlatformServices();
            Device.Info = new ScreenInfo();
            Device.SetIdiom(TargetIdiom.Phone);
            Ticker.SetDefault(new HeadlessTicker());
            DependencyService.Register<ISystemResourcesProvider, SystemResources>();
            Registrar.RegisterAll(new[] { typeof(ExportRendererAttribute) });
        }

        sealed class PlatformServices : IPlatformServices
        {
            public bool IsInvokeRequired => !UiThread.IsCurrent;
            public string RuntimePlatform => Device.Android;
            /// <summary>
            /// Always Light here, unlike Xamarin.Forms on Android, which reads the system's night
            /// mode.
            /// </summary>
            public OSAppTheme RequestedTheme => OSAppTheme.Light;
            public void BeginInvokeOnMainThread(Action action) => UiThread.Post(action);
            public Ticker CreateTicker() => new HeadlessTicker();
            public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();
            public string GetHash(string input) => GetMD5Hash(input);
            public string GetMD5Hash(string input) => Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(input))).ToLowerInvariant();
            /// <summary>
            /// Every name gives Color.Default in this stub, while Xamarin.Forms on Android looks
            /// the name up among the platform's colors.
            /// </summary>
            public Color GetNamedColor(string name) => Color.Default;
            /// <summary>
            /// Only notes the URI, unlike Xamarin.Forms on Android, which starts an activity to
            /// open it.
            /// </summary>
            public void OpenUriAction(Uri uri) => Phone.Note("open " + uri);
            public void QuitApplication() => Phone.Note("the app asked to quit");
            public IIsolatedStorageFile GetUserStoreForApplication() => new Store();
            /// <summary>
            /// Every view measures 40 high and at most 360 wide whatever its content, where
            /// Xamarin.Forms on Android measures the native view.
            /// </summary>
            public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) =>
                new SizeRequest(new Size(Math.Min(widthConstraint, 360), 40));

            public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => size switch
            {
                NamedSize.Micro => 10, NamedSize.Small => 14, NamedSize.Medium => 17, NamedSize.Large => 22,
                NamedSize.Title => 24, NamedSize.Header => 14, NamedSize.Subtitle => 16, NamedSize.Caption => 12, _ => 14,
            };

            public async Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken)
            {
                using var client = new HttpClient();
                var bytes = await client.GetByteArrayAsync(uri, cancellationToken);
                return new MemoryStream(bytes);
            }

            /// <summary>Device.StartTimer: the callback runs on the UI thread until it returns false.</summary>
            public void StartTimer(TimeSpan interval, Func<bool> callback)
            {
                Timer timer = null;
                timer = new Timer(_ => UiThread.Post(() =>
                {
                    if (callback()) timer.Change(interval, Timeout.InfiniteTimeSpan);
                    else timer.Dispose();
                }), null, interval, Timeout.InfiniteTimeSpan);
            }
        }

        /// <summary>The platform's file store (image cache), in the app's cache folder.</summary>
        sealed class Store : IIsolatedStorageFile
        {
            static string Full(string path) => Path.Combine(Phone.Folder("cache").Path, path);
            public Task CreateDirectoryAsync(string path) { Directory.CreateDirectory(Full(path)); return Task.CompletedTask; }
            public Task<bool> GetDirectoryExistsAsync(string path) => Task.FromResult(Directory.Exists(Full(path)));
            public Task<bool> GetFileExistsAsync(string path) => Task.FromResult(File.Exists(Full(path)));
            public Task<DateTimeOffset> GetLastWriteTimeAsync(string path) => Task.FromResult(new DateTimeOffset(File.GetLastWriteTimeUtc(Full(path))));
            public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access) => OpenFileAsync(path, mode, access, FileShare.Read);
            public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share) =>
                Task.FromResult<Stream>(new FileStream(Full(path), mode, access, share));
        }

        sealed class ScreenInfo : DeviceInfo
        {
            public override Size PixelScreenSize => new Size(720, 1280);
            public override Size ScaledScreenSize => new Size(360, 640);
            public override double ScalingFactor => 2;
        }

        /// <summary>Animation frames every 16 ms on the UI thread while an animation runs.</summary>
        sealed class HeadlessTicker : Ticker
        {
            Timer timer;
            protected override void EnableTimer() =>
                timer ??= new Timer(_ => UiThread.Post(() => SendSignals()), null, 16, 16);
            protected override void DisableTimer() { timer?.Dispose(); timer = null; }
        }

        sealed class SystemResources : ISystemResourcesProvider
        {
            /// <summary>
            /// An empty dictionary, so the system styles that Xamarin.Forms on Android supplies are
            /// absent here.
            /// </summary>
            public IResourceDictionary GetSystemResources() => new ResourceDictionary();
        }
    }
}
