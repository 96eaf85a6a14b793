/*
 * Describes how one local model type maps onto the sync protocol: the remote name used in
 * messages, the message type, the publish direction, whether the sender receives its own record
 * and whether a reply is expected. The virtual members are hooks for subclasses. They can add
 * custom JSON-to-SQL field deserializers, pick a publish topic, require serialization of a
 * property or reject a payload. The defaults add no deserializers, return the upstream client
 * topic, require nothing and accept every payload.
 */
using Ixnovik.Databases;
using Ixnovik.Databases.Models;
using Ixnovik.Serializers.Properties;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Threading.Tasks;
using System.Collections.Generic;

namespace Ixnovik.Sync.Models
{
    public class RemoteModel<T> : IRemoteModel
    {
        public Type localModel;
        /// <summary>
        /// Without a name, the remote name is the type's lower-cased simple name, so
        /// RemoteModel&lt;Tag&gt; becomes "tag".
        /// </summary>
        internal RemoteModel() : this(typeof(T).Name.ToLower())
        {

        }

        internal RemoteModel(string remoteModelName): this(remoteModelName, PublishDirection.Broadcast)
        {
        }

        /// <summary>
        /// Every instance starts with MODEL_SAVE as its message type and with PublishSender and
        /// ExpectsPublishResponse set to true. The shorter constructors default the direction to
        /// Broadcast.
        /// </summary>
        internal RemoteModel(string remoteModelName, PublishDirection publishDirection)
        {
            localModel = typeof(T);
            RemoteModelName = remoteModelName;
            MessageType = ModelSaveMessageType;
            PublishSender = true;
            PublishDirection = publishDirection;
            ExpectsPublishResponse = true;
        }

        public bool ExpectsPublishResponse { get; set; }
        public string RemoteModelName { get; set; }

        public static readonly string ModelSaveMessageType = "MODEL_SAVE";
        public string MessageType { get; protected set; }

        /// <summary>
        /// Indica se, ao publicar o objeto, vai ser enviado o registro para o próprio dispositivo.
        /// </summary>
        public bool PublishSender { get; protected set; }
        public bool SkipInitialSync { get; set; }
        public Type LocalModel { get => localModel; }
        public PublishDirection PublishDirection { get; set; }

        public virtual IEnumerable<ISqlProperty> CustomJsonToSqlDeserializers()
        {
            return new List<SqlCustomDeserializer>();
        }

        public virtual string GetPublishTopic(IDbModel entry)
        {
            var direction = PublishDirection;
            return SyncTopics.UpstreamClient;
        }

        public virtual bool PropertySerializationRequired(string propertyName)
        {
            return false;
        }

        public virtual async Task<bool> ValidatePayload(JObject item)
        {
            return true;
        }

        /// <summary>
        /// Returns object_id only when content_type equals the requested type. For example,
        /// {"content_type":"crm.company","object_id":5} gives 5 for "crm.company" and null for
        /// anything else.
        /// </summary>
        protected static object GetGenericRelationId(JObject fields, string contentType)
        {
            var currContentType = fields.Value<string>("content_type");
            if (currContentType == contentType)
            {
                return fields.Value<int?>("object_id");
            }
            return null;
        }
    }
}
