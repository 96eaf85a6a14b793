/*
 * Links a tag to one company, opportunity or user profile, keeping both the remote ids carried in
 * JSON and the local foreign keys used by the SQLite relationships. ContentType is taken from the
 * linked tag's ApplicableTo. The ObjectId and GlobalObjectId setters use it to pick which of the
 * three id pairs receives a value, so the tag must be set or loadable before those setters run.
 * GetFor lists the attributions still in effect for a company.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Ixnovik.Extensions;
using SQLite;
using SQLiteNetExtensions.Attributes;
using Newtonsoft.Json;
using System.Linq;
using SQLiteNetExtensions.Extensions;

namespace Ixnovik.Databases.Models
{
    public class TagAttribution : GenericModel
    {
        private Tag tag;
        
        protected override string RemoteAppName => "tagging";

        [JsonProperty("tag", Order = 0)]
        public int? GlobalTagId { get; set; }
            
        [ForeignKey(typeof(Tag))]
        public int? TagId { get; set; }
        
        [ManyToOne("TagId"), JsonIgnore]
        public Tag Tag {
            get {
                // Loads the relationship lazily on first read, waiting synchronously on the child
                // lookup; the backing field is returned afterwards and stays null if the lookup
                // assigns nothing.
                if (tag == null)
                    AsyncHelper.RunSync(() => Db.GetChild<TagAttribution>(this, nameof(Tag)));

                return tag;
            }
            set => tag = value;
        }

        public DateTime AttributionDate { get; set; }
        
        public DateTime? UnattributionDate { get; set; }
        
        [JsonProperty("company")]
        public int? GlobalCompanyId { get; set; }
            
        [ForeignKey(typeof(Company))]
        public int? CompanyId { get; set; }
        
        [ManyToOne("CompanyId"), JsonIgnore]
        public Company Company { get; set; }
        
        [JsonProperty("opportunity")]
        public int? GlobalOpportunityId { get; set; }
            
        [ForeignKey(typeof(Opportunity))]
        public int? OpportunityId { get; set; }
        
        [ManyToOne("OpportunityId"), JsonIgnore]
        public Opportunity Opportunity { get; set; }

        [JsonProperty("userprofile")]
        public int? GlobalUserProfileId { get; set; }
            
        [ForeignKey(typeof(User))]
        public int? UserProfileId { get; set; }
        
        [ManyToOne("UserProfileId"), JsonIgnore]
        public User UserProfile { get; set; }

        [Ignore]
        public override int? GlobalObjectId {
            // Reads the first non-null id in the order opportunity, company, user profile,
            // whatever ContentType says.
            get => GlobalOpportunityId ?? GlobalCompanyId ?? GlobalUserProfileId;
            // With ContentType "crm.company", assigning 7 sets GlobalCompanyId to 7; any other
            // type, including null when no tag is found, leaves all three unchanged.
            set
            {
                switch (ContentType)
                {
                    case "crm.opportunity":
                        GlobalOpportunityId = value;
                        break;
                    case "crm.company":
                        GlobalCompanyId = value;
                        break;
                    case "common.userprofile":
                        GlobalUserProfileId = value;
                        break;
                }
            }
        }

        [JsonIgnore, Ignore]
        public override int? ObjectId {
            get => OpportunityId ?? CompanyId ?? UserProfileId;
            set
            {
                switch (ContentType)
                {
                    case "crm.opportunity":
                        OpportunityId = value;
                        break;
                    case "crm.company":
                        CompanyId = value;
                        break;
                    case "common.userprofile":
                        UserProfileId = value;
                        break;
                }
            }
        }

        [JsonProperty(Order = 1), Ignore]
        public override string ContentType {
            get => Tag?.ApplicableTo;
            // The setter discards its value, so a content type present in incoming JSON has no
            // effect; the value always comes from the tag.
            set {}
        }


        public TagAttribution()
        {
            // Defaults to the local current time; a value read from JSON replaces it.
            AttributionDate = DateTime.Now;
        }
        
        
        public static Task<List<TagAttribution>> GetFor(Company company)
        {
            using (var connection = IxnovikDatabase.GetAsyncConnection()) {
                // Matches on the local CompanyId, and an attribution counts as current only while
                // it is undeleted and has no UnattributionDate.
                return connection.Table<TagAttribution>()
                    .Where(ta => ta.CompanyId == company.Id
                                 && ta.WasDeleted == false
                                 && ta.UnattributionDate == null)
                    .ToListAsync();
            }
        }
    }
}
