/*
 * Derives a Tag's three ApplicableTo flags from its single applicable_to field, so at most one
 * flag comes out true.
 */
using Ixnovik.Serializers.Properties;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using Ixnovik.Databases.Models;
using System;

namespace Ixnovik.Sync.Models
{
    public class TagRemoteModel : RemoteModel<Tag>
    {
        public TagRemoteModel(string remoteResourceName)
            : base(remoteResourceName)
        {}

        /// <summary>
        /// Sets only the flag that matches applicable_to and never clears the others. An
        /// unrecognised or missing value leaves the tag unchanged.
        /// </summary>
        private void DeserializeGenericRelation(JObject json, Tag result)
        {
            string applicableTo = (string)json["fields"]["applicable_to"];
            if (applicableTo == "crm.company")
            {
                result.ApplicableToCompany = true;
            }
            else if (applicableTo == "crm.opportunity")
            {
                result.ApplicableToOpportunity = true;
            }
            else if (applicableTo == "common.userprofile")
            {
                result.ApplicableToSalesman = true;
            }
        }

        /// <summary>
        /// This is an iterator, so the deserializers are created again each time the sequence is
        /// enumerated.
        /// </summary>
        public override IEnumerable<ISqlProperty> CustomJsonToSqlDeserializers()
        {
            // Returns a boxed bool. For example, {"applicable_to":"crm.opportunity"} gives false,
            // true and false for company, opportunity and salesman. A missing field gives false
            // for all three.
            Func<JObject, string, object> GetApplicableTo = (JObject fields, string applicableTo) =>
            {
                var content = fields.Value<string>("applicable_to");
                return content == applicableTo;
            };
            yield return new SqlCustomDeserializer("ApplicableToCompany", (JObject fields) =>
            {
                return GetApplicableTo(fields, "crm.company");
            });
            yield return new SqlCustomDeserializer("ApplicableToOpportunity", (JObject fields) =>
            {
                return GetApplicableTo(fields, "crm.opportunity");
            });
            yield return new SqlCustomDeserializer("ApplicableToSalesman", (JObject fields) =>
            {
                return GetApplicableTo(fields, "common.userprofile");
            });
        }
    }
}
