/*
 * Newtonsoft.Json helpers: an emptiness test for tokens, an add-or-replace for object properties,
 * and a typed property read that falls back to a default.
 */
using System;
using Newtonsoft.Json.Linq;

namespace Ixnovik.Extensions {
    public static class JsonExtensions {

        public static bool IsNullOrEmpty(this JToken token) {
            // C# null, JSON null, and empty strings, arrays and objects count as empty; zero or
            // false does not.
            return (token == null) ||
                   (token.Type == JTokenType.Array && !token.HasValues) ||
                   (token.Type == JTokenType.Object && !token.HasValues) ||
                   (token.Type == JTokenType.String && token.ToString() == String.Empty) ||
                   (token.Type == JTokenType.Null);
        }

        public static void UpdateKey(this JObject data, string name, object value) {
            var query = data[name];

            var property = new JProperty(name, value);
     
            // An explicit JSON null property is a JValue, not C# null, so it takes the replace
            // branch.
            if (query == null) {
                data.Add(property);
            }
            else {
                data[name] = property.Value;
            }
        }

        public static T GetValueOrDefault<T>(this JToken token, string propertyName, T defaultValue = default(T)) {
            // Any exception, such as a missing property, a non-object token or a failed
            // conversion, returns defaultValue.
            try {
                return token[propertyName].Value<T>();
            }
            catch (Exception) {
                return defaultValue;
            }
        }
    }
}
