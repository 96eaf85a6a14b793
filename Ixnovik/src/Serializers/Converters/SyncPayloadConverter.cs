/*
 * Turns a serialized local model into a PublishingItem. ReadJson walks the incoming tokens once,
 * copies the allowed ones into a new JObject and sets matching properties on a model instance
 * created in the constructor from remoteModel.LocalModel. After the walk it pairs the instance's
 * primary and foreign keys, writes their global ids into the copied JSON, and adds message_type,
 * sender and transaction_uuid. These steps share the json, contract and instance fields, so
 * contract must be resolved before the walk and pairing must come after it. Writing is not
 * supported.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

using Ixnovik.Sync.Models;
using Ixnovik.Databases.Models;
using Ixnovik.Helpers;
using Ixnovik.Databases;
using Ixnovik.Exceptions;
using Ixnovik.Sync.Abstractions;

namespace Ixnovik.Serializers.Converters
{
    public class SyncPayloadConverter : JsonConverter<PublishingItem>
    {
        private IRemoteModel remoteModel;
        /// <summary>
        /// Created once per converter; ReadJson fills it but never replaces it, so every call
        /// writes into the same object.
        /// </summary>
        private IDbModel instance;
        private string transactionUuid;

        /// <summary>
        /// json and contract are rebuilt at the start of each ReadJson call.
        /// </summary>
        internal JObject json;
        internal JsonObjectContract contract;

        public SyncPayloadConverter(string transactionUuid, IRemoteModel remoteModel)
        {
            this.transactionUuid = transactionUuid;
            this.remoteModel = remoteModel;
            instance = Activator.CreateInstance(remoteModel.LocalModel) as IDbModel;
        }

        public override PublishingItem ReadJson(JsonReader reader, Type objectType, PublishingItem existingValue, bool hasExistingValue, JsonSerializer serializer)
        {
            json = new JObject();
            var writer = json.CreateWriter();

            contract = serializer.ContractResolver.ResolveContract(remoteModel.LocalModel) as JsonObjectContract;
            var key = string.Empty;
            // One entry per open object or array, recording whether its start token was copied, so
            // the matching end token is copied only in that case and the copied JSON stays
            // balanced.
            var written = new Stack<bool>();

            while (reader.Read())
            {
                // The path is empty again once the reader reaches the closing token of the outer
                // object, so the walk stops there; neither outer token is copied, so inner tokens
                // land directly in json.
                if (reader.Path == string.Empty)
                    break;

                // key keeps the latest property name, so values inside nested objects are matched
                // to model properties by their own names, and each value token is judged by the
                // name just before it.
                if (reader.TokenType == JsonToken.PropertyName)
                    key = reader.Value.ToString();
                else
                    WriteValue(key, reader.Value);

                bool write;
                if (reader.TokenType == JsonToken.EndObject || reader.TokenType == JsonToken.EndArray)
                    write = written.Count > 0 && written.Pop();
                else
                    write = remoteModel.PropertySerializationRequired(key) || CanWriteProperty(key);

                if (reader.TokenType == JsonToken.StartObject || reader.TokenType == JsonToken.StartArray)
                    written.Push(write);

                if (write)
                {
                    try
                    {
                        // false copies only the current token; the loop visits the children
                        // itself, so each one gets its own decision.
                        writer.WriteToken(reader, false);
                    }
                    catch (JsonWriterException e)
                    {
                        if (reader.Value != null)
                        {
                            Bugfender.Debug($"PayloadConverter - {key} - Tried to write {reader.Value} as {reader.ValueType} but failed.\nCurrent JSON: {existingValue}");
                        }
                        else
                        {
                            Bugfender.Debug($"PayloadConverter - {key} - Tried to write null but failed.\nCurrent JSON: {existingValue}");
                        }

                        ExceptionTracker.Track(e);
                    }
                }
            }

            try
            {
                // Unwraps the AggregateException from the synchronous wait so callers see the
                // pairing exception itself, such as PairForeignKeysException.
                AsyncHelper.RunSync(() => PairKeys());
            }
            catch (AggregateException e)
            {
                throw e.InnerException;
            }
            
            // When the instance is a GenericModel, this expects the copied JSON to contain a
            // fields object, because it writes into it.
            FinishPreparation();

            return new PublishingItem
            {
                Topic = remoteModel.GetPublishTopic(instance),
                Message = json.ToString(Formatting.None),
                Object = instance
            };
        }

        public override void WriteJson(JsonWriter writer, PublishingItem value, JsonSerializer serializer)
        {
            throw new NotSupportedException();
        }

        private void FinishPreparation()
        {
            var generic = instance as GenericModel;
            if (generic != null)
            {
                json["fields"]["content_type"] = generic.ContentType;
                json["fields"]["object_id"] = generic.GlobalObjectId;
            }

            // JObject.Add throws if the payload already has the key, so message_type, sender and
            // transaction_uuid must not arrive through the walk.
            if (!string.IsNullOrEmpty(remoteModel.MessageType))
                json.Add("message_type", new JValue(remoteModel.MessageType));

            if (remoteModel.PublishSender)
                json.Add("sender", new JValue(AppConfig.DeviceId));

            json.Add("transaction_uuid", transactionUuid);
        }

        private async Task PairKeys()
        {
            var model = instance as BaseModel;
            // This converter has no use for non-BaseModel objects
            if (model == null) return;

            await DualKeyMatcher.PairPrimaryKey(instance as BaseModel);

            // The primary key's global id goes to the top level under its JSON name, replacing
            // whatever the walk copied, or null when it is unset.
            var pkTarget = contract.Properties.FirstOrDefault(p => p.UnderlyingName == nameof(BaseModel.GlobalId));
            if (pkTarget != null)
            {
                var gId = pkTarget.ValueProvider.GetValue(instance);
                try
                {
                    json[pkTarget.PropertyName] = gId != null ? JToken.FromObject(gId) : JValue.CreateNull();
                }
                catch (Exception e)
                {
                    Bugfender.Debug($"PayloadConverter - Tried to update json PK but something went wrong\nReason:{e}");
                    ExceptionTracker.Track(e);
                }
            }

            var exceptions = new List<GlobalForeignKeyException>();
            bool isKeysPaired = true;

            foreach (var foreignKey in model.ForeignKeys)
            {
                // Every foreign key is attempted even after a failure; results are combined with
                // &=, so a single false or a single GlobalForeignKeyException marks the whole set
                // unpaired.
                try { isKeysPaired &= await DualKeyMatcher.PairForeignKey(model, foreignKey); }
                catch (GlobalForeignKeyException e)
                {
                    exceptions.Add(e);
                    isKeysPaired = false;
                }

                // A foreign key named Customer is looked up as the property GlobalCustomer, and
                // its value goes into fields under that property's JSON name.
                var fkTarget = contract.Properties.FirstOrDefault(p => p.UnderlyingName == $"Global{foreignKey.Name}");
                if(fkTarget == null)
                {
                    Bugfender.Debug($"PayloadConverter - Property not found: Global{foreignKey.Name}");
                    continue;
                }

                var gId = fkTarget.ValueProvider.GetValue(instance);
                try
                {
                    // A null global id leaves fields unchanged rather than writing null.
                    if (gId != null)
                        json["fields"][fkTarget.PropertyName] = JToken.FromObject(gId);
                } 
                catch (Exception e)
                {
                    Bugfender.Debug($"PayloadConverter - Tried to update json but something went wrong\nReason:{e}");
                    ExceptionTracker.Track(e);
                }
            }

            // Thrown after the loop, so json already holds every key that could be paired; the
            // exception list can be empty when pairing returned false without throwing.
            if (!isKeysPaired)
                throw new PairForeignKeysException(instance.GetType(), instance.Id, exceptions);
        }

        private bool CanWriteProperty(string propertyName)
        {
            if (string.IsNullOrEmpty(propertyName))
                return false;

            // Ignore all FK properties but these ones
            return !propertyName.EndsWith("_id") || propertyName == "object_id" || propertyName == "internal_id";
        }

        private void WriteValue(string propertyName, object value)
        {
            if (value == null)
                return;

            // Matches by JSON property name, not the C# name; values with no matching contract
            // property are not stored on the instance, though they can still be copied to json.
            var pv = contract.Properties.FirstOrDefault(p => p.PropertyName == propertyName);
            if (pv == null)
                return;

            // Conversion or setter failures are tracked and swallowed, leaving the property at its
            // previous value.
            try
            {
                var castValue = ConvertValue(pv.PropertyType, value);
                pv.ValueProvider.SetValue(instance, castValue);
            }
            catch (Exception e)
            {
                ExceptionTracker.Track(e);
            }
        }

        /// <summary>
        /// Convert value from the received string to the correct datatype dynamically
        /// </summary>
        private object ConvertValue(Type dataType, object value)
        {
            // Nullable targets are converted to their underlying type, e.g. a JSON integer read as
            // long 5 into an int? property becomes int 5; values Convert.ChangeType can't handle,
            // such as a string into Guid, throw and are caught in WriteValue.
            Type t = Nullable.GetUnderlyingType(dataType) ?? dataType;
            return Convert.ChangeType(value, t);
        }
    }
}
