/*
 * Stores a List<string> as a single JSON string that holds the list's compact array text, and
 * parses that text back into a list when reading.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;

namespace Ixnovik.Serializers.Converters
{
    public class StringListConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(List<string>);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            var list = new List<string>();
            if (reader.TokenType == JsonToken.String)
            {
                // The string token must itself be JSON array text, e.g. the string ["a","b"]
                // yields a list of a and b; null, array and other tokens go to the else branch and
                // throw.
                var json = (string)reader.Value;
                var array = JArray.Parse(json);

                foreach (var item in array)
                    list.Add(item.Value<string>());
            }
            else
            {
                throw new ArgumentException("Can't deserialize token to List<string>");
            }

            return list;
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            // Only the exact List<string> type is accepted; a derived list type falls through to
            // the exception.
            if (value.GetType() == typeof(List<string>))
            {
                var array = new JArray();
                foreach (var item in (List<string>)value)
                    array.Add((JToken) item);

                // The array text is written as a string value, not as a nested array, e.g. the
                // list a, b becomes the string ["a","b"].
                writer.WriteValue(array.ToString(Formatting.None));
                return;
            }

            throw new ArgumentException("Can't serialize");
        }
    }
}
