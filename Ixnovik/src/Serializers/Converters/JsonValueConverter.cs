/*
 * Lets a string property hold raw JSON. Reading turns an object or array into its compact text,
 * e.g. {"a": 1} becomes the string {"a":1}, and passes strings and null through. Writing parses
 * text that starts with { or [ back into a nested object or array and writes other text as a plain
 * string. A null value is written according to WriteDefault, which is set through the constructor
 * to one of the three constants.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;

namespace Ixnovik.Serializers.Converters
{
    public class JsonValueConverter : JsonConverter
    {
        /// <summary>
        /// Holds one of the WriteDefault constants; it stays null when the parameterless
        /// constructor is used.
        /// </summary>
        private string WriteDefault { get; set; }
        public const string WriteDefaultIgnore = "WriteDefaultIgnore";
        public const string WriteDefaultObject = "WriteDefaultObject";
        public const string WriteDefaultArray = "WriteDefaultArray";

        public JsonValueConverter() { }

        public JsonValueConverter(string writeDefault)
        {
            WriteDefault = writeDefault;
        }

        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(string);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            if (reader.TokenType == JsonToken.StartObject)
            {
                var json = JObject.Load(reader);
                return json.ToString(Formatting.None);
            }
            else if (reader.TokenType == JsonToken.StartArray)
            {
                var json = JArray.Load(reader);
                return json.ToString(Formatting.None);
            }
            else if (reader.TokenType == JsonToken.String)
                return reader.Value;
            else if (reader.TokenType == JsonToken.Null)
                return null;

            // Numbers, booleans and other scalar tokens are rejected rather than turned into text.
            throw new ArgumentException("Unexpected token type " + reader.TokenType);
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            if (value == null)
            {
                // With no WriteDefault, or an unknown one, a null value throws, so a converter for
                // nullable data needs one of the three constants.
                switch (WriteDefault)
                {
                    case WriteDefaultIgnore:
                        return;
                    case WriteDefaultObject:
                        writer.WriteToken(new JTokenReader(new JObject()));
                        return;
                    case WriteDefaultArray:
                        writer.WriteToken(new JTokenReader(new JArray()));
                        return;
                    default:
                        throw new ArgumentException("WriteDefault not defined");
                }
            }

            if (value is string)
            {
                var text = (string) value;
                // Leading whitespace is ignored for the check; text that starts with a bracket but
                // isn't valid JSON makes Parse throw.
                if (text.Trim().StartsWith("{", StringComparison.Ordinal))
                {
                    var json = JObject.Parse(text);
                    writer.WriteToken(new JTokenReader(json));
                }
                else if (text.Trim().StartsWith("[", StringComparison.Ordinal))
                {
                    var json = JArray.Parse(text);
                    writer.WriteToken(new JTokenReader(json));
                }
                else
                {
                    // Any other text is written back as a plain JSON string, as it was read.
                    writer.WriteValue(text);
                }

                return;
            }

            throw new ArgumentException("Can't serialize");
        }
    }
}
