/*
 * Converts models to and from the {"model": ..., <pk>: ..., "fields": {...}} shape, and pairs
 * primary and foreign keys through DualKeyMatcher in both directions. Reading moves the nested
 * fields object up to the top level, so the serializer can fill a new model from one flat object,
 * and then pairs keys on the result. Writing pairs keys first, then takes the key and field
 * properties from the serializer's DynamicContractResolver, so that resolver must be the
 * serializer's contract resolver. Data keeps the flattened object of the latest read for
 * subclasses.
 */
using Ixnovik.Databases;
using Ixnovik.Databases.Models;
using Ixnovik.Helpers;
using Ixnovik.Serializers.Resolvers;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;
using System;
using System.Reflection;

namespace Ixnovik.Serializers.Converters
{
    public class DjangoJsonConverter : JsonConverter<DjangoBaseModel>
    {
        /// <summary>
        /// Flattened object from the most recent ReadJson call; GenericDjangoConverter reads extra
        /// fields from it after base.ReadJson returns.
        /// </summary>
        protected JObject Data { get; set; }
        public override DjangoBaseModel ReadJson(JsonReader reader, Type objectType, DjangoBaseModel existingValue, bool hasExistingValue, JsonSerializer serializer)
        {
            if (reader.TokenType == JsonToken.Null)
                return null;

            Data = JObject.Load(reader);
            // Example: {"model":"m","pk":3,"fields":{"name":"a"}} becomes
            // {"model":"m","pk":3,"name":"a"}; the fields object is then removed so it isn't also
            // offered to Populate.
            Data.Merge(Data.SelectToken("fields"));
            Data.Remove("fields");
            reader = Data.CreateReader();

            var instance = Creator.Create(objectType.GetTypeInfo()) as DjangoBaseModel;
            serializer.Populate(reader, instance);

            // Runs after Populate so pairing sees the deserialized values.
            PairKeys(instance);

            return instance;
        }

        public override void WriteJson(JsonWriter writer, DjangoBaseModel value, JsonSerializer serializer)
        {
            var resolver = serializer.ContractResolver as DynamicContractResolver;
            PairKeys(value);
            writer.WriteStartObject();

            writer.WritePropertyName("model");
            writer.WriteValue(GetRemoteModelName(value));

            // The key is written at the top level under its JSON name, outside fields; the loop
            // below skips a property named pk so it isn't repeated there.
            if (resolver.PkProperty != null)
            {
                writer.WritePropertyName(resolver.PkProperty.PropertyName);
                writer.WriteValue(resolver.PkProperty.ValueProvider.GetValue(value));
            }

            writer.WritePropertyName("fields");
            writer.WriteStartObject();

            foreach (var prop in resolver.Properties)
                if (!prop.Ignored && prop.PropertyName != "pk")
                    WriteValue(writer, value, serializer, prop);

            writer.WriteEndObject();
            writer.WriteEndObject();
        }

        /// <summary>
        /// Writes one property: a converter set on the property takes precedence, a JToken value is
        /// copied as a token tree, and anything else goes through WriteValue as a primitive.
        /// </summary>
        public virtual void WriteValue(JsonWriter writer, object model, JsonSerializer serializer, JsonProperty prop)
        {
            writer.WritePropertyName(prop.PropertyName);
            var val = prop.ValueProvider.GetValue(model);

            if (prop.Converter != null)
            {
                prop.Converter.WriteJson(writer, val, serializer);
                return;
            }

            if (val is JToken)
            {
                writer.WriteToken(new JTokenReader(val as JToken));
                return;
            }

            writer.WriteValue(val);
        }

        private string GetRemoteModelName(object value)
        {
            return (value as DjangoBaseModel)?.RemoteModelName;
        }

        protected void PairKeys(BaseModel instance)
        {
            AsyncHelper.RunSync(async () =>
            {
                await DualKeyMatcher.PairPrimaryKey(instance);
                await DualKeyMatcher.PairForeignKeys(instance);
            });
        }
    }
}
