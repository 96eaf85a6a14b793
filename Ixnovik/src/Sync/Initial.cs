/*
 * Rebuilds the device's local data from the server and re-establishes MQTT sync. Sync runs fixed
 * steps in order: stop the sync client, clear temp files and the database, reset and then recreate
 * the broker session around the bundle download, request device data, load the journal and relink
 * foreign keys. Only then does it set the completion flags, raise Finished and start background
 * syncing. Progress from each package is re-raised through OnStatus.
 */
using System;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Ixnovik.Events;
using Ixnovik.Databases;
using Ixnovik.Databases.Models;
using Ixnovik.Gamification;
using Ixnovik.Helpers;
using Ixnovik.Services;
using Ixnovik.Sync.Packages;

namespace Ixnovik.Sync
{
    public class Initial
    {
        public event OnStatus OnStatus;
        public event Finished Finished;
        public async Task Sync()
        {
            var eventName = AppConfig.IsFirstSync ? "Iniciou o Sync Inicial" : "Iniciou Recarga de Dados";
            SegmentHelper.TrackEvent(eventName);

            // Both flags are cleared first, so if any later step throws they stay false and the
            // sync counts as unfinished.
            AppConfig.BundleSyncComplete = false;
            AppConfig.InitialSyncComplete = false;

            await this.WaitSyncClientStop();
            await this.DeleteTempFiles();
            await this.ResetDatabase();
            await this.CleanMqttSession();

            // The bundle is downloaded between cleaning and recreating the broker session, and the
            // device-data request is published only after the new subscriptions exist.
            await this.SyncPackage(new Bundle());

            await this.CreateMqttSession();
            await this.SendDeviceSpecificDataRequest();

            await this.SyncPackage(new Journal());
            await DualKeyMatcher.PairAllForeignKeys(); // FK issue
            this.FinalOperations();

            AppConfig.BundleSyncComplete = true;

            if (AppConfig.IsFirstSync)
            {
                SegmentHelper.Identify();
            }

            var eventNameFinish = AppConfig.IsFirstSync ? "Finalizou o Sync Inicial" : "Finalizou Recarga de Dados";
            SegmentHelper.TrackEvent(eventNameFinish);

            AppConfig.InitialSyncComplete = true;
            AppConfig.IsFirstSync = false;
            AppConfig.DeviceInfoLastSync = DateTime.Now;
            AppConfig.DeviceInfoUpdated = true;

            Db.FakeMigrations();

            await this.DeleteTempFiles();
            // Finished is raised before the background service and gamification loading start, so
            // listeners hear of completion while those steps still run.
            this.OnFinishedChanged(this, new StatusEventArgs("Processo encerrado"));

            await this.StartBackgroundService();
            await GamificationLoader.Instance.Load();
        }

        async Task DeleteTempFiles()
        {
            var tempDir = await FileManager.GetTempFolder();
            foreach (var file in tempDir.GetFiles())
            {
                file.Delete();
            }
        }

        async Task ResetDatabase()
        {
            await Db.TruncateTables();
            await Db.Create();
        }

        /// <summary>
        /// The progress forwarder is attached before Download, so both download and processing
        /// progress reach OnStatus.
        /// </summary>
        async Task SyncPackage(Package package)
        {
            package.OnStatus += this.OnStatusChanged;
            await package.Download();
            await package.Process();
        }

        void OnStatusChanged(object sender, ProgressEventArgs args)
            => OnStatus?.Invoke(this, args);

        void OnFinishedChanged(object sender, StatusEventArgs args)
            => Finished?.Invoke(this, args);

        /// <summary>
        /// Calls SoftStop again every 200 ms and returns only once the shared client reports
        /// Stopped or WaitingInitialSync.
        /// </summary>
        async Task WaitSyncClientStop()
        {
            var client = MqttSyncClient.Instance;
            while (client.Status != MqttSyncStatus.Stopped
                 && client.Status != MqttSyncStatus.WaitingInitialSync)
            {
                client.SoftStop();
                await Task.Delay(TimeSpan.FromSeconds(0.2));
            }
        }

        Task CleanMqttSession()
        {
            // The blocking retry loop runs on a separate task and reuses one client, pausing 1 s
            // after each failed attempt.
            return Task.Factory.StartNew(() =>
            {
                var client = new CleanSessionClient();
                // Repeat until connection to broker is made
                while (!client.IsClean)
                {
                    client.RunSafe();
                    Task.Delay(1000).Wait();
                }
            });
        }

        Task CreateMqttSession()
        {
            return Task.Factory.StartNew(() =>
            {
                var client = new CreateSessionClient();
                // Repeat until connection to broker is made
                while (!client.IsSubscribed)
                {
                    client.RunSafe();
                    Task.Delay(1000).Wait();
                }
            });
        }

        /// <summary>
        /// Builds {"message_type": "DEVICE_SPECIFIC_DATA_REQUEST"} for the upstream topic, stores
        /// it, queues it and then asks the shared client to publish immediately.
        /// </summary>
        async Task SendDeviceSpecificDataRequest()
        {
            var message = new JObject();
            message["message_type"] = "DEVICE_SPECIFIC_DATA_REQUEST";

            var msg = ArbitraryMessage.FromJson(message, SyncTopics.UpstreamClient);

            // save in database
            await Db.Save(msg);

            // enqueue
            await SyncQueueManager.Instance.Enqueue(msg, true);

            // force publish
            MqttSyncClient.Instance.PublishNow();
        }

        /// <summary>
        /// The periodic job is scheduled before the shared client starts running in the background.
        /// </summary>
        async Task StartBackgroundService()
        {
            await PeriodicJob.ScheduleJob();

            MqttSyncClient.Instance.RunOnBackground();
        }

        async void FinalOperations()
        {
            AppConfig.GetData();
        }

    }
}
