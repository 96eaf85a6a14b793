/*
 * Runs the app's single MQTT sync session on a long-running background task. An outer loop in Run_
 * waits until the initial bundle sync and the user credentials are ready, opens a connection, and
 * backs off for a growing time after each failure. Inside a connection, RunConnectionLoop keeps
 * calling conn.Loop and publishes one queued outgoing item per pass through MqttSyncPublisher.
 * While idle, it also wakes the receive processor, requests orphan resyncs and retries old queue
 * entries. Incoming publishes reach MqttSyncReceiver through connection events, which also refresh
 * LastActivityTime so CheckActivityStatus can switch between syncing and idle. Other threads steer
 * the loops through Stop, SoftStop, ReconnectNow and PublishNow, using flags, the reconnect event
 * and InterruptLoop.
 */
#region

using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Ixnovik.Databases;
using Ixnovik.Databases.Models;
using Ixnovik.Exceptions;
using Ixnovik.Helpers;
using Ixnovik.Services;
using Ixnovik.Sync.MessageHandlers;
using Ixnovik.Sync.ModelReceiveHandlers;
using Newtonsoft.Json.Linq;
using StriderMqtt;
using StriderMqtt.Sqlite;
using Xamarin.Essentials;
using KeepAlive = Ixnovik.Constants.KeepAlive;

#endregion

namespace Ixnovik.Sync
{
    public class MqttSyncClient
    {
        /// <summary>
        /// At-least-once delivery is used both for every publish, through the publisher, and for
        /// every topic subscription in SubscribeTopics.
        /// </summary>
        private static readonly MqttQos QOS = MqttQos.AtLeastOnce;
        /// <summary>
        /// Upper bound of the logistic backoff in ReconnectionWait; the wait approaches but never
        /// reaches 10 seconds.
        /// </summary>
        private static readonly TimeSpan MaxReconnectionWait = TimeSpan.FromSeconds(10);
        /// <summary>
        /// Pause between checks while the initial sync or the user credentials are not ready yet.
        /// </summary>
        private static readonly TimeSpan SyncWait = TimeSpan.FromSeconds(3);
        private static readonly TimeSpan ConnectTimeoutMax = TimeSpan.FromSeconds(20);
        private static readonly TimeSpan KeepAliveInterval = TimeSpan.FromSeconds(20);
        private static readonly TimeSpan SocketOpsTimeout = TimeSpan.FromSeconds(5);
        private static readonly TimeSpan IdleLoopTimeout = TimeSpan.FromSeconds(10);

        // Wait this time since last message sent / received before publishing 
        // the "IDLE" packet event allowing other operations to Ping, Resync, etc.
        // Also affects consecutive published packets on a batch. The shorter this value
        // the shorter the time it takes to Resync a batch but the higher the overhead.
        internal static readonly TimeSpan SyncActivityTimeout = TimeSpan.FromSeconds(2);

        private static readonly string PersistenceFileName = "mqttsync.pers";

        /// <summary>
        /// Cleared only by Stop; ends the outer loop in Run_.
        /// </summary>
        private bool KeepRunning;
        /// <summary>
        /// Ends the inner connection loop; when it is false after a disconnect, Run_ skips the
        /// reconnection wait.
        /// </summary>
        private bool KeepConnected;
        /// <summary>
        /// Counts consecutive reconnection attempts; it grows in ReconnectionWait and is reset to
        /// zero after a successful connect or by ReconnectNow.
        /// </summary>
        private int ConnectionFailureCount;
        /// <summary>
        /// Set only while RunMqttConnection holds an open connection, so other threads can
        /// interrupt its loop; while it is null, PublishNow and the stop methods skip the
        /// interrupt.
        /// </summary>
        private MqttConnection CurrentConnection;
        private MqttSyncPublisher Publisher;
        private MqttSyncReceiver Receiver;
        /// <summary>
        /// Environment.TickCount of the last publish sent, received or started; it is set to zero
        /// right after connecting, so the first activity check can report idle.
        /// </summary>
        private long LastActivityTime;
        private readonly ManualResetEvent stoppedEvent = new ManualResetEvent(true);
        /// <summary>
        /// Signalled by ReconnectNow to cut short the wait in ReconnectionWait.
        /// </summary>
        private readonly AutoResetEvent reconnectEvent = new AutoResetEvent(false);

