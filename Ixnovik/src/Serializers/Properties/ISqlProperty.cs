using Newtonsoft.Json.Linq;

namespace Ixnovik.Serializers.Properties
{
    /// <summary>
    /// Generic interface for Sql-Json transformation
    /// </summary>
    public interface ISqlProperty
    {
        /// <summary>
        /// Name of the Sql column
        /// </summary>
        string ColumnName { get; }

        /// <summary>
        /// Obtains the json source from a JObject
        /// </summary>
        object GetValue(JObject fields);

        /// <summary>
        /// Gets the Sqlite type
        /// </summary>
        string GetValueType();
    }
}
