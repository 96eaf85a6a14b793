/*
 * Handles OUTGOING_MESSAGE_EDIT messages, which change one row of the local outgoing queue. Handle
 * resolves the row id, validates the action and loads the row. For "edit" it overwrites the row's
 * ObjectState with the compact JSON of object_state; for "unqueue" it retries earlier entries and
 * unregisters the row. Any failure, including a missing id or row, is tracked and swallowed, and
 * the tracing transaction is then finished.
 */
using System;
using System.Threading.Tasks;
using Ixnovik.Databases;
using Ixnovik.Databases.Models;
using Ixnovik.Exceptions;
using Ixnovik.Helpers;
using Ixnovik.Services;
using Ixnovik.Sync.Messages;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Ixnovik.Sync.MessageHandlers
{
    public class OutgoingMessageEditHandler : IMessageHandler
    {
        internal static Lazy<OutgoingMessageEditHandler> Instance = new Lazy<OutgoingMessageEditHandler>(() => new OutgoingMessageEditHandler());

        public string MessageType => "OUTGOING_MESSAGE_EDIT";
        private string BASE_CRASH_MESSAGE = "OutgoingMessageEditHandler: ERROR:";
        private string EDIT_ACTION = "edit";
        private string UNQUEUE_ACTION = "unqueue";

        public OutgoingMessageEditHandler() { }

        /// <summary>
        /// async void: the caller gets control back at the first await, before the queue row is
        /// changed.
        /// </summary>
        public async void Handle(MqttSyncClient sender, CommandReceivedMessage message)
        {
            Sentry.ITransactionTracer transaction = Sentry.SentrySdk.StartTransaction("outgoing-message-edit", "handle");

            var transactionUuid = message.Data.Value<string>("transaction_uuid");
            EventTracker.Track("OutgoingQueueEdit Started", $"Transaction {transactionUuid} iniciada.");

            try
            {
                JObject data = message.Data;

                // The id is resolved before the action is checked, so a message lacking both
                // reports the missing id.
                int internalId = await GetInternalId(data);
                string actionType = GetActionType(data);

                JToken newObjectState = data.SelectToken("object_state");

                // Disposed in finally so the connection is released even if the lookup throws.
                IxnovikDatabase conn = IxnovikDatabase.GetAsyncConnection();
                OutgoingQueue instance;
                try
                {
                    object obj = await conn.Get(typeof(OutgoingQueue), internalId);
                    instance = obj as OutgoingQueue;
                }
                finally
                {
                    if (conn != null) ((System.IDisposable)conn).Dispose();
                }

                // A null result here is turned into an exception that the outer catch tracks.
                if (instance == null)
                    throw new MessageHandlerException(BASE_CRASH_MESSAGE, string.Format("OutgoingQueue object with LocalId {0} was not found.", internalId));

                // The edit applies only when object_state is a JSON object; a missing, array or
                // scalar value, e.g. "object_state":[1], leaves the row unchanged and emits no
                // event.
                if (actionType == EDIT_ACTION && newObjectState != null && newObjectState.GetType() == typeof(JObject)) {
                    conn = IxnovikDatabase.GetAsyncConnection();
                    try
                    {
                        await conn.Execute(@"
                            UPDATE OutgoingQueue
                            SET ObjectState = ? 
                            WHERE Id = ?
                            ", newObjectState.ToString(Formatting.None), instance.Id);
                    }
                    finally
                    {
                        if (conn != null) ((System.IDisposable)conn).Dispose();
                    }
                    EventTracker.Track("OutgoingQueue Edit", $"ID {instance.Id} editado com sucesso.");
                } else if (actionType == this.UNQUEUE_ACTION) {
                    await UnregisterQueueEntry(instance);
                    EventTracker.Track("OutgoingQueue Delete", $"ID {instance.Id} removido com sucesso.");
                }

            }
            catch (Exception err) {
                EventTracker.Track("OutgoingQueue Error", "Edição do objeto OutgoingQueue não concluída.");
                ExceptionTracker.Track(err);
            }
            transaction.Finish();
        }

        /// <summary>
        /// internal_id takes precedence over object_id; the transaction uuid is consulted only when
        /// both are absent, e.g. {"object_id":7} yields 7 without a query.
        /// </summary>
        private async Task<int> GetInternalId(JObject data)
        {
            var idValue = data.Value<int?>("internal_id") ?? data.Value<int?>("object_id");
            var transactionUUID = data.Value<string>("transaction_uuid");

            if (!idValue.HasValue && transactionUUID != null && transactionUUID != string.Empty)
            {
                OutgoingQueue outgoingQueue;
                using (var connection = IxnovikDatabase.GetAsyncConnection())
                {
                    outgoingQueue = await connection.Table<OutgoingQueue>()
                        .Where(item => item.TransactionUuid == transactionUUID)
                        .FirstOrDefaultAsync();
                }

                if (outgoingQueue != null)
                {
                    idValue = outgoingQueue.Id;
                }
            }

            if (!idValue.HasValue)
            {
                throw new MessageHandlerException(BASE_CRASH_MESSAGE, "internalId is required.");
            }

            return idValue.Value;
        }

        /// <summary>
        /// Only "edit" and "unqueue" pass; anything else, including a missing action, throws.
        /// </summary>
        private string GetActionType(JObject data)
        {
            var actionType = data.Value<string>("action");

            if (actionType == null)
                throw new MessageHandlerException(BASE_CRASH_MESSAGE, "action is required.");
            if (actionType != EDIT_ACTION && actionType != UNQUEUE_ACTION)
                throw new MessageHandlerException(BASE_CRASH_MESSAGE, actionType + " is not a valid action.");
            
            return actionType;
        }

        /// <summary>
        /// Mirrors the model-save path: earlier entries are retried before this entry is
        /// unregistered.
        /// </summary>
        private async Task UnregisterQueueEntry(OutgoingQueue outgoingQueue)
        {
            using (var connection = IxnovikDatabase.GetAsyncConnection())
            {
                SyncQueueManager.RetryPriorEntries(outgoingQueue, connection);
            }
            await SyncQueueManager.Instance.Unregister(outgoingQueue);
        }
    }
}