        /// <summary>
        /// Created on the first connect and keeps MQTT session state in a SQLite file in the app's
        /// database folder; the folder lookup is awaited synchronously because Lazy needs a
        /// synchronous factory.
        /// </summary>
        private Lazy<IMqttPersistence> Persistence = new Lazy<IMqttPersistence>(
            () => new SqlitePersistence(
                Path.Combine(AsyncHelper.RunSync(async () => await FileManager.GetDatabaseFolder()),
                    PersistenceFileName)),
            LazyThreadSafetyMode.ExecutionAndPublication
        );

        /// <summary>
        /// Guards the check and the setting of IsRunning together, so only one Run body executes at
        /// a time.
        /// </summary>
        private object runLock = new object();
        private MqttSyncStatus _status = MqttSyncStatus.Stopped;
        /// <summary>
        /// Single shared instance; the private constructor runs once, on the first access to
        /// Instance.
        /// </summary>
        private static Lazy<MqttSyncClient> Implementation = new Lazy<MqttSyncClient>(() => new MqttSyncClient(), LazyThreadSafetyMode.ExecutionAndPublication);

        public static MqttSyncClient Instance => Implementation.Value;

        public event EventHandler<SyncStatusEventArgs> StatusChanged;

        /// <summary>
        /// Creates the publisher and registers the message and model handlers once, before any
        /// connection exists.
        /// </summary>
        private MqttSyncClient()
        {
            Publisher = new MqttSyncPublisher(QOS);
            MessageHandlersSetup.Instance.Value.MakeSubscriptions();
            ModelReceiveHandlersSetup.Instance.Value.MakeSubscriptions();
        }

        public bool IsRunning { get; private set; }

        private bool IsIdle => _status == MqttSyncStatus.ConnectedIdle;

        /// <summary>
        /// Setting the same value again raises no event, so the status updates repeated on every
        /// loop pass stay silent.
        /// </summary>
        public MqttSyncStatus Status
        {
            get => _status;
            private set
            {
                if (value != _status)
                {
                    _status = value;
                    OnStatusChanged();
                }
            }
        }

        /// <summary>
        /// The connection loop blocks for up to 10 seconds while idle and 2 seconds while syncing,
        /// so a busy link rechecks its activity and publishes more often.
        /// </summary>
        private TimeSpan LoopTimeout => IsIdle ? IdleLoopTimeout : SyncActivityTimeout;

        /// <summary>
        /// Relies on the enum order: Connected and every value declared after it count as
        /// connected.
        /// </summary>
        public bool IsConnected => Status >= MqttSyncStatus.Connected;

        /// <summary>
        /// Starts Run on a dedicated long-running thread because the loops block with Wait and
        /// WaitOne; calling it again while a run is active only forces a reconnect and a publish.
        /// </summary>
        public void RunOnBackground()
        {
            Task.Factory.StartNew(() => Run(), TaskCreationOptions.LongRunning);
        }

        private async Task Run()
        {
            // Inside the lock, a second caller sees IsRunning and, instead of starting another
            // loop, wakes the reconnect wait and interrupts the current loop.
            lock (runLock)
            {
                if (IsRunning)
                {
                    ReconnectNow();
                    PublishNow();
                    return;
                }

                IsRunning = true;
                KeepRunning = true;
                stoppedEvent.Reset();
            }

            try
            {
                // The receiver lives for the whole run and is disposed when Run_ returns or
                // throws.
                using (Receiver = new MqttSyncReceiver(this))
                {
                    await Run_();
                }
            }
            catch (Exception e)
            {
                ExceptionTracker.Track(e);
            }
            finally
            {
                // Clears the running flag even after an exception, so a later RunOnBackground can
                // start a new run.
                IsRunning = false;
                Status = MqttSyncStatus.Stopped;
            }
        }

