using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Ixnovik.Droid;
using PhoneStandIn;
using Xamarin.Forms;

// One app per test process: the tests share it, one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Ixnovik.Tests
{
    /// <summary>The app tests' collection: <c>[Collection("App")]</c> on a test class, with an AppFixture in its constructor.</summary>
    [CollectionDefinition("App")]
    public class AppCollection : ICollectionFixture<AppFixture> { }

    /// <summary>
    /// The app on the phone stand-in, started once on a fresh data folder, near the seed's first address. It expects the
    /// server stand-in to be running (README "The servers"). Tests start from a known screen with EnsureSignedOut() or
    /// EnsureHome(), then drive Screen as a user does ("tap ...", "type ... = ...").
    /// </summary>
    public class AppFixture : IAsyncLifetime
    {
        public const string Email = "ana@acme.example", Password = "ana-secret-1", Pin = "1234";
        static readonly TimeSpan Timeout = TimeSpan.FromSeconds(60);

        public Screen Screen { get; private set; }

        public async Task InitializeAsync()
        {
            Environment.SetEnvironmentVariable("IXNOVIK_DATA_DIR", Directory.CreateTempSubdirectory("ixnovik-phone").FullName);
            Environment.SetEnvironmentVariable("IXNOVIK_POSITION", "38.7101,-9.1378");
            Screen = await Phone.Start(typeof(IxnovikApplication).Assembly);
        }

        public Task DisposeAsync() => Task.CompletedTask;

        /// <summary>Runs a command on the screen (tap, type, back, pause, resume, ...).</summary>
        public Task Do(string command) => Screen.Execute(command);

        /// <summary>Whether an alert or action sheet is open; its title and message are on the screen.</summary>
        public bool AlertOpen => Screen.Render().Contains("\n+-- ");

        /// <summary>The sign-in page with no one signed in, through the app's own sign-out (App.ResetData).</summary>
        public async Task EnsureSignedOut()
        {
            while (AlertOpen) await Do("back");
            if (!AppConfig.IsLoggedIn && Screen.App.MainPage is Pages.Login && Screen.TopPage is Pages.Login) return;
            App.ResetData(false);
            await Until(() => Screen.TopPage is Pages.Login && !AppConfig.IsLoggedIn, "the sign-in page after sign-out");
            await UiThread.WhenIdle();
        }

        /// <summary>
        /// Home's first screen (the appointments): signs in as ana if needed, through the download, her PIN and the PIN
        /// lock; else closes alerts, modal pages and popups, and opens the appointments from the menu.
        /// </summary>
        public async Task EnsureHome()
        {
            for (var until = DateTime.UtcNow + Timeout * 2; DateTime.UtcNow < until;)
            {
                var top = Screen.TopPage;
                var text = Screen.Render();
                if (text.Contains("\n+-- "))
                    // the location notice and the single-login question are answered; other alerts cancelled
                    await Do(text.Contains("Location access") || text.Contains("another device") ? "tap OK" : "back");
                else if (top is Pages.Login && Screen.App.MainPage is Pages.Login)
                {
                    await Do("type E-mail = " + Email);
                    await Do("type Password = " + Password);
                    await Do("tap Sign in");
                    await Until(() => Screen.TopPage is not Pages.Login || AlertOpen, "the sign-in's answer");
                }
                else if (top is Pages.LoadData load)
                {
                    var model = (ViewModels.LoadData)load.BindingContext;
                    if (model.Progress >= 1 && !model.IsSyncing)
                    {
                        await Do("tap Continue");
                        await Until(() => Screen.TopPage is not Pages.LoadData || AlertOpen, "the page after the download");
                    }
                    else await Task.Delay(200);
                }
                else if (top is Pages.ShowPin) await Do("tap Continue");
                else if (top is Pages.PinInput) foreach (var digit in Pin) { if (Screen.TopPage is Pages.PinInput) await Do("tap " + digit); }
                else if (Screen.App.MainPage is Pages.Home home && Screen.App.MainPage.Navigation.ModalStack.Count == 0
                         && home.Detail is NavigationPage nav && nav.StackDepth == 1 && top is Pages.Appointments) return;
                else if (Screen.App.MainPage is Pages.Home && Screen.App.MainPage.Navigation.ModalStack.Count == 0) await Menu("Appointments");
                else if (Screen.App.MainPage.Navigation.ModalStack.Count > 0) await Do("back");
                else await Task.Delay(200);
            }
            throw new TimeoutException("Home did not show:\n" + Screen.Render());
        }

        /// <summary>Opens a section of Home's menu (its title as the menu shows it, e.g. "Settings").</summary>
        public async Task Menu(string item)
        {
            if (Screen.App.MainPage is not Pages.Home) await EnsureHome();
            await Do("tap " + item);
        }

        /// <summary>Sends a server command to a user's devices through the server stand-in's admin route (README "The servers").</summary>
        public static async Task SendCommand(string command, string user = "ana", string json = "{}")
        {
            using var http = new HttpClient();
            (await http.PostAsync($"http://127.0.0.1:8180/admin/send/{command}/{user}", new StringContent(json))).EnsureSuccessStatusCode();
        }

        /// <summary>Waits until <paramref name="probe"/> gives a value other than its default (false, null, 0); fails after a minute.</summary>
        public static async Task<T> Until<T>(Func<Task<T>> probe, string what)
        {
            for (var until = DateTime.UtcNow + Timeout; ; await Task.Delay(200))
            {
                var value = await probe();
                if (!Equals(value, default(T))) return value;
                if (DateTime.UtcNow > until) throw new TimeoutException("waited in vain for " + what);
            }
        }

        public static Task<T> Until<T>(Func<T> probe, string what) => Until(() => Task.FromResult(probe()), what);
    }
}
