/*
 * Fills the four owner columns of an email: address, company, contact and user profile. Each
 * column has its own custom deserializer that passes the same fields object to the base helper
 * GetGenericRelationId. The deserializers differ only in the label given with it, such as
 * crm.address for GlobalAddressId or common.userprofile for GlobalUserProfileId.
 */
using System.Collections.Generic;
using SQLite;
using Ixnovik.Serializers.Properties;
using Ixnovik.Databases;
using Ixnovik.Databases.Models;
using Newtonsoft.Json.Linq;

namespace Ixnovik.Sync.Models
{
	public class EmailRemoteModel : RemoteModel<Email>
	{
        public EmailRemoteModel(string remoteResourceName) : base(remoteResourceName)
        {
	    }


        public override IEnumerable<ISqlProperty> CustomJsonToSqlDeserializers()
        {
            yield return new SqlCustomDeserializer(nameof(Email.GlobalAddressId),
            fields => GetGenericRelationId(fields, "crm.address"));

            yield return new SqlCustomDeserializer(nameof(Email.GlobalCompanyId),
            fields => GetGenericRelationId(fields, "crm.company"));

            yield return new SqlCustomDeserializer(nameof(Email.GlobalContactId),
            fields => GetGenericRelationId(fields, "crm.contact"));

            yield return new SqlCustomDeserializer(nameof(Email.GlobalUserProfileId),
            fields => GetGenericRelationId(fields, "common.userprofile"));

        }
    }
}
