/*
 * Describes how a local model type syncs remotely: its remote name, message type, a publish topic
 * for each entry, custom JSON-to-SQL deserializers, and async payload validation that returns true
 * or false.
 */
using Ixnovik.Databases.Models;
using Ixnovik.Serializers.Properties;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Ixnovik.Sync.Models
{
    public interface IRemoteModel
    {
        string RemoteModelName { get; }
        string MessageType { get; }
        bool PublishSender { get; }
        bool SkipInitialSync { get; set; }
        Type LocalModel { get; }
        bool ExpectsPublishResponse { get; set; }
        IEnumerable<ISqlProperty> CustomJsonToSqlDeserializers();
        string GetPublishTopic(IDbModel entry);
        bool PropertySerializationRequired(string propertyName);
        Task<bool> ValidatePayload(JObject item);
    }

    /// <summary>
    /// Distinguishes broadcasting from sending upstream.
    /// </summary>
    public enum PublishDirection
    {
        Broadcast,
        Upstream
    }
}
