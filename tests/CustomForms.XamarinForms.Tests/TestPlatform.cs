// Test helper: the least of a Xamarin.Forms platform that pages and controls need off a phone (the UI thread is the
// test's thread; nothing is drawn).
using System;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace CustomForms.XamarinForms.Tests
{
    /// <summary>
    /// Runs main-thread work inline and returns fixed sizes, so bindings and layout work with no
    /// renderer.
    /// </summary>
    sealed class TestPlatform : IPlatformServices
    {
        /// <summary>
        /// The services are installed once for the whole test process. Calling the empty Init is
        /// enough to make this constructor run before the first page is built.
        /// </summary>
        static TestPlatform() => Device.PlatformServices = new TestPlatform();

        internal static void Init() { }

        public bool IsInvokeRequired => false;
        public string RuntimePlatform => Device.Android;
        public OSAppTheme RequestedTheme => OSAppTheme.Light;
        /// <summary>
        /// Runs the action inline, so anything the form posts to the UI thread has finished when
        /// the call returns.
        /// </summary>
        public void BeginInvokeOnMainThread(Action action) => action();
        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();
        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => 14;
        /// <summary>
        /// Every native view measures 100 by 40, whatever the constraints.
        /// </summary>
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => new SizeRequest(new Size(100, 40));
        public Color GetNamedColor(string name) => Color.Default;
        /// <summary>
        /// Timers, streams, storage, hashing and URIs throw, so a test that reaches them fails at
        /// once.
        /// </summary>
        public Ticker CreateTicker() => throw new NotSupportedException();
        public string GetHash(string input) => throw new NotSupportedException();
        public string GetMD5Hash(string input) => throw new NotSupportedException();
        public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => throw new NotSupportedException();
        public IIsolatedStorageFile GetUserStoreForApplication() => throw new NotSupportedException();
        public void OpenUriAction(Uri uri) => throw new NotSupportedException();
        public void QuitApplication() => throw new NotSupportedException();
        public void StartTimer(TimeSpan interval, Func<bool> callback) => throw new NotSupportedException();
    }
}
