/*
 * String converter that writes null as an empty string, so the output never carries a JSON null
 * for the property; reading returns the token's raw value, so a JSON null still reads back as
 * null.
 */
using Newtonsoft.Json;
using System;

namespace Ixnovik.Serializers.Converters
{
    public class StringEmptyConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return typeof(string) == objectType;
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            return reader.Value;
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            value = value ?? string.Empty;
            writer.WriteValue(value);
        }
    }
}
