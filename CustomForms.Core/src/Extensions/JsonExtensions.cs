/*
 * Converts Json.NET tokens into plain CLR values, recursively. Objects become Dictionary<string,
 * object>, arrays become List<object>, and scalars become int, float, string, bool or null. The
 * Object and Array cases dispatch to the typed overloads, which call back into the JToken overload
 * for each child.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;

namespace CustomForms.Core.Extensions
{
    public static class JsonExtensions
    {
        public static object ToObject(this JToken token)
        {
            switch (token.Type)
            {
                case JTokenType.Object:
                    return (token as JObject).ToObject();
                case JTokenType.Array:
                    return (token as JArray).ToObject();
                // Integers are read as Int32 and floats as float, so a number outside the Int32
                // range fails to convert, and doubles lose precision.
                case JTokenType.Integer:
                    return token.Value<int>();
                case JTokenType.Float:
                    return token.Value<float>();
                case JTokenType.String:
                    return token.Value<string>();
                case JTokenType.Boolean:
                    return token.Value<bool>();
                case JTokenType.Null:
                    return null;
                // Any other token type, such as a date or undefined, throws NotSupportedException.
                default:
                    throw new NotSupportedException("Unexpected JToken type");
            }
        }

        public static List<object> ToObject(this JArray token)
        {
            var result = new List<object>();
            foreach (var item in token)
            {
                result.Add(item.ToObject());
            }
            return result;
        }

        public static Dictionary<string, object> ToObject(this JObject token)
        {
            var result = new Dictionary<string, object>();
            foreach (var property in token.Properties())
            {
                result[property.Name] = property.Value.ToObject();
            }
            return result;
        }
    }
}
