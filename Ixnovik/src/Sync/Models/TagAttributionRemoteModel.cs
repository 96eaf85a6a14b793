/*
 * Fills the three generic-relation foreign keys of a TagAttribution from the payload's tag and
 * object_id. object_id goes into the column whose content type the referenced tag applies to, and
 * the other columns stay null. The tag list is loaded on first use and kept for the life of this
 * instance.
 */
using Ixnovik.Serializers.Properties;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using Ixnovik.Databases.Models;

namespace Ixnovik.Sync.Models
{
    public class TagAttributionRemoteModel : RemoteModel<TagAttribution>
    {
        protected List<Tag> AllTags { get; set; }

        public TagAttributionRemoteModel(string remoteResourceName)
            : base(remoteResourceName)
        {}

        void GetTags()
        {
            if (AllTags == null)
            {
                // .Result blocks until every tag is read. Because AllTags is never reloaded, tags
                // added later are not seen by this instance.
                AllTags = Tag.GetAll().Result;
            }
        }

        public override IEnumerable<ISqlProperty> CustomJsonToSqlDeserializers()
        {
            yield return new SqlCustomDeserializer("GlobalCompanyId", (JObject fields) => 
            { 
                return GetGenericRelationId(fields, "crm.company"); 
            });
            yield return new SqlCustomDeserializer("GlobalOpportunityId", (JObject fields) => 
            { 
                return GetGenericRelationId(fields, "crm.opportunity"); 
            });
            yield return new SqlCustomDeserializer("GlobalUserProfileId", (JObject fields) => 
            { 
                return GetGenericRelationId(fields, "common.userprofile"); 
            });
        }

        /// <summary>
        /// Hides the base helper and never reads content_type. For example, tag 4 marked as
        /// applicable to companies, with object_id 9, gives 9 for "crm.company" and null for the
        /// other two columns. An unknown tag gives null for all three.
        /// </summary>
        object GetGenericRelationId(JObject fields, string contentType)
        {
            GetTags();
            var currId = fields.Value<int?>("tag");
            var tag = AllTags.FirstOrDefault(item => item.GlobalId == currId);
            if (tag == null)
            {
                return null;
            }
            var id = fields.Value<int?>("object_id");
            if (tag.ApplicableToCompany && contentType == "crm.company")
            {
                return id;
            }
            if (tag.ApplicableToSalesman && contentType == "common.userprofile")
            {
                return id;
            }
            if (tag.ApplicableToOpportunity && contentType == "crm.opportunity")
            {
                return id;
            }
            return null;
        }
    }
}