        /// <summary>
        /// Each pass either waits for the prerequisites or runs one whole connection. It then sorts
        /// any failure, marks the client disconnected and backs off before the next pass. The loop
        /// ends only when Stop clears KeepRunning.
        /// </summary>
        private async Task Run_()
        {
            Status = MqttSyncStatus.Disconnected;
            while (KeepRunning)
            {
                try
                {
                    // Nothing connects until the bundle sync has completed and the database check
                    // passes; the loop polls every 3 seconds until then.
                    if (!(AppConfig.BundleSyncComplete && AppConfig.CheckDb()))
                    {
                        Status = MqttSyncStatus.WaitingInitialSync;
                        Task.Delay(SyncWait).Wait();
                        continue;
                    }

                    // Needs a non-zero global user id plus an API username and key; otherwise it
                    // logs which fields are missing and retries after 3 seconds.
                    if (UserDataLoaded)
                    {
                        Status = MqttSyncStatus.Connecting;
                        await RunMqttConnection();
                    }
                    else
                    {
                        WarnUserDataNotLoaded();
                        Task.Delay(SyncWait).Wait();
                    }
                }
                catch (MqttConnectException e)
                {
                    Console.WriteLine("MqttSyncClient.Run WARNING: connect error " + e);
                    ExceptionTracker.Track(e);
                    // A refused login resets the app data; any other refused connect is only
                    // tracked and then retried after the backoff.
                    if (e.ReturnCode == ConnackReturnCode.NotAuthorized)
                    {
                        App.ResetData(true);
                    }
                }
                catch (MqttTimeoutException e)
                {
                    Console.WriteLine("MqttSyncClient.Run WARNING: protocol timeout error");
                    ExceptionTracker.Track(e);
                }
                catch (MqttClientException e)
                {
                    Console.WriteLine("MqttSyncClient.Run WARNING: not connected " + e);
                    // Closed transports and ended streams are logged but not tracked; the same
                    // goes for the socket messages below and for IOException or SocketException.
                    if (!e.Message.Contains("Transport is closed") && !e.Message.Contains("Stream end reached"))
                        ExceptionTracker.Track(e);
                }
                catch (AggregateException e)
                {
                    Console.WriteLine("MqttSyncClient.Run WARNING: aggregate exception: " + e);
                    if (!e.Message.Contains("Connection reset by peer")
                        && !e.Message.Contains("Network subsystem is down")
                        && !e.Message.Contains("Operation on non-blocking socket would block")
                        && !e.Message.Contains("Connection timed out"))
                        ExceptionTracker.Track(e);
                }
                catch (Exception e)
                {
                    Console.WriteLine("MqttSyncClient.Run ERROR: " + e);
                    if (!(e is IOException) && e.GetType().Name != "SocketException")
                        ExceptionTracker.Track(e);
                }
                finally
                {
                    // Runs after every pass, whether it succeeded or not, so PublishNow and Stop
                    // never interrupt a connection that is already gone.
                    CurrentConnection = null;
                    if (Status != MqttSyncStatus.Disconnected) Bugfender.Debug("Sync", "Disconnected");
                    Status = MqttSyncStatus.Disconnected;
                }

                // After SoftStop, KeepConnected is false here, so the loop skips the backoff and
                // the next pass reconnects at once; RunMqttConnection then sets the flag to true
                // again.
                if (KeepConnected) ReconnectionWait();
            }
        }

