/*
 * Base for models tied to an account. It keeps the server account id under JSON key "account",
 * along with a local foreign key and a link to Account. It builds a topic string from
 * RemoteAppName, the lowercased type name and GlobalId. Before saving, it fills in the account id
 * from AppConfig.
 */
using Newtonsoft.Json;
using SQLiteNetExtensions.Attributes;

namespace Ixnovik.Databases.Models
{
    /// <inheritdoc />
    public abstract class AccountRelatedModel : DjangoBaseModel
    {
        [JsonProperty(PropertyName = "account")]
        public int? GlobalAccountId { get; set; }

        [ForeignKey(typeof(Account))]
        public int? AccountId { get; set; }

        [ManyToOne(nameof(AccountId))]
        [JsonIgnore]
        public Account Account { get; set; }

        [JsonIgnore]
        public string ModelBranchTopic
        {
            get
            {
                // For example, an Address with GlobalId 7 and RemoteAppName "crm" gives
                // "crm/address/7".
                var modelName = this.GetType().Name.ToLower();
                return $"{RemoteAppName}/{modelName}/{GlobalId}";
            }
        }

        public override async System.Threading.Tasks.Task Save(bool sync = true, bool syncCreate = false)
        {
            // Only an unset id is filled, so an account id already received from the server is
            // kept.
            if (!GlobalAccountId.HasValue) {
                GlobalAccountId = AppConfig.GlobalAccountId;
            }

            await base.Save(sync, syncCreate);
        }
    }
}
