/*
 * Puts local records of a named model back on the sync queue when the server asks for a resync.
 * Run(JObject) parses "model" and an optional "pk". Run(string, int?) checks the name and maps it
 * to a local type. Process then loads the matching rows through FindResyncObjects and enqueues
 * each row that is not already queued: as a creation if it has no valid global id, otherwise as an
 * update. Each stage tracks and prints its own errors instead of rethrowing them.
 */
using Ixnovik.Databases;
using Ixnovik.Databases.Models;
using Ixnovik.Exceptions;
using Ixnovik.Helpers;
using Ixnovik.Sync.Messages;
using Ixnovik.Sync.Models;
using Ixnovik.Services;
using Newtonsoft.Json.Linq;
using Sentry;
using SQLite;
using System;
using System.Collections;
using System.Diagnostics;
using System.Threading.Tasks;

namespace Ixnovik.Sync.MessageHandlers
{
    public class ModelResyncHandler : IMessageHandler
    {
        internal static Lazy<ModelResyncHandler> Instance =
                    new Lazy<ModelResyncHandler>(() => { return new ModelResyncHandler(); });
        string BASE_CRASH_MESSAGE = "ModelResyncHandler: ERROR:";
        private ModelResyncHandler() { }

        public string MessageType => "MODEL_RESYNC";

        public void Handle(MqttSyncClient sender, CommandReceivedMessage message)
        {
            Run(message.Data);
        }

        /// <summary>
        /// Errors here are caught; the async void overload catches its own.
        /// </summary>
        internal void Run( JObject request )
        {
            try
            {
                string modelName = request.Value<string>("model");
                
                int? id = null;
                JToken idData;
                // A missing pk, or a pk that is JSON null, leaves id null.
                if ( request.TryGetValue("pk", out idData) ) {
                    id = idData.Value<int?>();
                }

                // This calls the async void overload, which returns at its first await. Its errors
                // are caught inside it, not by the catch below.
                Run(modelName, id);
            }
            catch (Exception error)
            {
                ExceptionTracker.Track(error);
                Console.WriteLine(error);
            }
        }

        async void Run(string modelName, int? id)
        {
            try
            {
                if (String.IsNullOrEmpty(modelName))
                {
                    throw new MessageHandlerException(BASE_CRASH_MESSAGE, "modelName is required.");
                }
                IRemoteModel remoteModel = RemoteModelSet.Instance.GetByRemoteModelName(modelName);
                if (remoteModel == null)
                {
                    throw new MessageHandlerException(BASE_CRASH_MESSAGE, "Invalid model name.");
                }
                await Process(remoteModel, id );
            }
            catch (Exception error)
            {
                ExceptionTracker.Track(error);
                Console.WriteLine(error);
            }
        }

        async Task Process(IRemoteModel remoteModel, int? id )
        {
            var transaction = SentrySdk.StartTransaction("model-resync", "process");
           
            var items = await FindResyncObjects(remoteModel, id);
            foreach (IDbModel item in items)
            {    
                var type = item.GetType();
                // Records that do not implement IDualPrimaryKey always count as creations.
                // Dual-key records count as updates only once they hold a valid global id.
                var isCreating = !(item is IDualPrimaryKey) || !(item as IDualPrimaryKey).HasValidGlobalId;

                // The check uses type name, local id and create flag, so repeated resync commands
                // do not queue the same record twice.
                bool isAlreadyEnqueued = await SyncQueueManager.Instance.IsEnqueued(type.Name, item.Id, isCreating);
                if (isAlreadyEnqueued) {
                    continue;
                }
                    
                await SyncQueueManager.Instance.Enqueue(item, isCreating);
                EventTracker.Track("Resync enqueued", $"Modelo {type.Name} LocalId {item.Id} na fila.");
            }
            transaction.Finish();
        }

        async Task<IEnumerable> FindResyncObjects(IRemoteModel remoteModel, int? id )
        {
            string sql = null;
            // With id null the bound parameter is null, and in SQL "Id = NULL" matches no row, so
            // the query returns nothing.
            var sqlArgs = new object[] { id };
            using (var conn = IxnovikDatabase.GetAsyncConnection())
            {
                // The connection is used only to read the table name from the type's mapping. The
                // query itself runs through Db.Query after this connection is disposed.
                TableMapping mapping = conn.GetMapping(remoteModel.LocalModel);
                sql = string.Format("SELECT * FROM {0} WHERE Id = ?", mapping.TableName);
            }
            return await Db.Query(remoteModel.LocalModel, sql, sqlArgs);
        }
    }
}
