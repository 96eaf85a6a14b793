/*
 * Column value source whose value is computed by a supplied delegate from the whole fields object,
 * so one column can be built from any number of fields.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Reflection;

namespace Ixnovik.Serializers.Properties
{
    public class SqlCustomDeserializer : ISqlProperty
    {
        public string ColumnName { get; private set; }
        Func<JObject, object> Deserializer;

        public object GetValue(JObject fields)
        {
            return Deserializer(fields);
        }

        internal SqlCustomDeserializer(PropertyInfo prop, Func<JObject, object> deserializer)
        {
            ColumnName = prop.Name;
            Deserializer = deserializer;
        }

        internal SqlCustomDeserializer(string propName, Func<JObject, object> deserializer)
        {
            ColumnName = propName;
            Deserializer = deserializer;
        }

        public string GetValueType()
        {
            // No type information is kept for the delegate's result, so a fixed "?" is returned.
            return "?";
        }
    }
}
