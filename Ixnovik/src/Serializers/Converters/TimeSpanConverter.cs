/*
 * Json.NET converter that stores durations as TimeSpan strings. It accepts strings or tick counts
 * on input and fills TimeSpan, TimeSpan?, long or long? targets. ReadJson first turns the token
 * into a nullable TimeSpan, then shapes it for the requested type. WriteJson emits null or a
 * TimeSpan string.
 */
using System;
using System.Reflection;
using Newtonsoft.Json;

namespace Ixnovik.Serializers.Converters
{
    public class TimeSpanConverter : JsonConverter
    {
        /// <summary>
        /// Any type a long is assignable to counts, so long properties are converted too, with
        /// their values treated as ticks.
        /// </summary>
        public override bool CanConvert(Type objectType) =>
            objectType == typeof(TimeSpan) || typeof(long).GetTypeInfo().IsAssignableFrom(objectType.GetTypeInfo());

        public override object? ReadJson(JsonReader reader, Type objectType, object? existingValue, JsonSerializer serializer)
        {
            TimeSpan? timeSpan;

            // A string goes through TimeSpan.Parse, e.g. "01:30:00" gives 90 minutes; an integer
            // is ticks, so 600000000 gives one minute.
            if (reader.TokenType == JsonToken.String)
                timeSpan = TimeSpan.Parse((string)reader.Value!);
            else if (reader.TokenType == JsonToken.Null)
                timeSpan = null;
            else if (reader.TokenType == JsonToken.Integer)
                timeSpan = TimeSpan.FromTicks((long)reader.Value!);
            else
                throw new ArgumentException("Can't deserialize token to TimeSpan");

            // A JSON null becomes TimeSpan.Zero or 0 for non-nullable targets and stays null for
            // nullable ones.
            if (objectType == typeof(TimeSpan))
                return timeSpan ?? TimeSpan.Zero;

            if (objectType == typeof(TimeSpan?))
                return timeSpan;

            if (typeof(long).GetTypeInfo().IsAssignableFrom(objectType.GetTypeInfo()))
                return timeSpan?.Ticks ?? 0;

            if (typeof(long?).GetTypeInfo().IsAssignableFrom(objectType.GetTypeInfo()))
                return timeSpan?.Ticks;

            throw new ArgumentException("Unexpected target type");;
        }

        public override void WriteJson(JsonWriter writer, object? value, JsonSerializer serializer)
        {
            if (value == null)
            {
                writer.WriteNull();
                return;
            }
            var valueType = value.GetType();
            var valueTypeInfo = valueType.GetTypeInfo();
            if (valueType == typeof(TimeSpan))
            {
                writer.WriteValue(value.ToString());
                return;
            }

            if (valueType == typeof(TimeSpan?))
            {
                var timeSpan = (TimeSpan?)value;
                writer.WriteValue(timeSpan.ToString());
                return;
            }

            // Long values are written as the TimeSpan they hold in ticks, e.g. 600000000 writes
            // "00:01:00".
            if (typeof(long).GetTypeInfo().IsAssignableFrom(valueTypeInfo))
            {
                writer.WriteValue(TimeSpan.FromTicks((long)value).ToString());
                return;
            }

            if (typeof(long?).GetTypeInfo().IsAssignableFrom(valueTypeInfo))
            {
                var ticks = (long?)value;
                writer.WriteValue(TimeSpan.FromTicks(ticks!.Value).ToString());
                return;
            }

            throw new ArgumentException("Can't serialize object to TimeSpan");
        }        
    }
}