        private async Task RunMqttConnection()
        {
            Bugfender.Debug("Sync", "Connecting...");

            // Starts the processor that drains the incoming queue if it is not already running, so
            // messages received on this connection get handled.
            if (!MqttSyncReceiverProcessor.Instance.IsRunning)
            {
                MqttSyncReceiverProcessor.Instance.Run();
            }


            // The connection args are read here, so the credentials cached in CurrentUserInfo are
            // used until Stop or WarnUserDataNotLoaded clears them.
            using (var conn = new MqttConnection(ConnectionArgs, Persistence.Value))
            {
                CurrentConnection = conn;
                KeepConnected = true;
                LastActivityTime = 0;
                conn.PublishReceived += ConnectionPublishReceived;
                conn.PublishSent += ConnectionPublishSent;
                conn.BatchReceived += ConnectionBatchReceived;
                try
                {
                    conn.Connect();

                    Bugfender.Debug("Sync", "Connected...");

                    Status = MqttSyncStatus.Connected;

                    // A successful connect resets the backoff, so the next drop reconnects after
                    // about 0.18 seconds.
                    ConnectionFailureCount = 0;

                    await RunConnectionLoop(conn);

                    // Reached only when the loop ends without an exception, such as after SoftStop
                    // or Stop.
                    conn.Disconnect();
                }
                // A refused connect goes on to Run, which resets the data when the login is refused.
                catch (Exception e) when (!(e is MqttConnectException))
                {
                    Status = MqttSyncStatus.Disconnected;
                    Console.WriteLine("MqttSyncClient.RunMqttConnection [debug] error " + e.Message);
                    throw;
                }
                finally
                {
                    // The handlers are removed before the connection is disposed, so this
                    // singleton keeps no link to the closed connection.
                    conn.PublishReceived -= ConnectionPublishReceived;
                    conn.PublishSent -= ConnectionPublishSent;
                    conn.BatchReceived -= ConnectionBatchReceived;
                }
            }
        }

        /// <summary>
        /// Runs once per connection. It updates the device info, requests remote settings if none
        /// have been received, and restores the subscriptions when the broker kept no session. It
        /// then loops until KeepConnected is cleared or conn.Loop returns false.
        /// </summary>
        private async Task RunConnectionLoop(MqttConnection conn)
        {
            await RegisterDevice();

            if (!RemoteConfig.Received)
                await RequestSettingsValues();

            // With CleanSession false the broker keeps the subscriptions, so topics are subscribed
            // only when it reports no stored session.
            if (!conn.IsSessionPresent)
            {
                Console.WriteLine("MqttSyncClient.RunConnectionLoop [WARNING] Session was not present!!!");
                SubscribeTopics(conn);
            }

            // Loop returns early when InterruptLoop is called; this is how PublishNow and a sent
            // publish make the next item go out without waiting for LoopTimeout.
            while (KeepConnected && conn.Loop(LoopTimeout))
            {
                CheckActivityStatus();

                // At most one item is published per pass; the sent event interrupts the loop to
                // start the next one.
                if (!conn.IsPublishing && Publisher.MessagesCount > 0)
                    await PublishItems(conn);

                // This work runs only while idle. With nothing pending in the incoming queue,
                // orphans get a resync request. Pending incoming work wakes the processor.
                // Outgoing entries older than the keep-alive period are retried.
                if (Status == MqttSyncStatus.ConnectedIdle)
                {
                    var hasOrphans = await OrphanObject.HasOrphans();
                    var pendingToProcess = await MqttSyncReceiverProcessor.Instance.CountPending();

                    if (pendingToProcess == 0 && hasOrphans)
                    {
                        await CheckOrphanResyncRequest();
                    }

                    if (pendingToProcess > 0)
                    {
                        MqttSyncReceiverProcessor.Instance.Set();
                    }

                    if (OutgoingQueue.Count > 0)
                    {
                        SyncQueueManager.RetryOlderEntries(DateTime.Now - KeepAlive.DefaultPeriodDefaultTimeSpan);
                    }
                }
            }
        }

