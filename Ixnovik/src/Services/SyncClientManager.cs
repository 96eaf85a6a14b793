/*
 * Tracks pending sync message counts for display. Start attaches to the MQTT sync client singleton
 * and reads the server's queue length and the local outgoing queue size. Each status change from
 * the client then subtracts the messages received and sent. OnStatusFetch fires after the server
 * fetch, and OnStatusChange after each adjustment. Finish detaches the handler so the singleton no
 * longer refers back to this manager.
 */
using System;
using System.Threading.Tasks;
using Ixnovik.Databases.Models;
using Ixnovik.HTTP;
using Ixnovik.Sync;
using Newtonsoft.Json.Linq;

namespace Ixnovik.Services
{
    public class SyncClientManager
    {
        public event EventHandler OnStatusChange;
        public event EventHandler OnStatusFetch;

        /// <summary>
        /// Attempt counter for GetSyncClient, reset to zero after the third failure so a later call
        /// gets three attempts again.
        /// </summary>
        private int maxRetriesSync = 0;

        public long IncomingMessagesCount { get; set; }
        public long OutgoingMessagesCount { get; set; }

        public MqttSyncClient SyncClient;

        public async Task Start()
        {
            GetSyncClient();
            await FetchSyncStatus();
        }

        private async Task FetchSyncStatus()
        {
            var api = new Mobile();
            JObject data = await api.RequestSyncStatus();
            if (data != null)
            {
                // Server-side count of messages waiting for this client.
                IncomingMessagesCount = (long)data["client_queue_len"];
                OutgoingMessagesCount = OutgoingQueue.Count;
                OnStatusFetch?.Invoke(this, EventArgs.Empty);
            }
        }

        public void Finish()
        {
            if (SyncClient != null)
            {
                SyncClient.StatusChanged -= SyncClientStatusChanged;
                SyncClient = null;
            }
        }

        public void GetSyncClient()
        {
            Account account = AppConfig.CurrentAccount;

            try
            {
                SyncClient = MqttSyncClient.Instance;
                SyncClient.StatusChanged += SyncClientStatusChanged;
                SyncClient.TriggerStatusChanged();
            }
            catch (Exception)
            {
                maxRetriesSync++;
                // Example: failures one and two retry recursively; the third resets the counter
                // and gives up silently.
                if (maxRetriesSync == 3)
                {
                    maxRetriesSync = 0;
                    return;
                }
                GetSyncClient();
            }
        }

        private void SyncClientStatusChanged(object sender, SyncStatusEventArgs e)
        {
            if (e.MessagesReceived > 0)
            {
                IncomingMessagesCount -= e.MessagesReceived;
            }

            if (e.MessagesSent > 0)
            {
                OutgoingMessagesCount -= e.MessagesSent;
            }

            OnStatusChange?.Invoke(this, e);
        }
    }
}
