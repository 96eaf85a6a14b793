/*
 * Reflection helpers that decide which model properties map to SQLite columns and which names
 * those properties take in JSON.
 */
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using SQLite;

namespace Ixnovik.Extensions {
    public static class PropertyInfoExtensions {

        public static bool IsDatabaseColumn(this PropertyInfo p) {
            var prop_type = p.PropertyType;
            // A column needs both a getter and a setter, no SQLite Ignore attribute, and a value
            // type or string; every other reference type is excluded.
            if (!p.CanWrite || !p.CanRead
                || p.HasAttribute(typeof(IgnoreAttribute))
                || (prop_type.GetTypeInfo().IsClass && prop_type != typeof(string))
                ) {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Determines if property in a model is identified as that model's primary key
        /// </summary>
        /// <returns><c>true</c>, if primary key column was ised, <c>false</c> otherwise.</returns>
        public static bool IsPrimaryKeyColumn(this PropertyInfo p) {
            return p.HasAttribute(typeof(PrimaryKeyAttribute));
        }

        public static string GetJsonPropertyName(this PropertyInfo prop) {
            // The true argument makes inherited JsonProperty attributes count as well.
            if (prop.GetCustomAttributes(typeof(JsonPropertyAttribute), true)
                                    .FirstOrDefault() is JsonPropertyAttribute jsonPropertyAttribute) {
                var propertyName = jsonPropertyAttribute.PropertyName;

                if (!string.IsNullOrEmpty(propertyName)) {
                    return propertyName;
                }
            }

            // With no attribute, or an attribute with an empty name, the CLR name is snake-cased,
            // e.g. "StartTime" becomes "start_time".
            return prop.Name.ToSnakeCase();
        }
    }
}
