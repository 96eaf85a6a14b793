/*
 * Registers the sync mapping for account working days and turns the start_hour and end_hour
 * strings into TimeSpan ticks for StartHour and EndHour. For example, "08:30" parses to 8.5 hours,
 * which is stored as 306,000,000,000 ticks. A missing or badly formed value makes TimeSpan.Parse
 * throw.
 */
namespace Ixnovik.Sync.Models {

    using System.Collections.Generic;
    using Databases;
    using Databases.Models;
    using Newtonsoft.Json.Linq;
    using Serializers.Properties;

    public class AccountWorkingDayRemoteModel : RemoteModel<AccountWorkingDay> {

        public AccountWorkingDayRemoteModel (string remoteResourceName) :
            base (remoteResourceName) { }

        public override IEnumerable<ISqlProperty> CustomJsonToSqlDeserializers () {
            yield return new SqlCustomDeserializer ("StartHour", (fields) => System.TimeSpan.Parse (fields.Value<string> ("start_hour")).Ticks);
            yield return new SqlCustomDeserializer ("EndHour", (fields) => System.TimeSpan.Parse (fields.Value<string> ("end_hour")).Ticks);
        }
    }
}
