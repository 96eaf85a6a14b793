/*
 * Handles MODEL_SAVE sync messages by turning the JSON payload into the local model type
 * registered for its remote model name. It then takes one of four paths: log a null parse, skip
 * data that failed validation or was already stored, handle an echo of this device's own save, or
 * store a foreign save. Whether the message is an echo comes from GetDeviceId. Every path that
 * does not throw then unregisters the outgoing-queue entry named by transaction_uuid. Storing a
 * save replays stored orphans through the private HandleAsync with rethrow set, so an orphan that
 * fails again is not deleted.
 */
using System;
using System.Threading.Tasks;
using Ixnovik.Databases;
using Ixnovik.Databases.Models;
using Ixnovik.Helpers;
using Ixnovik.Services;
using Ixnovik.Sync.Messages;
using Forms = Xamarin.Forms;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;

namespace Ixnovik.Sync.MessageHandlers
{
    internal class ModelSaveHandler : IMessageHandler
    {
        /// <summary>
        /// Lazy singleton; the constructor is private, so this is the only instance.
        /// </summary>
        internal static Lazy<ModelSaveHandler> Instance = new Lazy<ModelSaveHandler>(() => new ModelSaveHandler());

        public string MessageType => "MODEL_SAVE";

        private string EDIT_ACTION = "edit";

        // Read on each message: a new sign-in gives the device a new id.
        private string CurrentDeviceId => AppConfig.DeviceId;

        private ModelSaveHandler() { }

        public void Handle(MqttSyncClient sender, CommandReceivedMessage message)
        {
            AsyncHelper.RunSync(() => HandleAsync(sender, message));
        }

        public Task HandleAsync(MqttSyncClient sender, CommandReceivedMessage message)
        {
            return HandleAsync(sender, message, false);
        }

        private async Task HandleAsync(MqttSyncClient sender, CommandReceivedMessage message, bool rethrow)
        {
            // May be null; only "edit" opens a tracing transaction and emits the tracking events
            // below.
            string actionType = message.Data.Value<string>("action");

            Sentry.ITransactionTracer transaction = null;
            if (actionType == EDIT_ACTION) {
                transaction = Sentry.SentrySdk.StartTransaction("model-save", "handle");
            }

            // Placeholder so ReportError still gets a model name if parsing fails before the real
            // name is read.
            string modelName = "?";

            try
            {
                var deviceId = GetDeviceId(message);
                var transactionUuid = message.Data.Value<string>("transaction_uuid");
                // An empty id never counts as this device, so a message with no sender and an
                // unrecognised topic is handled as foreign.
                var isSameDevice = deviceId != string.Empty && (deviceId == CurrentDeviceId);

                modelName = message.Data["model"].Value<string>();
                var remoteModel = RemoteModelSet.Instance.GetByRemoteModelName(modelName);

                var allow = true;

                Console.WriteLine($"{DateTime.Now:O} ModelSaveHandler.Handle [DEBUG] receiving {modelName}");
                Bugfender.Debug("Sync", "Processando mensagem com ModelSaveHandler");

                if (!isSameDevice)
                {
                    // SelectToken guards the indexer chain below, which would throw when "fields"
                    // is absent; internal_id is dropped only from other devices' messages, before
                    // validation and parsing see them.
                    var internalId = message.Data.SelectToken("fields.internal_id");
                    if (internalId != null)
                    {
                        message.Data["fields"]["internal_id"].Parent.Remove();
                    }

                    if (remoteModel != null)
                    {
                        // Validation runs only for foreign messages of a known model; in every
                        // other case allow stays true.
                        allow = await remoteModel.ValidatePayload(message.Data);
                    }
                }

                // ParseModel repeats the model lookup and returns null for an unknown or missing
                // model name.
                var entity = ParseModel(message.Data);

                if (entity == null)
                {
                    var dbgMsg = "A mensagem resultou em nulo!";
                    Console.WriteLine("ModelSaveHandler.Handle [WARNING] " + dbgMsg);
                    Bugfender.Debug("Sync", dbgMsg);
                    EventTracker.Track("Null save message", dbgMsg);
                }
                else
                if (!isSameDevice && !allow)
                {
                    Console.WriteLine($"Ignorando os dados de outro usuário.");
                }
                else if (message.IsDuplicate && entity is BaseModel && WasAlreadyReceived((BaseModel)entity))
                {
                    var dbgMsg = "Pulando mensagem duplicada.";
                    Console.WriteLine("ModelSaveHandler.Handle [INFO] " + dbgMsg);
                    Bugfender.Debug("Sync", dbgMsg);

                    if (actionType == EDIT_ACTION) {
                        EventTracker.Track("Duplicated save message", dbgMsg);
                    }
                }
                else if (isSameDevice)
                {
                    await DualKeyMatcher.UpdateGlobalId(entity as BaseModel);
                    Forms.MessagingCenter.Send(
                        this, entity.GetType().FullName, new ModelReceivedMessage { Model = entity, RawMessage = message }
                    );

                    MqttSyncClient.Instance.PublishNow();

                    if (actionType == EDIT_ACTION)
                    {
                        EventTracker.Track("Model update message", $"Modelo {modelName} LocalId {entity.Id} atualizado.");
                    }
                }
                else
                {
                    await Save(message, entity);

                    if (actionType == EDIT_ACTION)
                    {
                        EventTracker.Track("Model save message", $"Modelo {modelName} LocalId {entity.Id} salvo.");
                    }
                }

                // Reached after every branch, including a null entity, but skipped when an
                // exception is thrown.
                await UnregisterQueueEntry(transactionUuid);
            }
            catch (Exception ex)
            {
                ReportError(message.Topic, message.RawMessage, modelName, ex);

                if (actionType == EDIT_ACTION)
                {
                    EventTracker.Track("Model save error", $"Objeto do modelo {modelName} não foi salvo.");
                }

                if (rethrow)
                {
                    // The closing Finish below is bypassed by the throw, so the transaction is
                    // finished here first.
                    transaction?.Finish();
                    throw;
                }
            }

            if (actionType == EDIT_ACTION && transaction != null) {
                transaction.Finish();
            }
        }

