/*
 * Turns stored outgoing queue entries into MQTT publishes, one at a time. PublishOne refills an
 * in-memory batch from SyncQueueManager once it is empty. PrepareOne converts the next entry into
 * a topic and a payload, skipping entries that cannot be converted, and Send publishes the result
 * and records its packet id. When the client reports the packet as sent, HandleMessagePublished
 * unregisters the entry unless its model expects a response from the server. The batch queue and
 * the pending-confirmation map are held in memory only.
 */
#region

using Ixnovik.Databases;
using Ixnovik.Databases.Models;
using Ixnovik.Exceptions;
using Ixnovik.Helpers;
using Ixnovik.Serializers.Converters;
using Ixnovik.Services;
using Ixnovik.Sync.Abstractions;
using Ixnovik.Sync.Models;
using Newtonsoft.Json;
using StriderMqtt;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Ixnovik.Constants;
using KeepAlive = Ixnovik.Constants.KeepAlive;

#endregion

namespace Ixnovik.Sync
{
    internal class MqttSyncPublisher
    {
        private const int MAX_PENDING_RESPONSES_COUNT = 3;
        private readonly MqttQos Qos;

        /// <summary>
        /// Counts the in-memory batch while it has items and otherwise falls back to the stored
        /// outgoing queue count, so the client keeps calling PublishOne until both are empty.
        /// </summary>
        public long MessagesCount
        {
            get
            {
                if (pendingToPublish.Count > 0)
                {
                    return pendingToPublish.Count;
                }
                else
                {
                    return OutgoingQueue.Count;
                }
            }
        }

        private Queue<OutgoingQueue> pendingToPublish = new Queue<OutgoingQueue>();
        /// <summary>
        /// Maps the broker packet id of each sent item back to the item, so the sent event can find
        /// its queue entry.
        /// </summary>
        private Dictionary<ushort, PublishingItem> pendingConfirmation = new Dictionary<ushort, PublishingItem>();

        internal MqttSyncPublisher(MqttQos qos)
        {
            Qos = qos;
        }

        internal async Task PublishOne(MqttConnection conn)
        {
            if (pendingToPublish.Count < 1 && OutgoingQueue.Count < 1)
            {
                return;
            }

            // Fetches a new batch only after the previous one has been fully consumed.
            if (pendingToPublish.Count < 1)
            {
                (await SyncQueueManager.Instance.GetItemsToPublish()).ForEach(o => pendingToPublish.Enqueue(o));
            }
            var item = await PrepareOne();

            if (item == null)
            {
                return;
            }

            if (!conn.IsPublishing)
            {
                // Send the message
                await Send(conn, item);

                // A published keep-alive makes the queue retry entries older than its timestamp
                // minus the keep-alive period.
                if (item.Object is KeepAliveInfo)
                {
                    SearchRetrials(item);
                }
            }
            else
            {
                Console.WriteLine(
                    "MqttSyncPublisher.PublishOne [WARNING] trying to publish new message while another publish is in progress");
            }
        }

        /// <summary>
        /// Dequeues until an entry prepares; entries that fail are left out of this batch, and
        /// unexpected errors also mark the entry as failed. Returns null when the batch runs out.
        /// </summary>
        private async Task<PublishingItem> PrepareOne()
        {
            while (pendingToPublish.Count > 0)
            {
                var outgoing = pendingToPublish.Dequeue();

                try
                {
                    return Prepare(outgoing);
                }
                catch (PublishingException)
                {
                    Bugfender.Debug("Sync", "Skipping queue entry - Update message's GlobalId is not set");

                }
                catch (PairForeignKeysException e)
                {
                    Bugfender.Debug("Sync",
                        $"Skipping queue entry - Could not pair foreign keys: {e.Message}");
                }
                catch (Exception exception)
                {
                    Console.WriteLine("MqttSyncPublisher.Prepare ERROR: " + exception);
                    Console.WriteLine($"MqttSyncPublisher.Prepare {outgoing.ObjectClassName}:{outgoing.ObjectId} - {outgoing.ObjectState}");
                    ExceptionTracker.Track(exception, new Dictionary<string, string>
                    {
                        {"ObjectClassName", outgoing.ObjectClassName},
                        {"ObjectId", outgoing.ObjectId?.ToString()},
                        {"ObjectState", outgoing.ObjectState}
                    });
                    await outgoing.MarkError(exception);
                }
            }

            return null;
        }

