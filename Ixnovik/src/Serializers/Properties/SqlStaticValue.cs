/*
 * Column value source that ignores the incoming fields and always returns one fixed value: either
 * the value given to the constructor or the result of GetNullOrDefault for the property's type.
 */
using Newtonsoft.Json.Linq;
using System.Reflection;
using Ixnovik.Extensions;

namespace Ixnovik.Serializers.Properties
{
    public class SqlStaticValue : ISqlProperty
    {
        public string ColumnName { get; private set; }
        private object DefaultValue { get; set; }

        public object GetValue(JObject fields)
        {
            return DefaultValue;
        }

        internal SqlStaticValue(PropertyInfo prop)
        {
            ColumnName = prop.Name;
            DefaultValue = prop.PropertyType.GetNullOrDefault();
        }

        internal SqlStaticValue(PropertyInfo prop, object defaultValue)
        {
            ColumnName = prop.Name;
            DefaultValue = defaultValue;
        }

        public string GetValueType()
        {
            // Reports the runtime type's short name, e.g. Int32 for a boxed int, or "null" when
            // the value is null.
            if (DefaultValue == null) return "null";
            return DefaultValue.GetType().Name;
        }
    }
}