        private async Task PublishItems(MqttConnection conn)
        {
            // Marks activity before publishing, so the status stays syncing while the publish is
            // in flight.
            LastActivityTime = Environment.TickCount;
            await Publisher.PublishOne(conn);
        }

        private void SubscribeTopics(MqttConnection conn)
        {
            var subscriptionTopics = SyncTopics.SubscriptionTopics;
            var qoss = Enumerable.Repeat(QOS, subscriptionTopics.Length).ToArray();
            conn.Subscribe(subscriptionTopics, qoss);
        }

        /// <summary>
        /// Reports idle only when more than 2000 ms have passed since the last client activity and,
        /// unless the receiver has stored nothing yet, more than 2000 ms since its last stored
        /// message. For example, with TickCount 10000, LastActivityTime 7000 and
        /// LastProcessedMessage 9000, the receiver gap is only 1000 ms, so the status stays
        /// syncing.
        /// </summary>
        private void CheckActivityStatus()
        {
            if (Environment.TickCount - LastActivityTime > SyncActivityTimeout.TotalMilliseconds)
            {
                if (Receiver.LastProcessedMessage == 0
                    || Environment.TickCount - Receiver.LastProcessedMessage > SyncActivityTimeout.TotalMilliseconds)
                {
                    Status = MqttSyncStatus.ConnectedIdle;
                    return;
                }
            }

            Status = MqttSyncStatus.ConnectedSyncing;
        }

        /// <summary>
        /// Resets the failure count so the next backoff starts short, and wakes a ReconnectionWait
        /// that is in progress.
        /// </summary>
        public void ReconnectNow()
        {
            ConnectionFailureCount = 0;
            reconnectEvent.Set();
        }

        /// <summary>
        /// Does nothing while a publish is in flight, since the sent event interrupts the loop
        /// itself.
        /// </summary>
        public void PublishNow()
        {
            if (CurrentConnection != null && !CurrentConnection.IsPublishing)
                CurrentConnection.InterruptLoop();
        }

        /// <summary>
        /// Ends the current connection only; Run_ keeps running and reconnects without a backoff.
        /// </summary>
        public void SoftStop()
        {
            KeepConnected = false;
            if (CurrentConnection != null)
            {
                CurrentConnection.InterruptLoop();
            }
        }

        /// <summary>
        /// Ends both loops and clears the cached credentials, so a later run reads them again from
        /// AppConfig; it also stops the incoming-queue processor.
        /// </summary>
        public void Stop()
        {
            KeepRunning = false;
            KeepConnected = false;
            CurrentUserInfo = null;
            if (CurrentConnection != null)
            {
                CurrentConnection.InterruptLoop();
            }

            MqttSyncReceiverProcessor.Instance.Stop();
        }

        public void TriggerStatusChanged()
        {
            OnStatusChanged();
        }

        /// <summary>
        /// Raised from the connection's loop. The receive runs synchronously, so the message is
        /// stored in the incoming queue before the loop continues. The status event fires again
        /// with one received message after the plain status change.
        /// </summary>
        private void ConnectionPublishReceived(object sender, PublishReceivedEventArgs e)
        {
            LastActivityTime = Environment.TickCount;
            Status = MqttSyncStatus.ConnectedSyncing;
            OnStatusChanged(0, 1);

            if (Receiver == null)
                throw new InvalidOperationException("Receiver is not defined");

            AsyncHelper.RunSync(() => Receiver.ReceiveMessage(e));
        }

        /// <summary>
        /// Lets the publisher unregister the item when no response is expected, then interrupts the
        /// loop so the next queued item is published at once.
        /// </summary>
        private void ConnectionPublishSent(object sender, IdentifiedPacketEventArgs e)
        {
            LastActivityTime = Environment.TickCount;
            Status = MqttSyncStatus.ConnectedSyncing;
            OnStatusChanged(1);

            Publisher.HandleMessagePublished(e.PacketId);

            if (CurrentConnection != null)
                CurrentConnection.InterruptLoop();
        }

