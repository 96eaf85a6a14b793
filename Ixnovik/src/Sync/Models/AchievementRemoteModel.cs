/*
 * Maps achievements to their local table and stores the JSON under predicate as text in the
 * Predicate column. JToken.ToString writes a nested object back out as JSON text. A payload
 * without predicate throws a NullReferenceException.
 */
namespace Ixnovik.Sync.Models {

    using System.Collections.Generic;
    using Databases;
    using Databases.Models;
    using Newtonsoft.Json.Linq;
    using Serializers.Properties;

    public class AchievementRemoteModel : RemoteModel<Achievement> {

        public AchievementRemoteModel (string remoteSourceName) : base (remoteSourceName) {

        }

        public override IEnumerable<ISqlProperty> CustomJsonToSqlDeserializers () {
            yield return new SqlCustomDeserializer (nameof(Databases.Models.Achievement.Predicate), DefinitionAsString);
        }

        string DefinitionAsString (JObject arg) {
            return arg ["predicate"].ToString ();
        }
    }
}