        /// <summary>
        /// Prefers the payload's "sender"; otherwise uses the fourth segment of a four-part topic
        /// whose third part is "devices", e.g. "a/b/devices/xyz" gives "xyz", and any other topic
        /// gives an empty string.
        /// </summary>
        private string GetDeviceId(CommandReceivedMessage message)
        {
            var deviceId = message.Data.Value<string>("sender");
            var topic = string.Empty;
            var result = string.Empty;

            var topicArray = message.Topic.Split('/');

            //DEVICE_ID
            if (topicArray.GetLength(0) == 4 && topicArray[2] == "devices")
            {
                topic = topicArray[3];
            }

            if (deviceId != null)
            {
                result = deviceId;
            }
            else
            {
                result = topic;
            }

            return result;
        }

        /// <summary>
        /// Stores first, then pairs remote foreign keys, notifies subscribers under the entity's
        /// full type name, and finally looks for orphans filed under this type name and id.
        /// </summary>
        private async Task Save(CommandReceivedMessage message, IDbModel entity)
        {
            await Db.Save(entity as IDbModel);

            if (entity is BaseModel)
            {
                await DualKeyMatcher.PairRemoteForeignKeys((BaseModel)entity);
            }

            Forms.MessagingCenter.Send(
                this, entity.GetType().FullName, new ModelReceivedMessage { Model = entity, RawMessage = message }
            );

            // CheckOrphans is async void, so Save returns without waiting for the replay.
            CheckOrphans(entity);
        }

        /// <summary>
        /// No-op for a null or empty uuid; earlier entries are retried through the open connection
        /// before the entry itself is unregistered.
        /// </summary>
        private async Task UnregisterQueueEntry(string transactionUuid)
        {
            if (!string.IsNullOrEmpty(transactionUuid))
            {
                using (var connection = IxnovikDatabase.GetAsyncConnection())
                {
                    var queueEntry = await connection.Table<OutgoingQueue>()
                        .Where(item => item.TransactionUuid == transactionUuid)
                        .FirstOrDefaultAsync();

                    if (queueEntry != null)
                    {
                        SyncQueueManager.RetryPriorEntries(queueEntry, connection);
                    }
                }

                await SyncQueueManager.Instance.Unregister(transactionUuid);
            }
        }

