/*
 * Abstract base for account-related records that attach a tag to a target of type T, holding the
 * tag and its creator as remote JSON ids plus local foreign keys with their SQLite relationships.
 */
using SQLiteNetExtensions.Attributes;
using Newtonsoft.Json;

namespace Ixnovik.Databases.Models
{
    public abstract class TaggingModel<T> : AccountRelatedModel where T : BaseModel
    {
        /*************************************************
         * Properties
         *************************************************/
        [JsonProperty("tag")]
        public int? GlobalTagId { get; set; }
            
        [ForeignKey(typeof(Tag))]
        public int? TagId { get; set; }
        
        [ManyToOne("TagId"), JsonIgnore]
        public Tag Tag { get; set; }
        
        [JsonProperty("created_by")]
        public int? GlobalCreatedById { get; set; }
            
        [ForeignKey(typeof(User))]
        public int? CreatedById { get; set; }
        
        [ManyToOne("CreatedById"), JsonIgnore]
        public User CreatedBy { get; set; }

        /// <summary>
        /// Subclasses decide which column and relationship back the target.
        /// </summary>
        public abstract int? TargetId { get; set; }
        public abstract T Target { get; set; }
    }
}
