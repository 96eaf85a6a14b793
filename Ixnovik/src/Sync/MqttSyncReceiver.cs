/*
 * Stores MQTT messages that MqttSyncClient receives into the IncomingQueue table and wakes
 * MqttSyncReceiverProcessor to handle them. Single publishes and batches go through the same
 * conversion in ToIncoming, which assigns a priority and, for MODEL_SAVE messages, the transaction
 * uuid that the publisher counts before sending. LastProcessedMessage records when the last store
 * finished, and the client uses it to decide whether it is idle.
 */
#region

using StriderMqtt;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Threading;
using System.Threading.Tasks;
using Ixnovik.Databases;
using Ixnovik.Databases.Models;
using Ixnovik.Helpers;
using Newtonsoft.Json.Linq;
using System.Text;

#endregion

namespace Ixnovik.Sync
{
    [SuppressMessage("ReSharper", "SuggestBaseTypeForParameter")]
    internal class MqttSyncReceiver : IDisposable
    {
        private readonly ReceivingMessagesPrioritizer MessagePrioritizer;
        private Task ReceiveTask;
        private MqttSyncClient Client;

        public event EventHandler MessageReceived;

        internal MqttSyncReceiver(MqttSyncClient client)
        {
            Client = client;
            LastProcessedMessage = 0;
            MessagePrioritizer = new ReceivingMessagesPrioritizer();
        }

        private CancellationTokenSource CancelSource { get; set; }

        public long LastProcessedMessage { get; private set; }

        /// <summary>
        /// An empty payload is dropped without touching LastProcessedMessage.
        /// </summary>
        internal async Task ReceiveMessage(PublishReceivedEventArgs e)
        {
            if (e.Message == null || e.Message.Length == 0)
            {
                return;
            }

            await ToIncoming(e).Insert();

            MqttSyncReceiverProcessor.Instance.Set();

            LastProcessedMessage = Environment.TickCount;
        }

        private IncomingQueue ToIncoming(PublishReceivedEventArgs e)
        {
            // The payload must be JSON: JObject.Parse throws otherwise, and the exception reaches
            // the caller.
            var message = Encoding.Default.GetString(e.Message);

            var incoming = new IncomingQueue
            {
                DupFlag = e.DupFlag,
                Topic = e.Topic,
                Message = message,
                Priority = MessagePrioritizer.Prioritize(e, message)
            };
            var m = JObject.Parse(message);
            if (m.ContainsKey("message_type") && (string)m["message_type"] == "MODEL_SAVE" &&
                m.ContainsKey("transaction_uuid"))
                incoming.TransactionUuid = (string)m["transaction_uuid"];

            return incoming;
        }

        internal async Task ReceiveMessages(PublishReceivedEventArgs[] publishes)
        {
            if (publishes.Length == 0)
            {
                return;
            }

            // All inserts of a batch run in one transaction, and empty payloads are skipped inside
            // it.
            using (var conn = IxnovikDatabase.GetAsyncConnection())
            {
                await conn.RunInTransactionAsync(c =>
                {
                    foreach (var e in publishes)
                    {
                        if (e.Message == null || e.Message.Length == 0) continue;

                        c.Insert(ToIncoming(e));
                    }
                });
            }

            // Signalled once per batch, after the transaction has finished.
            MqttSyncReceiverProcessor.Instance.Set();

            LastProcessedMessage = Environment.TickCount;
        }

        public void Dispose()
        {
        }
    }
}
