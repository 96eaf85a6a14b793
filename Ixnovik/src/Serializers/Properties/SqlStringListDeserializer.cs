/*
 * Reads one field as string-list text for a column. A JSON array is re-serialized into compact
 * array text, the same form StringListConverter stores and parses, while a string field is
 * returned as it is.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;

namespace Ixnovik.Serializers.Properties
{
    public class SqlStringListDeserializer : ISqlProperty
    {
        public string FieldName { get; private set; }
        public string ColumnName { get; private set; }

        public SqlStringListDeserializer(string columnName, string fieldName)
        {
            ColumnName = columnName;
            FieldName = fieldName;
        }

        public object GetValue(JObject fields)
        {
            var value = fields[FieldName];

            // Absent and null fields both give null, as does any token type other than array or
            // string.
            if (value == null || value.Type == JTokenType.Null)
                return null;

            if (value.Type == JTokenType.Array)
            {
                var array = value as JArray;
                var list = new List<string>();

                foreach (var item in array)
                    list.Add(item.Value<string>());

                return JsonConvert.SerializeObject(list);
            }
            else if (value.Type == JTokenType.String)
                return value.Value<string>();

            return null;
        }

        public string GetValueType()
        {
            // No value type is recorded, so a fixed "?" is returned.
            return "?";
        }
    }
}