        /// <summary>
        /// Returns null for null data, a missing or JSON-null "model", or an unknown model name;
        /// otherwise deserializes the whole message into the registered local type, giving null if
        /// that type is not an IDbModel.
        /// </summary>
        private IDbModel ParseModel(JObject json)
        {
            if (json == null)
            {
                Console.WriteLine("ModelSaveHandler.ParseModel [DEBUG] message data is empty");
                return null;
            }

            var modelToken = json["model"];

            if (modelToken == null || modelToken.Type == JTokenType.Null)
            {
                Console.WriteLine("ModelSaveHandler.ParseModel [DEBUG] model type is null or undefined");
                return null;
            }

            var remoteModel = RemoteModelSet.Instance.GetByRemoteModelName(modelToken.Value<string>());

            if (remoteModel == null)
            {
                Console.WriteLine($"ModelSaveHandler.ParseModel [DEBUG] remote model `{modelToken.Value<string>()}` is unknown");
                return null;
            }

            return json.ToObject(remoteModel.LocalModel) as IDbModel;
        }

        /// <summary>
        /// Counts rows in the entity's mapped table with the same Id and ModificationTimestamp,
        /// waiting synchronously for the scalar result.
        /// </summary>
        private bool WasAlreadyReceived(BaseModel entity)
        {
            using (var conn = IxnovikDatabase.GetAsyncConnection())
            {
                var tableName = conn.GetMapping(entity.GetType()).TableName;
                var query = $"select count(*) from {tableName} where Id = ? and ModificationTimestamp = ? ";
                return conn.ExecuteScalar<int>(query, entity.Id, entity.ModificationTimestamp).Result > 0;
            }
        }

        /// <summary>
        /// Each orphan's stored raw message is reparsed and handled with rethrow set, and the
        /// orphan is deleted only if that succeeds. A replayed save can itself reach Save and
        /// trigger a nested orphan check.
        /// </summary>
        private async void CheckOrphans(IDbModel entity)
        {
            Console.WriteLine("ModelSaveHandler.CheckOrphans [DEBUG] searching orphans ({0}, {1})", entity.GetType().Name, entity.Id);

            var orphans = await OrphanObject.Find(entity.GetType().Name, entity.Id);
            foreach (var orphan in orphans)
            {
                Console.WriteLine("ModelSaveHandler.CheckOrphans [DEBUG] processing orphan ({0}, {1})", orphan.ObjectClassName, orphan.ObjectId);
                try
                {
                    await this.HandleAsync(null, new CommandReceivedMessage
                    {
                        RawMessage = orphan.RawMessage,
                        Data = JObject.Parse(orphan.RawMessage)
                    }, true);

                    await orphan.Delete();

                    Console.WriteLine("ModelSaveHandler.CheckOrphans [DEBUG] orphan processed");
                }
                catch (Exception e)
                {
                    Console.WriteLine("ModelSaveHandler.CheckOrphans [ERROR] unhandled exception checking orphans: " + e);
                    ExceptionTracker.Track(e);
                }
            }

            Console.WriteLine("ModelSaveHandler.CheckOrphans [DEBUG] orphans check done ({0}, {1})", entity.GetType().Name, entity.Id);
        }

        /// <summary>
        /// Attaches the topic and raw message as extras so the tracked exception can be traced to
        /// its payload.
        /// </summary>
        private void ReportError(string topic, string message, string modelName, Exception ex)
        {
            Bugfender.Debug("Sync", $"ModelSaveHandler.Handle - Exceção não tratada {ex}");

            var extras = new Dictionary<string, string> {
                { "topic", topic },
                { "message", message }
            };

            ExceptionTracker.Track(ex, extras);
        }
    }
}
