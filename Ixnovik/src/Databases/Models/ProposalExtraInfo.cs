/*
 * Stores one extra-info value for a proposal, keyed by a metadata definition, with a remote id and
 * a local foreign key for each link.
 */
using System.Collections;
using System.Threading.Tasks;
using Newtonsoft.Json;
using SQLiteNetExtensions.Attributes;
using Ixnovik.Localization;
using SQLite;

namespace Ixnovik.Databases.Models
{
	public class ProposalExtraInfo : AccountRelatedModel
	{
        protected override string RemoteAppName => "crm";
        [JsonProperty("proposal")]
		public int? GlobalProposalId { get; set; }
		[ForeignKey(typeof(Proposal))]
		public int? ProposalId { get; set; }
		[ManyToOne("ProposalId"), JsonIgnore]
		public Proposal Proposal { get; set; }
		[JsonProperty("metadata")]
		public int? GlobalMetadataId { get; set; }
		[ForeignKey(typeof(ExtraInfoMetadata)), JsonIgnore]
		public int? MetadataId { get; set; }
		[ManyToOne("MetadataId"), JsonIgnore]
		public ExtraInfoMetadata Metadata { get; set; }
		public string Value { get; set; }

		/// <summary>
		/// Raw SQL joins each row to its ExtraInfoMetadata so results follow DisplayOrder. The
		/// implicit inner join leaves out rows whose MetadataId matches no metadata row, and the ?
		/// placeholder takes proposal.Id.
		/// </summary>
		public static Task<IEnumerable> GetFor(Proposal proposal)
		{
			using (var connection = IxnovikDatabase.GetAsyncConnection())
			{
				return connection.Query<ProposalExtraInfo>(@"
					select X.* 
					from ProposalExtraInfo X, ExtraInfoMetadata M
					where X.ProposalId = ? 
					and M.Id = X.MetadataId
					order by M.DisplayOrder
					", proposal.Id);
			}
		}
	}
}
