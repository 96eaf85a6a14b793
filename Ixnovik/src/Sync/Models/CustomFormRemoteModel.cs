/*
 * Maps custom forms to their local table and stores the JSON under definition as text in the
 * Definition column. JToken.ToString writes a nested object back out as JSON. A payload without
 * definition throws a NullReferenceException.
 */
namespace Ixnovik.Sync.Models {

    using System.Collections.Generic;
    using Databases;
    using Databases.Models;
    using Newtonsoft.Json.Linq;
    using Serializers.Properties;

    public class CustomFormRemoteModel : RemoteModel<CustomForm> {

        public CustomFormRemoteModel (string remoteSourceName) : base (remoteSourceName) {

        }

        public override IEnumerable<ISqlProperty> CustomJsonToSqlDeserializers () {
            yield return new SqlCustomDeserializer (nameof(Databases.Models.CustomForm.Definition), DefinitionAsString);
        }

        string DefinitionAsString (JObject arg) {
            return arg ["definition"].ToString ();
        }
    }
}