        private PublishingItem Prepare(OutgoingQueue item)
        {
            // Handles three shapes: an entry with neither an object id nor a class name is raw
            // text published as it is, an ArbitraryMessage carries its own topic and message, and
            // any other class is converted through its remote model.
            if (!item.ObjectId.HasValue && string.IsNullOrEmpty(item.ObjectClassName))
            {
                return new PublishingItem
                {
                    Item = item,
                    Message = item.ObjectState
                };
            }

            if (item.ObjectClassName == typeof(ArbitraryMessage).Name)
            {
                var arbitraryMessage = JsonConvert.DeserializeObject<ArbitraryMessage>(item.ObjectState);
                return new PublishingItem
                {
                    Item = item,
                    Topic = arbitraryMessage.Topic,
                    Message = arbitraryMessage.Message
                };
            }

            IRemoteModel remoteModel = RemoteModelSet.Instance.GetByLocalModelTypeName(item.ObjectClassName);
            var converter = new SyncPayloadConverter(item.TransactionUuid, remoteModel);
            var result = JsonConvert.DeserializeObject<PublishingItem>(item.ObjectState, converter);

            // An object with two keys may only be published as an update once its global id is
            // known; creations always pass.
            if (!CanPublish(item, result))
                throw new PublishingException("Can't publish if it is updating the item and its global id was not yet received from server");

            result.Item = item;
            return result;
        }

        /// <summary>
        /// Packet ids that were never recorded here are ignored; items whose model expects a
        /// response stay in the map.
        /// </summary>
        internal async void HandleMessagePublished(ushort packetId)
        {
            if (!pendingConfirmation.ContainsKey(packetId))
            {
                // A PUBLISHED returns here
                return;
            }

            var published = pendingConfirmation[packetId];
            if (!IsResponseExpected(published.Item.ObjectClassName))
            {
                await SyncQueueManager.Instance.Unregister(published.Item);
                pendingConfirmation.Remove(packetId);
            }
        }

        private void SearchRetrials(PublishingItem item)
        {
            if (item != null)
            {
                var objectModel = item.Object as KeepAliveInfo;

                if(objectModel != null)
                {
                    Console.WriteLine("MqttPublish - searching retrials");
                    SyncQueueManager.RetryOlderEntries(objectModel.ModificationTimestamp - KeepAlive.DefaultPeriodDefaultTimeSpan);
                }
            }
        }

        private bool IsResponseExpected(string entityType)
        {
            IRemoteModel remoteModel = RemoteModelSet.Instance.GetByLocalModelTypeName(entityType);
            return remoteModel.ExpectsPublishResponse;
        }

        private bool CanPublish(OutgoingQueue item, PublishingItem publishingItem)
        {
            var dual = publishingItem.Object as IDualPrimaryKey;
            return dual == null || item.IsCreating || dual.HasValidGlobalId;
        }

        private async Task Send(MqttConnection mqttConn, PublishingItem item)
        {
            if (item != null)
            {
                // Holds back the publish while more than 3 incoming entries share this item's
                // transaction uuid; for example, with 4 waiting, no packet is sent on this pass.
                // The entry's publish flag and date are updated in either case.
                if (await IncomingQueue.CountByTransactionUuid(item.Item.TransactionUuid) <= MAX_PENDING_RESPONSES_COUNT)
                {
                    item.PacketId = mqttConn.Publish(item.Topic, System.Text.Encoding.UTF8.GetBytes(item.Message),
                        Qos, false);
                }

                item.Item.WasPublishedToBroker = true;
                item.Item.LastPublishDate = DateTime.Now;
                await item.Item.Update();

                pendingConfirmation[item.PacketId] = item;
                Bugfender.Debug("Sync", $"Sending\nTopic:{item.Topic}\nPayload:{item.Message}");
            }
        }
    }
}
