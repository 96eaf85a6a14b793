/*
 * Fills the four owner columns of a phone: address, company, contact and user profile. Each column
 * has its own custom deserializer that calls the base helper GetGenericRelationId with the same
 * fields and a label of its own, from crm.address through common.userprofile. The set of columns
 * and labels matches the email mapping.
 */
using System.Collections.Generic;
using SQLite;
using Ixnovik.Serializers.Properties;
using Ixnovik.Databases;
using Ixnovik.Databases.Models;
using Newtonsoft.Json.Linq;

namespace Ixnovik.Sync.Models
{
	public class PhoneRemoteModel : RemoteModel<Phone>
	{
        public PhoneRemoteModel(string remoteResourceName) : base(remoteResourceName)
        {
	    }


        public override IEnumerable<ISqlProperty> CustomJsonToSqlDeserializers()
        {
            yield return new SqlCustomDeserializer(nameof(Phone.GlobalAddressId), 
            fields => GetGenericRelationId(fields, "crm.address"));

            yield return new SqlCustomDeserializer(nameof(Phone.GlobalCompanyId), 
            fields => GetGenericRelationId(fields, "crm.company"));

            yield return new SqlCustomDeserializer(nameof(Phone.GlobalContactId), 
            fields => GetGenericRelationId(fields, "crm.contact"));

            yield return new SqlCustomDeserializer(nameof(Phone.GlobalUserProfileId), 
            fields => GetGenericRelationId(fields, "common.userprofile"));
            
        }
    }
}
