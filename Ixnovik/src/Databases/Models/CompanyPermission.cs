/*
 * Links a user to a company they may access. Company's allowed-to-user queries join this table on
 * CompanyId and UserId and skip soft-deleted rows. Each relation has a server key read from JSON
 * and a local foreign key, and Save copies the id from the navigation property into that key.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Ixnovik.Serializers.Converters;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SQLite;
using SQLiteNetExtensions.Attributes;
using Xamarin.Forms;

namespace Ixnovik.Databases.Models
{
    public class CompanyPermission : AccountRelatedModel
    {
        protected override String RemoteAppName
        {
            get { return "crm"; }
        }

        [JsonProperty("company")]
        public int? GlobalCompanyId { get; set; }
        [ForeignKey(typeof(Company))]
        public int? CompanyId { get; set; }
        [ManyToOne(nameof(CompanyId)), JsonIgnore]
        public Company Company { get; set; }

        [JsonProperty("user")]
        public int? GlobalUserId { get; set; }

        [ForeignKey(typeof(User))]
        public int? UserId { get; set; }
        [ManyToOne(nameof(UserId)), JsonIgnore]
        public User User { get; set; }
        

        [JsonProperty("created_by")]
        public int? GlobalCreatedById { get; set; }

        [ForeignKey(typeof(User))]
        public int? CreatedById { get; set; }
        [ManyToOne(nameof(CreatedById)), JsonIgnore]
        public User CreatedBy { get; set; }
        
        public DateTime CreationTimestamp { get; set; }
        public string PermissionType { get; set; }

        /// <summary>
        /// True when at least one non-deleted row links the two local Ids; duplicate rows still
        /// give true.
        /// </summary>
        public static async Task<bool> Exists(Company company, User user)
        {
            using (var connection = IxnovikDatabase.GetAsyncConnection())
            {
                return (await connection.Table<CompanyPermission>()
                    .Where(item => item.CompanyId == company.Id
                                    && item.WasDeleted == false
                                    && item.UserId == user.Id)
                    .CountAsync() > 0);
            }
        }

        /// <summary>
        /// BaseModel's constructor still runs implicitly, so WasDeleted starts false and the
        /// timestamp is set.
        /// </summary>
        public CompanyPermission()
        {

        }
    }
}