        /// <summary>
        /// Stores the whole batch in one database transaction and reports the batch size as the
        /// received count.
        /// </summary>
        private void ConnectionBatchReceived(object sender, BatchReceivedEventArgs e)
        {
            LastActivityTime = Environment.TickCount;
            Status = MqttSyncStatus.ConnectedSyncing;
            OnStatusChanged(0, e.Publishes.Length);

            if (Receiver == null)
                throw new InvalidOperationException("Receiver is not defined");

            AsyncHelper.RunSync(() => Receiver.ReceiveMessages(e.Publishes));
        }

        private void OnStatusChanged(int messagesSent = 0, int messagesReceived = 0)
        {
            StatusChanged?.Invoke(this,
                new SyncStatusEventArgs(Status) {MessagesSent = messagesSent, MessagesReceived = messagesReceived});
        }

        // Gradually increase the waiting time since last failure
        private void ReconnectionWait()
        {
            // Logistic curve: wait = 10 / (1 + e^(-0.5 * (failures - 8))) seconds. With 0 failures
            // the wait is about 0.18 s, with 8 it is 5 s and with 16 about 9.8 s; the count is
            // raised after the wait is computed, and ReconnectNow can end the wait early.
            const double midPoint = 8.0;
            const double growthRate = -0.5;

            var x = ConnectionFailureCount - midPoint;
            var time = MaxReconnectionWait.TotalSeconds / (1 + Math.Exp(growthRate * x));

            ConnectionFailureCount++;
            reconnectEvent.WaitOne(TimeSpan.FromSeconds(time));
        }

        // Gradually increase the connection timeout interval since last failure and success
        private TimeSpan GetConnectionTimeout()
        {
            const double midPoint = 3.0;
            const double growthRate = -0.27;

            var x = ConnectionFailureCount - midPoint;
            return TimeSpan.FromSeconds(ConnectTimeoutMax.TotalSeconds / (1 + Math.Exp(growthRate * x)));
        }

        /// <summary>
        /// Saves an APP_SETTINGS_REQUEST message for the upstream client topic and enqueues it, so
        /// it goes out through the publisher like any other queued entry.
        /// </summary>
        private async Task RequestSettingsValues()
        {
            var model = new JObject();
            model["message_type"] = "APP_SETTINGS_REQUEST";
            var m = ArbitraryMessage.FromJson(model, SyncTopics.UpstreamClient);

            await Db.Save(m);
            await SyncQueueManager.Instance.Enqueue(m, true);
        }

        /// <summary>
        /// Requests a resync for each orphan that GetRetrials returns and records the date of the
        /// request.
        /// </summary>
        private async Task CheckOrphanResyncRequest()
        {
            var orphans = await OrphanObject.GetRetrials();
            foreach (OrphanObject o in orphans)
            {
                o.RequestResync();
                o.UpdateLastRequestDate();
            }
        }

        /// <summary>
        /// Writes the device record only when AppConfig marks the device info as changed. It reuses
        /// the first stored Device row or creates a new one, then clears the flag so later connects
        /// skip this step.
        /// </summary>
        private async Task RegisterDevice()
        {
            if (AppConfig.DeviceInfoUpdated)
            {
                using (var conn = IxnovikDatabase.GetAsyncConnection())
                {
                    var d = await conn.Table<Device>().FirstOrDefaultAsync() ?? new Device();
                    d.GlobalId = AppConfig.DeviceObjectId;
                    d.CreationAt = AppConfig.DeviceInfoLastSync;
                    d.UserId = AppConfig.GlobalUserId;
                    d.DeviceId = AppConfig.DeviceId;
                    d.AppVersion = AppInfo.VersionString;
                    d.AppBuild = Convert.ToInt32(AppInfo.BuildString);
                    d.Os = DeviceInfo.Platform.ToString();
                    d.OsVersion = DeviceInfo.VersionString;
                    await d.Save();
                }

                AppConfig.ClearDeviceInfoUpdated();
            }
        }

