/*
 * Holds, per account, the user who leads each of four sales statistics, storing for each a remote
 * id under its JSON name and a local user foreign key. GetForAccount reads the account's row, and
 * NoChampions builds an object with every id set to -1.
 */
using System;
using System.Threading.Tasks;
using Newtonsoft.Json;
using SQLiteNetExtensions.Attributes;

namespace Ixnovik.Databases.Models
{
    public class StatsChampions : AccountRelatedModel
    {
        protected override string RemoteAppName => "sales_fencing";
        /// <summary>
        /// Each champion takes three members: the remote id read from JSON, the local foreign key,
        /// and the user loaded through that key.
        /// </summary>
        [JsonProperty("accepted_proposals_count_champion")]
        public int? GlobalAcceptedProposalsCountChampionId { get; set; }
        [ForeignKey(typeof(User))]
        public int? AcceptedProposalsCountChampionId { get; set; }
        [ManyToOne("AcceptedProposalsCountChampionId")]
        [JsonIgnore]
        public User AcceptedProposalsCountChampion { get; set; }

        [JsonProperty("created_companies_count_champion")]
        public int? GlobalCreatedCompaniesCountChampionId { get; set; }
        [ForeignKey(typeof(User))]
        public int? CreatedCompaniesCountChampionId { get; set; }
        [ManyToOne("CreatedCompaniesCountChampionId")]
        [JsonIgnore]
        public User CreatedCompaniesCountChampion { get; set; }

        [JsonProperty("visits_count_champion")]
        public int? GlobalVisitsCountChampionId { get; set; }
        [ForeignKey(typeof(User))]
        public int? VisitsCountChampionId { get; set; }
        [ManyToOne("VisitsCountChampionId")]
        [JsonIgnore]
        public User VisitsCountChampion { get; set; }

        [JsonProperty("visits_duration_champion")]
        public int? GlobalVisitsDurationChampionId { get; set; }
        [ForeignKey(typeof(User))]
        public int? VisitsDurationChampionId { get; set; }
        [ManyToOne("VisitsDurationChampionId")]
        [JsonIgnore]
        public User VisitsDurationChampion { get; set; }

        /// <summary>
        /// Takes the first non-deleted row for the account; when none exists it returns a new
        /// instance whose ids are all null, not a NoChampions object.
        /// </summary>
        public static async Task<StatsChampions> GetForAccount(Account account)
        {
            using (var connection = IxnovikDatabase.GetAsyncConnection())
            {
                var stats = await connection.Table<StatsChampions>().Where(champions => champions.AccountId == account.Id && champions.WasDeleted == false).FirstOrDefaultAsync();
                return stats ?? new StatsChampions();
            }
        }

        /// <summary>
        /// Computed on each access, so every read yields a fresh instance. All eight ids, local and
        /// global, are -1, which sets it apart from the all-null result GetForAccount returns when
        /// no row exists.
        /// </summary>
        public static StatsChampions NoChampions => new StatsChampions { AcceptedProposalsCountChampionId = -1, GlobalAcceptedProposalsCountChampionId = -1, CreatedCompaniesCountChampionId = -1, GlobalCreatedCompaniesCountChampionId = -1, VisitsCountChampionId = -1, GlobalVisitsCountChampionId = -1, VisitsDurationChampionId = -1, GlobalVisitsDurationChampionId = -1 };
    }
}
