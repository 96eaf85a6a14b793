using Ixnovik.Extensions;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Reflection;

namespace Ixnovik.Serializers.Properties
{
    public class SqlPropertyDeserializer : ISqlProperty
    {
        /// <summary>
        /// For @AppointmentApi - json property name
        /// For @GenericApi     - column name
        /// </summary>
        public string JsonName { get; private set; }
        /// <summary>
        /// For @AppointmentApi - column name
        /// For @GenericApi     - unused
        /// </summary>
        public string ColumnName { get; private set; }
        /// <summary>
        /// Used to add default value if the property is not present.
        /// Quite useful when restoring model and old column is not found.
        /// </summary>
        public object DefaultValue { get; private set; }
        /// <summary>
        /// Property data type.
        /// It will be used to cast Json Token to value.
        /// </summary>
        public Type PropertyType { get; private set; }

        /// <summary>
        /// Lookup table of explicit JToken casts per property type; a type not listed here falls
        /// back to JToken.ToObject in the constructor.
        /// </summary>
        private static Dictionary<Type, Func<JToken, object>> CastFunctions = new Dictionary<Type, Func<JToken, object>>()
        {
            { typeof(bool), x => (bool) x},
            { typeof(bool?), x => (bool?) x},
            { typeof(DateTime), x => (DateTime) x},
            { typeof(DateTime?), x => (DateTime?) x},
            { typeof(decimal), x => (decimal) x},
            { typeof(Guid), x => (Guid) x},
            { typeof(int), x => (int) x},
            { typeof(int?), x => (int?) x},
            { typeof(long), x => (long) x},
            { typeof(double?), x => (double?) x},
            { typeof(Guid?), x => (Guid?) x},
            { typeof(string), x => x.ToString() },
        };
        private Func<JToken, object> ToObject;

        public SqlPropertyDeserializer(PropertyInfo prop)
        {
            ColumnName = prop.Name;
            JsonName = prop.GetJsonPropertyName();
            DefaultValue = GetDefaultValue(prop);
            PropertyType = prop.PropertyType;

            // A listed type uses its cast; any other type logs a warning once per property and
            // uses the slower generic ToObject conversion.
            if (CastFunctions.ContainsKey(PropertyType))
            {
                ToObject = CastFunctions[PropertyType];
                return;
            }

            System.Console.WriteLine(string.Format(
                "SqlPropertyDeserializer.Constructor [WARNING] There is no suitable cast function for type {0}",
                PropertyType.ToString()
                ));

            ToObject = (_) => _.ToObject(PropertyType);
        }


        public object GetValue(JObject fields)
        {
            var value = fields[JsonName];

            // value will be null when is not present.
            // In other hand, when it is a type and it is
            // not parseable, it will not be null, but equal
            // to Null type.
            if (value == null || value.Type == JTokenType.Null)
                return DefaultValue;

            return DeserializeValue(value);
        }

        /// <summary>
        /// A token that fails to cast yields DefaultValue instead of an exception, so one malformed
        /// field never aborts the whole row.
        /// </summary>
        private object DeserializeValue(JToken value)
        {
            try
            {
                var val = ToObject(value);
                // Only non-nullable DateTime is shifted to local time; DateTime? values are
                // returned exactly as parsed.
                if (PropertyType == typeof(DateTime))
                    return System.TimeZoneInfo.ConvertTime((DateTime)val, System.TimeZoneInfo.Local);

                return val;
            }
            catch (Exception)
            {
                return DefaultValue;
            }
        }

        /// <summary>
        /// Null for reference and nullable types, otherwise the type's default, as decided by
        /// GetNullOrDefault.
        /// </summary>
        private object GetDefaultValue(PropertyInfo prop)
        {
            return prop.PropertyType.GetNullOrDefault();
        }

        public string GetValueType()
        {
            return PropertyType.ToString();
        }

        public override string ToString()
        {
            return JsonName + " - " + ColumnName;
        }
    }
}