        /// <summary>
        /// Logs which credential fields are empty without printing their values; clearing the
        /// cached info makes the next read rebuild it from AppConfig.
        /// </summary>
        private void WarnUserDataNotLoaded()
        {
            var userInfo = CurrentUserInfo;
            CurrentUserInfo = null;
            Console.WriteLine("MqttSyncClient - User data not loaded!!!");
            Console.WriteLine("                 AccountId: {0}", userInfo.AccountId == null ? "EMPTY" : "OK");
            Console.WriteLine("                 UserId:    {0}", userInfo.UserId == null ? "EMPTY" : "OK");
            Console.WriteLine("                 Username:  {0}", string.IsNullOrEmpty(userInfo.Username) ? "EMPTY" : "OK");
            Console.WriteLine("                 ApiKey:    {0}", string.IsNullOrEmpty(userInfo.ApiKey) ? "EMPTY" : "OK");
            Console.WriteLine("                 DeviceId:  {0}", string.IsNullOrEmpty(AppConfig.DeviceId) ? "EMPTY" : "OK");
        }

        private class UserInfo
        {
            public int? UserId { get; set; }
            public int? AccountId { get; set; }
            public string Username { get; set; }
            public string ApiKey { get; set; }
            public string ClientId { get; set; }
        }

        private UserInfo _currentUserInfo;
        /// <summary>
        /// Checked before every connect; it reads AppConfig directly, not the cached
        /// CurrentUserInfo.
        /// </summary>
        private bool UserDataLoaded => AppConfig.GlobalUserId != 0 &&
                                       !string.IsNullOrEmpty(AppConfig.ApiUsername) &&
                                       !string.IsNullOrEmpty(AppConfig.ApiKey);

        /// <summary>
        /// Built from AppConfig on the first read and cached until it is set to null; the device id
        /// also serves as the MQTT client id.
        /// </summary>
        private UserInfo CurrentUserInfo
        {
            get
            {
                if (_currentUserInfo == null)
                    _currentUserInfo = new UserInfo
                    {
                        UserId = AppConfig.GlobalUserId,
                        AccountId = AppConfig.GlobalAccountId,
                        Username = AppConfig.ApiUsername,
                        ApiKey = AppConfig.ApiKey,
                        ClientId = AppConfig.DeviceId
                    };
                return _currentUserInfo;
            }
            set => _currentUserInfo = value;
        }

        /// <summary>
        /// Builds fresh args on each read from the cached user info, using the API username and key
        /// as MQTT credentials over a secure connection with a persistent session.
        /// </summary>
        private MqttConnectionArgs ConnectionArgs
        {
            get
            {
                UserInfo userInfo = CurrentUserInfo;
                return new MqttConnectionArgs
                {
                    Hostname = "mqtt-broker.example",
                    Port = 8883,
                    Secure = true,
                    ClientId = userInfo.ClientId,
                    Username = userInfo.Username,
                    Password = userInfo.ApiKey,
                    Keepalive = KeepAliveInterval,
                    ReadTimeout = SocketOpsTimeout,
                    WriteTimeout = SocketOpsTimeout,
                    CleanSession = false,
                    DownstreamCompressionEnabled = true
                };
            }
        }
    }

    /// <summary>
    /// Carries the status at the time of the event plus the number of messages sent or received
    /// that raised it; both counts are zero for plain status changes.
    /// </summary>
    public class SyncStatusEventArgs : EventArgs
    {
        public MqttSyncStatus Status { get; private set; }
        public int MessagesSent { get; internal set; }
        public int MessagesReceived { get; internal set; }

        public SyncStatusEventArgs(MqttSyncStatus status)
        {
            Status = status;
        }
    }
}
