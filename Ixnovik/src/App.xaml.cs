using System.Linq;
using Ixnovik.Constants;
using Ixnovik.Databases;
using Ixnovik.Gamification;
using Ixnovik.Helpers;
using Ixnovik.Pages;
using Ixnovik.Serializers.Resolvers;
using Ixnovik.Services;
using Ixnovik.Sync;
using Newtonsoft.Json;
using SQLite;
using Xamarin.Forms;

namespace Ixnovik
{
    public partial class App : Application
    {
        /// <summary>
        /// Set while the user is away on purpose (phone call, camera), so coming back asks for no PIN.
        /// </summary>
        public static bool PreventPinRequest { get; set; }

        public static bool IsInForeground { get; private set; }

        public App()
        {
            InitializeComponent();

            // Models travel as snake_case Django records. The resolver keeps the last resolved
            // type's fields, so every serializer gets its own.
            JsonConvert.DefaultSettings = () => new JsonSerializerSettings { ContractResolver = new DjangoContractResolver() };

            AsyncHelper.RunSync(Db.Migrate);
            AppConfig.GetData();

            MainPage = !AppConfig.IsLoggedIn ? new Login()
                : !AppConfig.InitialSyncComplete ? new LoadData()
                : (Page)new Home();
        }

        protected override async void OnStart()
        {
            IsInForeground = true;
            PinLock.Lock();

            // After a restart nothing else starts the sync; the initial sync starts it itself.
            if (AppConfig.IsLoggedIn && AppConfig.InitialSyncComplete)
            {
                await PeriodicJob.ScheduleJob();
                MqttSyncClient.Instance.RunOnBackground();
                await GamificationLoader.Instance.Load();
                // The regions are kept in memory only, so a restart sets them up again.
                await Geofence.Instance.MonitorAppointments();
            }

            await SystemTimeCheck.Instance.Run();
        }

        protected override void OnSleep()
        {
            IsInForeground = false;
        }

        protected override async void OnResume()
        {
            IsInForeground = true;
            PinLock.Lock();
            MessagingCenter.Send(this, Signals.APP_RESUMED);
            await SystemTimeCheck.Instance.Run();
        }

        /// <summary>
        /// The page the user sees: the top modal, else the flyout detail's current page, else the root.
        /// </summary>
        public static Page CurrentPage()
        {
            var root = Current?.MainPage;
            return root?.Navigation.ModalStack.LastOrDefault()
                ?? ((root as FlyoutPage)?.Detail as NavigationPage)?.CurrentPage
                ?? root;
        }

        /// <summary>
        /// Stops the sync, wipes the local data and signs out. Both a sign-out (false) and a reset
        /// ordered by the server (true) end on Login, whose initial sync fetches the data again.
        /// </summary>
        public static void ResetData(bool refetchData)
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                MqttSyncClient.Instance.Stop();
                // The connection's last acknowledgements still write to the database: it goes once they are done (5 s at most).
                for (int i = 0; i < 50 && MqttSyncClient.Instance.IsRunning; i++) await System.Threading.Tasks.Task.Delay(100);
                await PeriodicJob.CancelJob();
                GamificationLoader.Instance.Unload();
                AppConfig.Clear();
                // The shared connection would keep writing to the deleted file (read-only to SQLite),
                // so it is closed once the file is gone, and a new database is made as on a first start.
                await Db.DeleteFile();
                SQLiteAsyncConnection.ResetPool();
                await Db.Migrate();
                Current.MainPage = new Login();
            });
        }

        public static void Terminate()
        {
            DependencyService.Get<IProcess>().Terminate();
        }
    }
}
