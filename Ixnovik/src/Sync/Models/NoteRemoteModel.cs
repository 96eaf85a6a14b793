/*
 * Fills the company, opportunity and appointment columns of a note. Each column has its own custom
 * deserializer that passes the same fields object to the base helper GetGenericRelationId. The
 * deserializers differ only in the label given with it: crm.company, crm.opportunity or
 * calendr.appointment.
 */
using System.Collections.Generic;
using SQLite;
using Ixnovik.Serializers.Properties;
using Ixnovik.Databases;
using Ixnovik.Databases.Models;
using Newtonsoft.Json.Linq;

namespace Ixnovik.Sync.Models
{
	public class NoteRemoteModel : RemoteModel<Note>
	{
        public NoteRemoteModel(string remoteResourceName) : base(remoteResourceName)
        {
	    }


        public override IEnumerable<ISqlProperty> CustomJsonToSqlDeserializers()
        {
            yield return new SqlCustomDeserializer(nameof(Note.GlobalCompanyId),
            fields => GetGenericRelationId(fields, "crm.company"));

            yield return new SqlCustomDeserializer(nameof(Note.GlobalOpportunityId),
            fields => GetGenericRelationId(fields, "crm.opportunity"));

            yield return new SqlCustomDeserializer(nameof(Note.GlobalAppointmentId),
            fields => GetGenericRelationId(fields, "calendr.appointment"));

        }
    }
}
