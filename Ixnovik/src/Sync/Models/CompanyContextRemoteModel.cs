/*
 * Maps company contexts to their local table and stores the JSON under context as text in the
 * Context column. JToken.ToString keeps a nested object as JSON text. A payload without context
 * throws a NullReferenceException.
 */
namespace Ixnovik.Sync.Models {

    using System.Collections.Generic;
    using Databases;
    using Databases.Models;
    using Newtonsoft.Json.Linq;
    using Serializers.Properties;

    public class CompanyContextRemoteModel : RemoteModel<CompanyContext> {

        public CompanyContextRemoteModel (string remoteSourceName) : base (remoteSourceName) {

        }

        public override IEnumerable<ISqlProperty> CustomJsonToSqlDeserializers () {
            yield return new SqlCustomDeserializer (nameof(Databases.Models.CompanyContext.Context), ContextAsString);
        }

        string ContextAsString (JObject arg) {
            return arg ["context"].ToString ();
        }
    }
}
