/*
 * Links a locally created record to the global id the server assigned it. Handle reads the model
 * name, the global id and the local id from the command, then loads the local row by its local id.
 * It sets the row's GlobalId and passes the row to DualKeyMatcher.UpdateGlobalId. Missing fields,
 * an unknown model name and a missing row are all thrown as MessageHandlerException, then tracked
 * and not rethrown. The Sentry transaction is finished in every case.
 */
using Ixnovik.Databases;
using Ixnovik.Databases.Models;
using Ixnovik.Exceptions;
using Ixnovik.Helpers;
using Ixnovik.Sync.Models;
using Newtonsoft.Json.Linq;
using Sentry;
using System;

namespace Ixnovik.Sync.MessageHandlers
{
    public class CoupleDualPrimaryKeyHandler : IMessageHandler
    {
        internal static Lazy<CoupleDualPrimaryKeyHandler> Instance =
            new Lazy<CoupleDualPrimaryKeyHandler>(() => { return new CoupleDualPrimaryKeyHandler(); });

        public string MessageType => "COUPLE_DPK";
        string BASE_CRASH_MESSAGE = "CoupleDualPrimaryKeyHandler: ERROR:";

        public CoupleDualPrimaryKeyHandler()
        {
        }

        /// <summary>
        /// The method is async void, so the caller gets control back at the first await and cannot
        /// observe errors. Every failure must therefore be caught here.
        /// </summary>
        public async void Handle(MqttSyncClient sender, CommandReceivedMessage message)
        {
            var transaction = SentrySdk.StartTransaction("couple-dpk", "handle");

            try
            {
                JObject request = message.Data;
                // All three getters run before the database is touched, so a malformed command
                // fails without opening a connection.
                var modelType = GetModelType(request);
                var globalId = GetGlobalId(request);
                var internalId = GetInternalId(request);

                BaseModel model = null;
                using (var conn = IxnovikDatabase.GetAsyncConnection())
                {
                    // The as-cast turns a result that is not a BaseModel into null, which is then
                    // reported as not found.
                    model = await conn.Get(modelType, internalId) as BaseModel;
                }

                if (model == null)
                {
                    var errorMessage = String.Format("Model {0} LocalId {1} was not found.", modelType.Name, internalId);
                    EventTracker.Track("Couple DPK Error", errorMessage);
                    throw new MessageHandlerException(BASE_CRASH_MESSAGE, errorMessage);
                }

                model.GlobalId = globalId;
                await DualKeyMatcher.UpdateGlobalId(model);
                EventTracker.Track("Couple DPK Finished", $"GlobalId: {globalId}, InternalId: {internalId}");
            }
            catch (Exception error)
            {
                ExceptionTracker.Track(error);
            }
            // This sits after the catch, so the transaction is finished on success and on failure
            // alike.
            transaction.Finish();
        }

        int GetGlobalId(JObject data)
        {
            int? globalId = data.Value<int?>("global_id");
            if (!globalId.HasValue)
            {
                throw new MessageHandlerException(BASE_CRASH_MESSAGE, "globalId is required.");
            }
            return globalId.Value;
        }

        int GetInternalId(JObject data)
        {
            // internal_id wins and object_id is the fallback. For example, {"object_id": 7} gives
            // 7, and {"internal_id": 3, "object_id": 7} gives 3.
            int? internalId = data.Value<int?>("internal_id") 
                    ?? data.Value<int?>("object_id");
            if (!internalId.HasValue)
            {
                throw new MessageHandlerException(BASE_CRASH_MESSAGE, "internalId is required.");
            }
            return internalId.Value;
        }

        Type GetModelType(JObject data)
        {
            string modelName = data.Value<string>("model");
            if (String.IsNullOrEmpty(modelName))
            {
                throw new MessageHandlerException(BASE_CRASH_MESSAGE, "modelName is required.");
            }
            // Maps the server's model name to the local model type. An unknown name comes back as
            // null and is rejected below.
            IRemoteModel remoteModel = RemoteModelSet.Instance.GetByRemoteModelName(modelName);
            if (remoteModel == null)
            {
                throw new MessageHandlerException(BASE_CRASH_MESSAGE, "Invalid model name.");
            }
            return remoteModel.LocalModel;
        }
    }
}
