/*
 * Handles the server's confirmation that this device is registered. It passes transaction_uuid to
 * SyncQueueManager.Unregister and then clears AppConfig.DeviceInfoUpdated. Start and finish events
 * are tracked, and failures are logged and reported without being rethrown.
 */
using Ixnovik.Helpers;
using Ixnovik.Services;
using Newtonsoft.Json.Linq;
using Sentry;
using System;

namespace Ixnovik.Sync.MessageHandlers
{
    public class DeviceRegisteredHandler : IMessageHandler
    {
        internal static Lazy<DeviceRegisteredHandler> Instance =
            new Lazy<DeviceRegisteredHandler>(() => { return new DeviceRegisteredHandler(); });

        public DeviceRegisteredHandler()
        {
        }

        public string MessageType => "DEVICE_REGISTERED";

        public async void Handle(MqttSyncClient sender, CommandReceivedMessage message)
        {
            try
            {
                var transaction = SentrySdk.StartTransaction("device-registered", "handle");

                string transactionUuid = message.Data.Value<string>("transaction_uuid");
                EventTracker.Track("DeviceRegister Started", $"Transaction {transactionUuid} iniciada.");

                // A missing or empty transaction_uuid skips the unregister and leaves the flag
                // alone. The start event is still tracked and the transaction is still finished.
                if (!String.IsNullOrEmpty(transactionUuid))
                {
                    await SyncQueueManager.Instance.Unregister(transactionUuid);
                    // This runs only after Unregister completes, so if Unregister throws,
                    // DeviceInfoUpdated keeps its previous value.
                    AppConfig.DeviceInfoUpdated = false;

                    EventTracker.Track("DeviceRegister Finished", $"Transaction {transactionUuid} finalizada.");
                }

                // Reached only when nothing above has thrown.
                transaction.Finish();
            }
            catch (Exception error)
            { 
                Bugfender.Debug("Sync", "Could not register device: " + error.Message);
                ExceptionTracker.Track(error);
            }
        }
    }
}
