/*
 * Tag model stored in SQLite and exchanged as JSON, each row a label with a display order and the
 * content type it applies to in ApplicableTo. The static helpers open a connection and return a
 * pending query: one for undeleted company tags, one for every row.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SQLite;
using SQLiteNetExtensions.Attributes;
using Newtonsoft.Json;

namespace Ixnovik.Databases.Models
{
    public class Tag : AccountRelatedModel
    {
        protected override string RemoteAppName => "tagging";

        [MaxLength(32)]
        public string Value { get; set; }
        
        [JsonProperty("created_by")]
        public int? GlobalCreatedById { get; set; }
            
        [ForeignKey(typeof(User))]
        public int? CreatedById { get; set; }
        
        [ManyToOne("CreatedById"), JsonIgnore]
        public User CreatedBy { get; set; }
        
        public string ApplicableTo { get; set; }
        
        [JsonIgnore]
        public bool ApplicableToCompany { get; set; }
        
        [JsonIgnore]
        public bool ApplicableToOpportunity { get; set; }
        
        [JsonIgnore]
        public bool ApplicableToSalesman { get; set; }
        
        public int DisplayOrder { get; set; }
        
        /// <summary>
        /// Marked Ignore and JsonIgnore, so it lives only in memory: it is neither stored nor
        /// serialized and starts false on every loaded or deserialized tag.
        /// </summary>
        [JsonIgnore, Ignore]
        public bool IsActive { get; set; }


        public static Task<List<Tag>> GetCompanyTags() {
            using (var connection = IxnovikDatabase.GetAsyncConnection()) {
                return connection.Table<Tag>()
                    .Where(tags => tags.WasDeleted == false && tags.ApplicableTo == "crm.company")
                    .OrderBy(tags => tags.DisplayOrder)
                    .ToListAsync();
            }
        }
        
        /// <summary>
        /// Applies no filter, so deleted tags are included.
        /// </summary>
        public static Task<List<Tag>> GetAll() {
            using (var connection = IxnovikDatabase.GetAsyncConnection()) {
                return connection.Table<Tag>().ToListAsync();
            }
        }
    }
}
